/*
 * Rescales and converts decoded FFmpeg video frames from one size and pixel format to another. The
 * constructor builds a libswscale context and one destination frame with its own buffers. Each
 * Convert call scales a whole source frame into that buffer and returns a struct whose data
 * pointers point into it. A result therefore stays valid only until the next Convert or Dispose.
 * Dispose frees the frame and the scaling context.
 */
using System;
using System.Drawing;
using FFmpeg.AutoGen;

namespace ScrCpyLib;

public sealed unsafe class VideoFrameConverter : IDisposable
{
    private readonly Size _destinationSize;
    private readonly SwsContext* _pConvertContext;
    private readonly AVFrame* _convertedFrame;

    public VideoFrameConverter(Size sourceSize, AVPixelFormat sourcePixelFormat,
        Size destinationSize, AVPixelFormat destinationPixelFormat)
    {
        _destinationSize = destinationSize;

        _convertedFrame = ffmpeg.av_frame_alloc();
        _convertedFrame->format = (int)destinationPixelFormat;
        _convertedFrame->width = destinationSize.Width;
        _convertedFrame->height = destinationSize.Height;

        _pConvertContext = ffmpeg.sws_getContext(sourceSize.Width, sourceSize.Height, sourcePixelFormat,
            destinationSize.Width, destinationSize.Height, destinationPixelFormat,
            ffmpeg.SWS_FAST_BILINEAR, null, null, null);
        if (_pConvertContext == null) throw new ApplicationException("Could not initialize the conversion context.");

        if (ffmpeg.av_frame_get_buffer(_convertedFrame, 0) != 0)
        {
            throw new ApplicationException("Failed to allocate buffers for frame");
        }
    }

    public void Dispose()
    {
        if (_convertedFrame != null)
        {
            // av_frame_free takes the address of the frame pointer, so that address is pinned with
            // fixed for the call.
            fixed (AVFrame** convertedFrame = &_convertedFrame)
            {
                ffmpeg.av_frame_free(convertedFrame);
            }
        }
        ffmpeg.sws_freeContext(_pConvertContext);
    }

    public AVFrame Convert(AVFrame sourceFrame)
    {
        // A slice from row 0 through the full source height converts the whole picture in one pass
        // into the converter's own buffers.
        ffmpeg.sws_scale(_pConvertContext, 
            sourceFrame.data, sourceFrame.linesize, 0, sourceFrame.height, 
            _convertedFrame->data, _convertedFrame->linesize);
        // Only the pointers and line sizes are copied into the returned struct, not the pixels, so
        // the next Convert overwrites what this result shows.
        var data = new byte_ptrArray8();
        data.UpdateFrom(_convertedFrame->data);
        var linesize = new int_array8();
        linesize.UpdateFrom(_convertedFrame->linesize);

        return new AVFrame
        {
            data = data,
            linesize = linesize,
            width = _destinationSize.Width,
            height = _destinationSize.Height
        };
    }
}
