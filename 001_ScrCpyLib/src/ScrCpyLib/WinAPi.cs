namespace ScrCpyLib
{
    internal static unsafe class WinAPi
    {
        internal static void memcpy(byte* dst, byte* src, int count)
        {
            System.Buffer.MemoryCopy(src, dst, count, count);
        }
    }
}
