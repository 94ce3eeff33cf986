/*
 * Reads a whole firmware image file into memory and serves byte ranges from it. It finds the
 * digital section by reading a three-byte pointer at one of two fixed offsets and checking it
 * before use.
 */
using FwUpdateAPI;
using System;
using System.IO;
using System.Linq;

namespace FwUpdaterCore
{
    public class FwFileInfoSource
    {
        private Byte[] m_image;
        private const Int32 FarbSize = 3;

        /// <summary>
        /// The file is read in a single ReadBytes call, and its length is cast to int; an empty
        /// path leaves the image unloaded.
        /// </summary>
        public FwFileInfoSource(string path)
        {
            if (!String.IsNullOrEmpty(path))
            {
                using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    int fileLength = (int)fileStream.Length;
                    BinaryReader reader = new BinaryReader(fileStream);
                    this.m_image = reader.ReadBytes(fileLength);
                }
            }
        }

        /// <summary>
        /// Returns a new copy of the requested bytes. An offset at or past the end gives a one-byte
        /// zero array instead, and a range that runs past the end throws from ArraySegment.
        /// </summary>
        public Byte[] Read(UInt32 offset, UInt32 length)
        {
            return (this.m_image.Length > offset) ? new ArraySegment<byte>(this.m_image, (int)offset, (int)length).ToArray() : new Byte[1];
        }

        /// <summary>
        /// Tries offset 0 first and then 0x1000, and returns the first pointer that passes
        /// ValidPointer. For example, if the bytes at offset 0 are FF FF FF, the pointer at 0x1000
        /// is used. If neither pointer passes, a TbtException is thrown.
        /// </summary>
        public UInt32 GetDigitalSectionOffset()
        {
            UInt32[] offsets = { 0x00000000, 0x00001000 };
            foreach (var offset in offsets)
            {
                UInt32 farb = GetFarb(offset);
                if (ValidPointer(farb, FarbSize))
                {
                    return farb;
                }
            }
            throw new TbtException(TbtStatus.ERROR_SDK_32B_AC_FOUND);
        }

        /// <summary>
        /// Pads the three bytes to four with a zero, so ToUInt32 gives a 24-bit little-endian
        /// value: bytes 00 40 01 give 0x014000. A one-byte result from Read pads to 0, which
        /// ValidPointer rejects.
        /// </summary>
        private UInt32 GetFarb(UInt32 offset)
        {
            var value = this.Read(offset, FarbSize);
            Array.Resize(ref value, 4);
            return BitConverter.ToUInt32(value, 0);
        }

        /// <summary>
        /// Rejects 0, and rejects a pointer whose low pointerSize bytes are all 0xFF; the local is
        /// true in the all-0xFF case. For example, 0x00FFFFFF with size 3 is rejected.
        /// </summary>
        internal static bool ValidPointer(UInt32 pointer, Int32 pointerSize)
        {
            var notAllFF = BitConverter.GetBytes(pointer).Take(pointerSize).All(b => b == 0xFF);
            return pointer != 0 && !notAllFF;
        }
    }
}
