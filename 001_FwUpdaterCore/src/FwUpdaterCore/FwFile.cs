using System;
using System.IO;

namespace FwUpdaterCore
{
    /// <summary>
    /// One firmware image file and the model id of the controller it is made for, read at the
    /// offsets that Controller.ModelID reads from flash.
    /// </summary>
    public class FwFile
    {
        public string FilePath { get; private set; }
        public string ModelID { get; private set; }

        public FwFile(string filePath)
        {
            FilePath = filePath;
            var source = new FwFileInfoSource(filePath);
            UInt32 digitalSection = source.GetDigitalSectionOffset();
            UInt32 pdOffset = BitConverter.ToUInt32(source.Read(digitalSection + 0x10E, 4), 0);
            ModelID = (pdOffset == 0) ? "" : BitConverter.ToUInt16(source.Read(digitalSection + pdOffset + 0x12, 2), 0).ToString("X");
        }

        /// <summary>
        /// The image in the bin folder of the current directory that fits the controller, or null.
        /// </summary>
        public static FwFile FindFor(Controller controller)
        {
            if (!Directory.Exists("bin"))
                return null;

            foreach (var file in Directory.GetFiles("bin"))
            {
                try
                {
                    var fwFile = new FwFile(file);
                    if (fwFile.ModelID != "" && fwFile.ModelID == controller.ModelID)
                        return fwFile;
                }
                catch (Exception)
                {
                    // Not a Thunderbolt image.
                }
            }
            return null;
        }
    }
}
