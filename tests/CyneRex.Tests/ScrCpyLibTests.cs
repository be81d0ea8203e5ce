using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using FFmpeg.AutoGen;
using NLog;
using NLog.Targets;
using ScrCpyLib;
using ScrCpyLib.port_scrcpy.c;
using Xunit;

namespace CyneRex.Tests
{
    [Collection("NLog")]
    public class ScrCpyLibTests
    {
        private static readonly string Clip = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "clip.mp4");

        static ScrCpyLibTests()
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                ffmpeg.RootPath = string.Empty;
        }

        private static byte[] Receive(Socket device, int count)
        {
            var buf = new byte[count];
            for (int read = 0; read < count;)
                read += device.Receive(buf, read, count - read, SocketFlags.None);
            return buf;
        }

        [Fact]
        public void ControllerPushMsg_SendsEveryTypeWholeInItsLayout()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using (var client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                client.Connect((IPEndPoint)listener.LocalEndpoint);
                using (var device = listener.AcceptSocket())
                {
                    var controller = new controller(client);
                    var expected = new (control_msg_type type, int length)[]
                    {
                        (control_msg_type.CONTROL_MSG_TYPE_INJECT_SWIPE_EVENT, 21),
                        (control_msg_type.CONTROL_MSG_TYPE_INJECT_LONG_SWIPE_EVENT, 25),
                        (control_msg_type.CONTROL_MSG_TYPE_INJECT_SWIPE_CURVED_EVENT, 29),
                        (control_msg_type.CONTROL_MSG_TYPE_INJECT_LONG_SWIPE_CURVED_EVENT, 33),
                        (control_msg_type.CONTROL_MSG_TYPE_INJECT_TWO_FINGER_EVENT, 37),
                        (control_msg_type.CONTROL_MSG_TYPE_INJECT_KEYCODE, 14),
                        (control_msg_type.CONTROL_MSG_TYPE_INJECT_TEXT, 1 + 4 + 3),
                        (control_msg_type.CONTROL_MSG_TYPE_INJECT_TEXT_INTENT, 1 + 4 + 3),
                        (control_msg_type.CONTROL_MSG_TYPE_REMOVE_TASK, 1 + 4 + 3),
                        (control_msg_type.CONTROL_MSG_TYPE_SET_CLIPBOARD, 10 + 4 + 3),
                        (control_msg_type.CONTROL_MSG_TYPE_INJECT_TOUCH_EVENT, 32),
                        (control_msg_type.CONTROL_MSG_TYPE_BACK_OR_SCREEN_ON, 1),
                        (control_msg_type.CONTROL_MSG_TYPE_EXPAND_NOTIFICATION_PANEL, 1),
                        (control_msg_type.CONTROL_MSG_TYPE_COLLAPSE_PANELS, 1),
                        (control_msg_type.CONTROL_MSG_TYPE_ROTATE_DEVICE, 1),
                        (control_msg_type.CONTROL_MSG_TYPE_GET_NOTIFICATION, 1),
                        (control_msg_type.CONTROL_MSG_TYPE_GET_APPLICATION_INFO, 1),
                        (control_msg_type.CONTROL_MSG_TYPE_QUIT, 1),
                        (control_msg_type.CONTROL_MSG_TYPE_GET_CLIPBOARD, 2),
                    };
                    foreach (var (type, length) in expected)
                    {
                        var msg = new control_msg
                        {
                            type = type,
                            inject_text = new inject_text { text = "abc" },
                            set_clipboard = new set_clipboard { text = "abc", sequence = 7, paste = 1 },
                            inject_keycode = new inject_keycode
                            {
                                action = android_keyevent_action.AKEY_EVENT_ACTION_UP,
                                keycode = android_keycode.AKEYCODE_ENTER, repeat = 2,
                                metastate = android_metastate.AMETA_SHIFT_ON
                            },
                            inject_touch_event = new inject_touch_event
                            {
                                action = android_motionevent_action.AMOTION_EVENT_ACTION_MOVE, pointer_id = 5,
                                position = new position
                                {
                                    point = new point(100, 200),
                                    screen_size = new size { width = 1080, height = 1920 }
                                },
                                pressure = 1f, buttons = android_motionevent_buttons.AMOTION_EVENT_BUTTON_PRIMARY
                            },
                            inject_swipe_two_finger_event = new inject_swipe_two_finger_event { duration = 300 }
                        };
                        Assert.True(controller.controller_push_msg(controller, msg), type.ToString());
                        var sent = Receive(device, length);
                        Assert.Equal((byte)type, sent[0]);
                        if (type == control_msg_type.CONTROL_MSG_TYPE_INJECT_KEYCODE)
                            Assert.Equal(new byte[] { 0, 1, 0, 0, 0, 66, 0, 0, 0, 2, 0, 0, 0, 1 }, sent);
                        if (type == control_msg_type.CONTROL_MSG_TYPE_INJECT_TOUCH_EVENT)
                            Assert.Equal(new byte[] { 2, 2, 0, 0, 0, 0, 0, 0, 0, 5, 0, 0, 0, 100, 0, 0, 0, 200, 4, 56, 7, 128,
                                255, 255, 0, 0, 0, 0, 0, 0, 0, 1 }, sent);
                        if (type == control_msg_type.CONTROL_MSG_TYPE_SET_CLIPBOARD)
                            Assert.Equal(new byte[] { 9, 0, 0, 0, 0, 0, 0, 0, 7, 1, 0, 0, 0, 3, 97, 98, 99 }, sent);
                        if (type == control_msg_type.CONTROL_MSG_TYPE_INJECT_TWO_FINGER_EVENT)
                            Assert.Equal(new byte[] { 0, 0, 1, 44 }, new ArraySegment<byte>(sent, 33, 4));
                    }
                    Assert.Equal(0, device.Available);
                }
            }
            listener.Stop();
        }

        [Fact]
        public void ControllerPushMsg_ClosedSocket_FalseAndLogged()
        {
            var target = new MemoryTarget { Layout = "${message}" };
            LogManager.Setup().LoadConfiguration(c => c.ForLogger().WriteTo(target));
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Close();
            var controller = new controller(socket);
            var msg = new control_msg { type = control_msg_type.CONTROL_MSG_TYPE_QUIT };

            Assert.False(controller.controller_push_msg(controller, msg));
            Assert.Contains("controller_push_msg", target.Logs);
            LogManager.Configuration = null;
        }

        [Fact]
        public void EventConverter_MapsSdlEventsAndRefusesOthers()
        {
            var motion = default(android_motionevent_action);
            var key = default(android_keyevent_action);
            Assert.True(event_converter.convert_touch_action(SDL_EventType.SDL_FINGERMOTION, ref motion));
            Assert.Equal(android_motionevent_action.AMOTION_EVENT_ACTION_MOVE, motion);
            Assert.True(event_converter.convert_touch_action(SDL_EventType.SDL_FINGERUP, ref motion));
            Assert.Equal(android_motionevent_action.AMOTION_EVENT_ACTION_UP, motion);
            Assert.True(event_converter.convert_keycode_action(SDL_EventType.SDL_KEYUP, ref key));
            Assert.Equal(android_keyevent_action.AKEY_EVENT_ACTION_UP, key);
            Assert.False(event_converter.convert_touch_action(SDL_EventType.SDL_KEYDOWN, ref motion));
            Assert.False(event_converter.convert_keycode_action(SDL_EventType.SDL_FINGERDOWN, ref key));
            Assert.True(event_converter.convert_keycode(66, out var keycode));
            Assert.Equal(android_keycode.AKEYCODE_ENTER, keycode);
            Assert.False(event_converter.convert_keycode(0, out _));
        }

        [Fact]
        public void VideoStreamDecoder_DecodesFileToTheEnd()
        {
            var decoder = new VideoStreamDecoder(Clip);
            Assert.Equal("h264", decoder.CodecName);
            Assert.Equal(new Size(64, 48), decoder.FrameSize);
            Assert.Equal(AVPixelFormat.AV_PIX_FMT_YUV420P, decoder.PixelFormat);
            Assert.Equal("CyneRex", decoder.GetContextInfo()["title"]);
            int frames = 0;
            while (decoder.TryDecodeNextFrame(out var frame))
            {
                Assert.Equal(64, frame.width);
                frames++;
            }
            Assert.Equal(12, frames);
            decoder.Dispose();
            Assert.False(decoder.TryDecodeNextFrame(out _));
        }

        [Fact]
        public void VideoStreamDecoder_NotAVideo_ThrowsFFmpegMessage()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "not a video");
            var error = Assert.Throws<ApplicationException>(() => new VideoStreamDecoder(file));
            Assert.Equal("Invalid data found when processing input", error.Message);
            File.Delete(file);
        }

        [Fact]
        public void VideoFrameConverter_ScalesToBgr24()
        {
            using (var decoder = new VideoStreamDecoder(Clip))
            using (var converter = new VideoFrameConverter(decoder.FrameSize, decoder.PixelFormat, new Size(32, 24),
                       AVPixelFormat.AV_PIX_FMT_BGR24))
            {
                Assert.True(decoder.TryDecodeNextFrame(out var frame));
                var converted = converter.Convert(frame);
                Assert.Equal(32, converted.width);
                Assert.Equal(24, converted.height);
                Assert.True(converted.linesize[0] >= 32 * 3);
                Assert.Equal(0, converted.linesize[1]);
            }
        }
    }
}
