// Stand-in for the Thunderbolt controller SDK (namespace FwUpdateAPI), a device API that no
// package registry serves. Each controller is one flash image file in the folder named by
// STANDIN_DIR: tbt-host-*.bin for a host controller, tbt-device-*.bin for a dock's device
// controller. Reads and writes go to that file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FwUpdateAPI
{
    public enum TbtStatus
    {
        ERROR_SDK_32B_AC_FOUND,
        ERROR_IMAGE_FOR_OTHER_CONTROLLER,
        ERROR_READ_OUT_OF_RANGE
    }

    public class TbtException : Exception
    {
        public TbtStatus ErrorCode { get; private set; }

        public TbtException(TbtStatus status)
            : base("Thunderbolt SDK error: " + status)
        {
            ErrorCode = status;
        }
    }

    public class SdkTbtBase
    {
        private readonly string m_imagePath;

        public bool IsHost { get; private set; }

        private SdkTbtBase(string imagePath, bool isHost)
        {
            m_imagePath = imagePath;
            IsHost = isHost;
        }

        /// <summary>
        /// Every controller that is connected: host controllers first, then device controllers.
        /// </summary>
        public static List<SdkTbtBase> GetControllers()
        {
            var dir = Environment.GetEnvironmentVariable("STANDIN_DIR");
            var controllers = new List<SdkTbtBase>();
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
                return controllers;
            controllers.AddRange(Directory.GetFiles(dir, "tbt-host-*.bin").OrderBy(f => f).Select(f => new SdkTbtBase(f, true)));
            controllers.AddRange(Directory.GetFiles(dir, "tbt-device-*.bin").OrderBy(f => f).Select(f => new SdkTbtBase(f, false)));
            return controllers;
        }

        public byte GetCurrentNvmVersion()
        {
            return ReadFirmware(0x0A, 1)[0];
        }

        /// <summary>
        /// Reads flash relative to the image's digital section.
        /// </summary>
        public byte[] ReadFirmware(uint offset, uint length)
        {
            return Read(File.ReadAllBytes(m_imagePath), offset, length);
        }

        /// <summary>
        /// Rejects an image that is made for a controller with another model id.
        /// </summary>
        public void ValidateImage(string file)
        {
            if (ModelId(File.ReadAllBytes(file)) != ModelId(File.ReadAllBytes(m_imagePath)))
                throw new TbtException(TbtStatus.ERROR_IMAGE_FOR_OTHER_CONTROLLER);
        }

        public void UpdateFirmwareFromFile(string file)
        {
            ValidateImage(file);
            File.Copy(file, m_imagePath, true);
        }

        private static ushort ModelId(byte[] image)
        {
            uint pdOffset = BitConverter.ToUInt32(Read(image, 0x10E, 4), 0);
            return BitConverter.ToUInt16(Read(image, pdOffset + 0x12, 2), 0);
        }

        private static byte[] Read(byte[] image, uint offset, uint length)
        {
            long start = (long)DigitalSection(image) + offset;
            if (start + length > image.Length)
                throw new TbtException(TbtStatus.ERROR_READ_OUT_OF_RANGE);
            var data = new byte[length];
            Array.Copy(image, start, data, 0, length);
            return data;
        }

        // A 3-byte little-endian pointer at 0x0, else at 0x1000; zero and 0xFFFFFF are not valid.
        private static uint DigitalSection(byte[] image)
        {
            foreach (int at in new[] { 0x0, 0x1000 })
            {
                if (image.Length < at + 3)
                    break;
                uint pointer = (uint)(image[at] | image[at + 1] << 8 | image[at + 2] << 16);
                if (pointer != 0 && pointer != 0xFFFFFF)
                    return pointer;
            }
            throw new TbtException(TbtStatus.ERROR_SDK_32B_AC_FOUND);
        }
    }
}
