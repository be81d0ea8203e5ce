using System;
using System.Runtime.InteropServices;
using FFmpeg.AutoGen;

namespace ScrCpyLib;

internal static unsafe class FFmpegHelper
{
    public static void ThrowExceptionIfError(int error)
    {
        if (error >= 0)
        {
            return;
        }
        var buffer = stackalloc byte[1024];
        ffmpeg.av_strerror(error, buffer, 1024);
        throw new ApplicationException(Marshal.PtrToStringAnsi((IntPtr)buffer));
    }
}
