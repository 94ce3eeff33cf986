using System;

using FwUpdateAPI;

namespace FwUpdaterCore
{
    public class FwVersion
    {
        public static string GetNvmAndPDVersion(FwUpdateAPI.SdkTbtBase controller)
        {
            string version = "";
            try
            {
                // The NVM version is printed as hex, so a value of 0x33 gives "33", joined with a
                // dot to the PD version.
                version = controller.GetCurrentNvmVersion().ToString("X");
                version += "." + GetDpVersion(controller);
            }
            catch(Exception ex)
            {
                throw ex;
            }
            return version;
        }

        public static string GetDpVersion(FwUpdateAPI.SdkTbtBase controller)
        {
            UInt32 offset = 0x0;
            UInt32 sizeFarb = 3;
            UInt32 pd_offset_farb = 0xC3;
            UInt32 pd_entry_count_address = 0xC6;
            UInt32 pd_entry_count_length = 0x1;
            UInt32 entries_count = controller.ReadFirmware(offset + pd_entry_count_address, pd_entry_count_length)[0];
            // Each region block entry takes 8 bytes, so a count of 4 means 32 bytes are read.
            int sizeRegionBlocks_realSize = (int)entries_count * 2 * 4; /* each DWORD is 2 words long*/

            Byte[] farb1 = controller.ReadFirmware(offset + pd_offset_farb, sizeFarb);

            // A 24-bit little-endian pointer; bytes 00 10 02 give 0x021000.
            UInt32 regions_blocks_offset = (UInt32)(farb1[2] << 16 | farb1[1] << 8 | farb1[0]);

            Byte[] regionBlocks = controller.ReadFirmware(regions_blocks_offset, (uint)sizeRegionBlocks_realSize);

            // Find policy key #5 offset
            UInt32 offsetToPartitionPolicy = UInt32.MaxValue;
            // Stops 3 bytes short so the four-byte pattern check never reads past the buffer; if
            // there are several matches, the last one wins.
            // The version word sits 2 bytes before the pattern, so the search starts at offset 2.
            for (UInt32 i = 2; i < sizeRegionBlocks_realSize - 3; ++i)
            {
                if (regionBlocks[i] == 0x49 && regionBlocks[i + 1] == 0x05 && regionBlocks[i + 2] == 0xA0 && regionBlocks[i + 3] == 0x00)
                {
                    offsetToPartitionPolicy = i - 2;       // this is the offset to Partition active and MajorMinor fields
                }
            }

            // UInt32.MaxValue means "not found".
            if (offsetToPartitionPolicy == UInt32.MaxValue)
                return "";

            return ParseFWVersion((UInt16)(regionBlocks[offsetToPartitionPolicy + 1] << 8 | regionBlocks[offsetToPartitionPolicy]));
        }

        public static string ParseFWVersion(UInt32 value32)
        {
            UInt32 micro = value32 % 10;

            value32 = value32 / 10;
            UInt32 minor = value32 % 10;
            value32 = value32 / 10;
            UInt32 major = value32 % 10;
            value32 = value32 / 10;
            UInt32 majorMajor = value32 % 10;

            return majorMajor.ToString() + "." + major.ToString() + "." + minor.ToString() + "." + micro.ToString();
        }
    }
}
