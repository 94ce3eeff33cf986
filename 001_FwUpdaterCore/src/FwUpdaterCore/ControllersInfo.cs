/*
 * Collects the descriptions or the model ids of the device controllers and the host controllers
 * into new string lists, in the order that each singleton's Controllers enumerates them. The
 * classes hold no state, and their constructors do nothing, so all of the work is done in the
 * static methods, and each call reads the current controller collection again.
 */
using System.Collections.Generic;

namespace FwUpdaterCore
{
    public class DeviceControllersInfo
    {
        public DeviceControllersInfo()
        { }

        static public List<string> GetControllersDescriptions()
        {
            var descriptions = new List<string>();
            foreach (var thunderboltControllers in DeviceControllers.Instance.Controllers)
            {
                descriptions.Add(thunderboltControllers.Description);
            }
            return descriptions;
        }

        /// <summary>
        /// Returns model ids of device controllers, like GetControllersDescriptions above.
        /// </summary>
        static public List<string> GetControllersModelIds()
        {
            var modelIds = new List<string>();
            foreach (var thunderboltControllers in DeviceControllers.Instance.Controllers)
            {
                // ModelID returns an empty string when the firmware read fails or the stored
                // offset is zero, so the list can hold empty entries, but it still has one entry
                // per controller.
                modelIds.Add(thunderboltControllers.ModelID);
            }
            return modelIds;
        }
    }

    public class HostControllersInfo
    {
        public HostControllersInfo()
        { }

        static public List<string> GetControllersDescriptions()
        {
            var descriptions = new List<string>();
            foreach (var thunderboltControllers in HostControllers.Instance.Controllers)
            {
                descriptions.Add(thunderboltControllers.Description);
            }
            return descriptions;
        }

        static public List<string> GetControllersModelIds()
        {
            var modelIds = new List<string>();
            foreach (var thunderboltControllers in HostControllers.Instance.Controllers)
            {
                modelIds.Add(thunderboltControllers.ModelID);
            }
            return modelIds;
        }
    }
}
