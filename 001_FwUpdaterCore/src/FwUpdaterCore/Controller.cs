using FwUpdateAPI;
using System;

namespace FwUpdaterCore
{
    public abstract class Controller
    {
        private FwFile NewFwFile { get; set; }
        public SdkTbtBase SdkController { get; private set; }

        public Controller(SdkTbtBase controller)
        {
            SdkController = controller;
        }

        /// <summary>
        /// Any read failure gives an empty string instead of an exception.
        /// </summary>
        public String Version
        {
            get
            {
                try
                {
                    var nvmVersion = SdkController.GetCurrentNvmVersion();
                    // If no PD version is found, the result ends in a trailing dot, for example
                    // "33.".
                    return nvmVersion.ToString("X") + "." + GetDpVersion();
                }
                catch
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// The image is validated before any flash write, and the cold reset only happens after a
        /// successful update.
        /// </summary>
        public bool UpdateFirmware(String file, bool isResetDpController = true)
        {
            try
            {
                SdkController.ValidateImage(file);
                SdkController.UpdateFirmwareFromFile(file);
                if (isResetDpController == true)
                {
                    HpBiosSetting.SetDpControllerColdReset();
                }
            }
            catch (System.Exception exception)
            {
                throw exception;
            }

            return true;
        }

        // Find the device ID which is located near the end of the PD region.
        // The offset of the PD region is read directly from the flash rather than hardcoded
        // in case it differs in other hardware implementations
        public String ModelID
        {
            get
            {
                try
                {
                    UInt32 offset = 0x0;
                    //Get Device ID
                    UInt32 pDOffsetAddress = 0x10E;
                    UInt32 pDOffsetLength = 0x04;
                    // Reads a four-byte little-endian PD region offset; a value of 0 means there
                    // is no PD region.
                    UInt32 pdOffset = BitConverter.ToUInt32(SdkController.ReadFirmware(offset + pDOffsetAddress, pDOffsetLength), 0);
                    if (pdOffset == 0)
                        return "";

                    //Located near the end of the entire PD section
                    UInt32 deviceIDOffsetAddress = pdOffset + 0x12;  //offset from PD Offset
                    UInt32 deviceIDLength = 0x02;//16 bit
                    UInt16 deviceID = BitConverter.ToUInt16(SdkController.ReadFirmware(offset + deviceIDOffsetAddress, deviceIDLength), 0);

                    return deviceID.ToString("X");
                }
                catch
                {
                    return "";
                }
            }
        }

        public abstract string Description { get; }

        private string GetDpVersion()
        {
            try
            {
                UInt32 offset = 0x0;
                UInt32 sizeFarb = 3;
                //Get the number of blocks that exist (status, type, data)
                UInt32 pd_offset_farb = 0xC3;
                UInt32 pd_entry_count_address = 0xC6;
                UInt32 pd_entry_count_length = 0x01; // region block count
                UInt32 entries_count = SdkController.ReadFirmware(offset + pd_entry_count_address, pd_entry_count_length)[0];
                // 8 bytes are read per region block entry, the same layout as
                // FwVersion.GetDpVersion.
                Int32 sizeRegionBlocks_realSize = (Int32)entries_count * 2 * 4; /* each DWORD is 2 words long*/

                Byte[] farb1 = SdkController.ReadFirmware(offset + pd_offset_farb, sizeFarb);
                UInt32 regions_blocks_offset = (UInt32)(((farb1[2]) << 16) | ((farb1[1]) << 8) | (farb1[0]));

                Byte[] regionBlocks = SdkController.ReadFirmware(offset + regions_blocks_offset, (UInt32)sizeRegionBlocks_realSize); 

                // Find policy key #5 offset
                UInt32 offsetToPartitionPolicy = 0;
                // Uses the same pattern scan as FwVersion.GetDpVersion; the last match wins, and 0
                // means not found.
                for (UInt32 i = 0; i < sizeRegionBlocks_realSize - 3; ++i)
                {
                    if (regionBlocks[i] == 0x49 && regionBlocks[i + 1] == 0x05 && regionBlocks[i + 2] == 0xA0 && regionBlocks[i + 3] == 0x00)
                    {
                        offsetToPartitionPolicy = i - 2;       // this is the offset to Partition active and MajorMinor fields
                    }
                }

                if (offsetToPartitionPolicy != 0)
                {
                    return FwVersion.ParseFWVersion((UInt16)(regionBlocks[offsetToPartitionPolicy + 1] << 8 | regionBlocks[offsetToPartitionPolicy]));
                }

                return "";
            }
            catch
            {
                return "";
            }
        }
    }
}
