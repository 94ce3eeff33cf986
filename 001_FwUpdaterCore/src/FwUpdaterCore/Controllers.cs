/*
 * Lists the connected Thunderbolt controllers, split by whether they are hosts. HostControllers
 * and DeviceControllers are the only instances of ControllerList, since their constructors are
 * private. Each one filters SdkTbtBase.GetControllers by its host flag and wraps every match in a
 * ThunderboltController. FwUpdateCoreAPI hands those lists to callers. Nothing is cached between
 * reads, so a controller that is plugged in or removed shows up on the next call.
 */
using FwUpdateAPI;
using System.Collections.Generic;
using System.Linq;

namespace FwUpdaterCore
{
    /// <summary>
    /// One Thunderbolt controller of the SDK, a host controller or a dock's device controller.
    /// </summary>
    public class ThunderboltController : Controller
    {
        public ThunderboltController(SdkTbtBase controller)
            : base(controller)
        {
        }

        public override string Description
        {
            get { return SdkController.IsHost ? "Thunderbolt Host Controller" : "Thunderbolt Device Controller"; }
        }
    }

    /// <summary>
    /// The connected controllers of one kind; every read of Controllers lists them anew.
    /// </summary>
    public abstract class ControllerList
    {
        private readonly bool m_isHost;

        protected ControllerList(bool isHost)
        {
            m_isHost = isHost;
        }

        public List<Controller> Controllers
        {
            get
            {
                // The wrapping happens on every read, so two reads give separate
                // ThunderboltController objects for the same SDK controller.
                return SdkTbtBase.GetControllers().Where(c => c.IsHost == m_isHost)
                    .Select(c => (Controller)new ThunderboltController(c)).ToList();
            }
        }
    }

    public class HostControllers : ControllerList
    {
        public static readonly HostControllers Instance = new HostControllers();

        private HostControllers() : base(true) { }
    }

    public class DeviceControllers : ControllerList
    {
        public static readonly DeviceControllers Instance = new DeviceControllers();

        private DeviceControllers() : base(false) { }
    }

    public static class FwUpdateCoreAPI
    {
        public static List<Controller> GetHostControllers()
        {
            return HostControllers.Instance.Controllers;
        }

        public static List<Controller> GetDeviceControllers()
        {
            return DeviceControllers.Instance.Controllers;
        }
    }
}
