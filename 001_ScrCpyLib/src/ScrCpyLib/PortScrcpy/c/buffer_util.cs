/*
 * Writes unsigned integers into a byte array in big-endian order at a given offset, most
 * significant byte first; 0x1234 written at index 5 puts 0x12 at 5 and 0x34 at 6.
 */
using System;


namespace ScrCpyLib.port_scrcpy.c
{
    internal struct buffer_util
    {
        internal static void buffer_write16be(byte[] buf, int startIndex, ushort value)
        {
            buf[startIndex] = (byte)(value >> 8);
            buf[startIndex + 1] = (byte)value;
        }

        internal static void buffer_write32be(byte[] buf, int startIndex, UInt32 value)
        {
            buf[startIndex] = (byte)(value >> 24);
            buf[startIndex + 1] = (byte)(value >> 16);
            buf[startIndex + 2] = (byte)(value >> 8);
            buf[startIndex + 3] = (byte)value;
        }

        internal static void buffer_write64be(byte[] buf, int startIndex, UInt64 value)
        {
            // The high 32 bits go first.
            buffer_write32be(buf, startIndex, (UInt32)(value >> 32));
            buffer_write32be(buf, startIndex + 4, (UInt32)value);
        }
    }
}
