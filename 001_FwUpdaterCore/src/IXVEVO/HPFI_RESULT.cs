/*
 * Result codes for a firmware install, with explicit values from 0 for success to 7 for failure.
 */
using FwUpdateAPI;
using FwUpdaterCore;

namespace IXVEVO
{
    public enum HPFI_RESULT
    {
        SUCCESS = 0,
        SUCCESS_REBOOT = 1,
        DEVICE_NOT_CONNECTED = 2,
        DEVICE_DRIVER_MISSING = 3,
        DEVICE_DRIVER_OUT_OF_DATE = 4,
        PREREQUISITE_NEEDED = 5,
        PACKAGED_FIRMWARE_MISSING = 6,
        FAILED = 7
    }
}
