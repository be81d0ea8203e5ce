/*
 * Opens a media input through FFmpeg, picks its best video stream and decodes it frame by frame.
 * The constructor opens the input, reads stream info, and builds and opens a decoder for the
 * chosen stream. It also allocates one packet and two reusable frames. TryDecodeNextFrame and
 * Dispose share a lock, so decoding never overlaps freeing, and calls after Dispose return false.
 * Returned frames are shallow copies of the decoder's own frames.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using FFmpeg.AutoGen;
using NLog;

namespace ScrCpyLib;

public sealed unsafe class VideoStreamDecoder : IDisposable
{
    private static readonly Logger _log = LogManager.GetCurrentClassLogger();
    private readonly AVCodecContext* _pCodecContext;
    private readonly AVFormatContext* _pFormatContext;
    private readonly int _streamIndex;
    private readonly AVFrame* _pFrame;
    private readonly AVFrame* _receivedFrame;
    private readonly AVPacket* _pPacket;
    private bool _disposed;
    /// <summary>
    /// Set once end of input is reached and the flush packet is sent, so the null packet goes to
    /// the decoder only one time.
    /// </summary>
    private bool _draining;
    private readonly Object _sync;

    /// <summary>
    /// Starts at 0 with a maximum of 1; a Release while the count is already 1 throws
    /// SemaphoreFullException.
    /// </summary>
    public SemaphoreSlim FrameSync = new SemaphoreSlim(0, 1);

    public AVFrame CurrentFrame { get; set; }

    public string CodecName { get; }

    public Size FrameSize { get; }

    public AVPixelFormat PixelFormat { get; }

    public VideoStreamDecoder(string url)
    {
        _sync = new Object();
        var pFormatContext = ffmpeg.avformat_alloc_context();
        FFmpegHelper.ThrowExceptionIfError(ffmpeg.avformat_open_input(&pFormatContext, url, null, null));
        _pFormatContext = pFormatContext;
        FFmpegHelper.ThrowExceptionIfError(ffmpeg.avformat_find_stream_info(_pFormatContext, null));

        AVCodec* codec = null;
        // Returns the stream index or a negative error code, and fills codec with a decoder for
        // that stream.
        _streamIndex = ffmpeg.av_find_best_stream(_pFormatContext, AVMediaType.AVMEDIA_TYPE_VIDEO, -1, -1, &codec, 0);
        FFmpegHelper.ThrowExceptionIfError(_streamIndex);
        _pCodecContext = ffmpeg.avcodec_alloc_context3(codec);
        FFmpegHelper.ThrowExceptionIfError(ffmpeg.avcodec_parameters_to_context(_pCodecContext, _pFormatContext->streams[_streamIndex]->codecpar));
        FFmpegHelper.ThrowExceptionIfError(ffmpeg.avcodec_open2(_pCodecContext, codec, null));

        CodecName = ffmpeg.avcodec_get_name(codec->id);
        FrameSize = new Size(_pCodecContext->width, _pCodecContext->height);
        PixelFormat = _pCodecContext->pix_fmt;

        _pPacket = ffmpeg.av_packet_alloc();
        _pFrame = ffmpeg.av_frame_alloc();
        _receivedFrame = ffmpeg.av_frame_alloc();
    }

    public bool TryDecodeNextFrame(out AVFrame frame)
    {
        lock (_sync)
        {
            if(_disposed)
            {
                frame = default;
                return false;
            }
            return TryDecodeNextFrameImpl(out frame);
        }
    }

    private bool TryDecodeNextFrameImpl(out AVFrame frame)
    {
        // Releases the buffers behind the previously returned frame, so a frame from an earlier
        // call must no longer be used.
        ffmpeg.av_frame_unref(_pFrame);
        ffmpeg.av_frame_unref(_receivedFrame);
        int error;
        do
        {
            try
            {
                // Packets of other streams are dropped; end of input leaves the loop with error
                // still AVERROR_EOF.
                do
                {
                    ffmpeg.av_packet_unref(_pPacket);

                    error = ffmpeg.av_read_frame(_pFormatContext, _pPacket);
                    if (error == ffmpeg.AVERROR_EOF)
                    {
                        break;
                    }

                    FFmpegHelper.ThrowExceptionIfError(error);
                } while (_pPacket->stream_index != _streamIndex);

                if (error != ffmpeg.AVERROR_EOF)
                {
                    FFmpegHelper.ThrowExceptionIfError(ffmpeg.avcodec_send_packet(_pCodecContext, _pPacket));
                }
                else if (!_draining)
                {
                    // end of file: the null packet, once, drains the frames the decoder still holds
                    _draining = true;
                    FFmpegHelper.ThrowExceptionIfError(ffmpeg.avcodec_send_packet(_pCodecContext, null));
                }
            }
            finally
            {
                ffmpeg.av_packet_unref(_pPacket);
            }

            // EAGAIN means the decoder needs more input, so the outer loop reads again; after
            // draining, AVERROR_EOF arrives once the held frames are used up.
            error = ffmpeg.avcodec_receive_frame(_pCodecContext, _pFrame);
        } while (error == ffmpeg.AVERROR(ffmpeg.EAGAIN));
        if (error == ffmpeg.AVERROR_EOF)
        {
            frame = *_pFrame;
            return false;
        }
        FFmpegHelper.ThrowExceptionIfError(error);

        // With a hardware device context the decoded frame lives in device memory, so it is copied
        // into _receivedFrame first.
        if (_pCodecContext->hw_device_ctx != null)
        {
            FFmpegHelper.ThrowExceptionIfError(ffmpeg.av_hwframe_transfer_data(_receivedFrame, _pFrame, 0));
            frame = *_receivedFrame;
        }
        else
        {
            frame = *_pFrame;
        }

        return true;
    }

    public IReadOnlyDictionary<string, string> GetContextInfo()
    {
        AVDictionaryEntry* tag = null;
        var result = new Dictionary<string, string>();
        // An empty key with AV_DICT_IGNORE_SUFFIX matches every entry; passing the previous tag
        // continues after it until null. A repeated key would make Add throw.
        while ((tag = ffmpeg.av_dict_get(_pFormatContext->metadata, "", tag, ffmpeg.AV_DICT_IGNORE_SUFFIX)) != null)
        {
            var key = Marshal.PtrToStringAnsi((IntPtr)tag->key);
            var value = Marshal.PtrToStringAnsi((IntPtr)tag->value);
            result.Add(key, value);
        }

        return result;
    }

    public void Dispose()
    {
        lock(_sync)
        {
            if (_disposed)
            {
                return;
            }
            // The free functions take a pointer's address and null it, so each readonly field is
            // copied to a local; the fields keep stale values, which _disposed guards.
            var pFrame = _pFrame;
            ffmpeg.av_frame_free(&pFrame);
            var receivedFrame = _receivedFrame;
            ffmpeg.av_frame_free(&receivedFrame);
            var pPacket = _pPacket;
            ffmpeg.av_packet_free(&pPacket);

            var pCodecContext = _pCodecContext;
            ffmpeg.avcodec_free_context(&pCodecContext);
            var pFormatContext = _pFormatContext;
            ffmpeg.avformat_close_input(&pFormatContext);
            FrameSync.Dispose();
            _disposed = true;
            _log.Trace("Vsd disposed");
        }
    }
}
