/*
 * Declares an attribute that tags interfaces with an integer version, and the versioned contract
 * for firmware installers. That contract reports the packaged firmware and the installed firmware,
 * and performs the install; each of the three calls returns a FirmwareInfo.
 */
using System;

namespace IXVEVO
{
    [AttributeUsage(AttributeTargets.Interface)]
    public class VersionAttribute : Attribute
    {
        private int version;

        /// <summary>
        /// Convert.ToInt32 errors are swallowed, so "1" gives 1, while a string that is not a
        /// number leaves the version at 0.
        /// </summary>
        public VersionAttribute(string versionString)
        {
            try
            {
                this.version = Convert.ToInt32(versionString);
            }
            catch
            {
            }
        }

        public int Version
        {
            get { return this.version; }
            set { this.version = value; }
        }

        override public string ToString()
        {
            return this.version.ToString();
        }
    }

    [Version("1")]
    public interface IFirmwareInstall
    {
        FirmwareInfo PackagedFirmwareInfo();
        FirmwareInfo InstalledFirmwareInfo();
        FirmwareInfo Install();
    }
}
