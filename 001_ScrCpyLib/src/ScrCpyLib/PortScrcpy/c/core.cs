/*
 * Builds control messages, sends them to a device over a socket, and maps SDL event kinds to
 * Android action codes. controller sizes a buffer for a control_msg, and control_msg_serialize
 * writes the type byte and a big-endian payload through buffer_util. The bytes then go out through
 * net_send_all. A message whose serializer returns 0, or a send that writes fewer bytes, reports
 * false. event_converter holds small lookups from SDL event types and key values to their Android
 * equivalents.
 */
using System;
using System.Text;
using static ScrCpyLib.WinAPi;
using System.Net.Sockets;
using static ScrCpyLib.port_scrcpy.c.log;

namespace ScrCpyLib.port_scrcpy.c
{
    /// <summary>
    /// point
    /// </summary>
    internal struct point
    {
        internal UInt32 x;
        internal UInt32 y;

        public point()
        {
            x = 0;
            y = 0;
        }

        public point(UInt32 x, UInt32 y)
        {
            this.x = x;
            this.y = y;
        }
    }

    /// <summary>
    /// controller
    /// </summary>
    internal struct controller
    {
        /// <summary>
        /// controller
        /// </summary>
        /// <param name="socket">socket</param>
        public controller(Socket socket)
        {
            control_socket = socket;
        }

        /// <summary>
        /// controller
        /// </summary>
        public readonly Socket control_socket;

        private const int CONTROL_MSG_MAX_SIZE = 1 << 18;

        /// <summary>
        /// controller_push_msg
        /// </summary>
        /// <param name="controller">controller</param>
        /// <param name="msg">control_msg</param>
        /// <returns>bool</returns>
        internal  bool controller_push_msg(controller controller, control_msg msg)
        {
            // Wraps process_msg; if serializing or sending throws, the error is logged and the
            // result stays false.
            bool ok = false;
            try
            {
                ok = process_msg(controller, msg);
            }
            catch (Exception e)
            {
                new LOGE(e, "controller_push_msg");
            }

            return ok;
        }

        /// <summary>
        /// process_msg
        /// </summary>
        /// <param name="controller">controller</param>
        /// <param name="msg">control_msg</param>
        /// <returns>bool</returns>
        internal static bool process_msg(controller controller, control_msg msg)
        {
            // GetSize must be at least as large as what control_msg_serialize writes for the same
            // type.
            byte[] buf = new byte[GetSize(msg)];
            int length = msg.control_msg_serialize(msg, buf);
            // Zero length means the type has no serializer case, so nothing is sent.
            if (length == 0)
            {
                return false;
            }

            int w = net.net_send_all(controller.control_socket, buf, length);
            // Success only when the send reports every serialized byte.
            return w == length;
        }

        /// <summary>
        /// Gives the buffer size for each type, at least the serialized length. Text types reserve
        /// 4 bytes per UTF-16 char, never less than the UTF-8 length. For example, a 3-char text
        /// gets 1 + 8 + 12 = 21 bytes, while serialization needs at most 1 + 4 + 9.
        /// </summary>
        private static int GetSize(control_msg msg)
        {
            switch (msg.type)
            {
                case control_msg_type.CONTROL_MSG_TYPE_INJECT_SWIPE_EVENT:
                    return 21;
                case control_msg_type.CONTROL_MSG_TYPE_INJECT_LONG_SWIPE_EVENT:
                    return 25;
                case control_msg_type.CONTROL_MSG_TYPE_INJECT_SWIPE_CURVED_EVENT:
                    return 29;
                case control_msg_type.CONTROL_MSG_TYPE_INJECT_LONG_SWIPE_CURVED_EVENT:
                    return 33;
                case control_msg_type.CONTROL_MSG_TYPE_INJECT_TWO_FINGER_EVENT:
                    return 37;
                case control_msg_type.CONTROL_MSG_TYPE_INJECT_KEYCODE:
                    return 1 + 13;
                case control_msg_type.CONTROL_MSG_TYPE_INJECT_TEXT:
                case control_msg_type.CONTROL_MSG_TYPE_INJECT_TEXT_INTENT:
                case control_msg_type.CONTROL_MSG_TYPE_REMOVE_TASK:
                    return 1 + 8 + msg.inject_text.text.Length * 4;
                case control_msg_type.CONTROL_MSG_TYPE_SET_CLIPBOARD:
                    return 1 + 17 + msg.set_clipboard.text.Length * 4;
                case control_msg_type.CONTROL_MSG_TYPE_INJECT_TOUCH_EVENT:
                    return 32;
                case control_msg_type.CONTROL_MSG_TYPE_BACK_OR_SCREEN_ON:
                case control_msg_type.CONTROL_MSG_TYPE_EXPAND_NOTIFICATION_PANEL:
                case control_msg_type.CONTROL_MSG_TYPE_COLLAPSE_PANELS:
                case control_msg_type.CONTROL_MSG_TYPE_ROTATE_DEVICE:
                case control_msg_type.CONTROL_MSG_TYPE_GET_NOTIFICATION:
                case control_msg_type.CONTROL_MSG_TYPE_GET_APPLICATION_INFO:
                case control_msg_type.CONTROL_MSG_TYPE_QUIT:
                    return 1;
                case control_msg_type.CONTROL_MSG_TYPE_GET_CLIPBOARD:
                    return 2;
                // Unknown types still get 32 bytes, though serialization writes only the type byte
                // and returns 0.
                default:
                    return 32;
            }
        }
    }

    /// <summary>
    /// control_msg
    /// </summary>
    internal struct control_msg
    {
        internal control_msg_type type;
        internal inject_keycode inject_keycode;
        internal inject_text inject_text;
        internal inject_touch_event inject_touch_event;
        internal set_clipboard set_clipboard;
        internal inject_swipe_event inject_swipe_event;
        internal inject_swipe_curved_event inject_swipe_curved_event;
        internal inject_swipe_two_finger_event inject_swipe_two_finger_event;

        /// <summary>
        /// control_msg_serialize
        /// </summary>
        /// <param name="msg">control_msg</param>
        /// <param name="buf">buf</param>
        /// <returns>int</returns>
        internal int control_msg_serialize(control_msg msg,
                                         byte[] buf)
        {
            // Byte 0 is always the message type; any payload follows from byte 1.
            buf[0] = (byte)msg.type;
            switch (msg.type)
            {
                // Start and end points sit 8 bytes apart at 1 and 9 and the duration at 17, so 1 +
                // 8 + 8 + 4 = 21 bytes.
                case control_msg_type.CONTROL_MSG_TYPE_INJECT_SWIPE_EVENT:
                    {
                        write_position(buf, 1, msg.inject_swipe_event.startPoint);
                        write_position(buf, 9, msg.inject_swipe_event.endPoint);
                        buffer_util.buffer_write32be(buf, 17, msg.inject_swipe_event.duration);

                        return 21;
                    }
                // Same layout as a swipe plus a tap duration at 21, giving 25 bytes.
                case control_msg_type.CONTROL_MSG_TYPE_INJECT_LONG_SWIPE_EVENT:
                    {
                        write_position(buf, 1, msg.inject_swipe_event.startPoint);
                        write_position(buf, 9, msg.inject_swipe_event.endPoint);
                        buffer_util.buffer_write32be(buf, 17, msg.inject_swipe_event.duration);
                        buffer_util.buffer_write32be(buf, 21, msg.inject_swipe_event.tapDuration);

                        return 25;
                    }
                // Start, pivot and end points at 1, 9 and 17 and the duration at 25 give 29 bytes;
                // the long variant below adds tapDuration at 29 for 33.
                case control_msg_type.CONTROL_MSG_TYPE_INJECT_SWIPE_CURVED_EVENT:
                    write_position(buf, 1, msg.inject_swipe_curved_event.startPoint);
                    write_position(buf, 9, msg.inject_swipe_curved_event.pivotPoint);
                    write_position(buf, 17, msg.inject_swipe_curved_event.endPoint);
                    buffer_util.buffer_write32be(buf, 25, msg.inject_swipe_curved_event.duration);

                    return 29;
                case control_msg_type.CONTROL_MSG_TYPE_INJECT_LONG_SWIPE_CURVED_EVENT:
                    write_position(buf, 1, msg.inject_swipe_curved_event.startPoint);
                    write_position(buf, 9, msg.inject_swipe_curved_event.pivotPoint);
                    write_position(buf, 17, msg.inject_swipe_curved_event.endPoint);
                    buffer_util.buffer_write32be(buf, 25, msg.inject_swipe_curved_event.duration);
                    buffer_util.buffer_write32be(buf, 29, msg.inject_swipe_curved_event.tapDuration);

                    return 33;
                // Two start and end pairs at 1, 9, 17 and 25 and the duration at 33 give 37 bytes.
                case control_msg_type.CONTROL_MSG_TYPE_INJECT_TWO_FINGER_EVENT:
                    write_position(buf, 1, msg.inject_swipe_two_finger_event.startPoint1);
                    write_position(buf, 9, msg.inject_swipe_two_finger_event.endPoint1);
                    write_position(buf, 17, msg.inject_swipe_two_finger_event.startPoint2);
                    write_position(buf, 25, msg.inject_swipe_two_finger_event.endPoint2);
                    buffer_util.buffer_write32be(buf, 33, msg.inject_swipe_two_finger_event.duration);

                    return 37;
                // The action byte sits at 1, then keycode, repeat and metastate as 32-bit values
                // at 2, 6 and 10, 14 bytes in total.
                case control_msg_type.CONTROL_MSG_TYPE_INJECT_KEYCODE:
                    buf[1] = (byte)msg.inject_keycode.action;
                    buffer_util.buffer_write32be(buf, 2, (UInt32)msg.inject_keycode.keycode);
                    buffer_util.buffer_write32be(buf, 6, msg.inject_keycode.repeat);
                    buffer_util.buffer_write32be(buf, 10, (UInt32)msg.inject_keycode.metastate);
                    return 14;
                case control_msg_type.CONTROL_MSG_TYPE_INJECT_TEXT:
                case control_msg_type.CONTROL_MSG_TYPE_INJECT_TEXT_INTENT:
                case control_msg_type.CONTROL_MSG_TYPE_REMOVE_TASK:
                    {
                        // Length-prefixed UTF-8 text, cut to 2000 bytes, follows right after the
                        // type byte.
                        int len = write_string(msg.inject_text.text, 2000, buf, 1);
                        return 1 + len;
                    }
                case control_msg_type.CONTROL_MSG_TYPE_SET_CLIPBOARD:
                    {
                        // A 64-bit sequence at 1, the paste flag at 9, and length-prefixed text
                        // from 10.
                        buffer_util.buffer_write64be(buf, 1, msg.set_clipboard.sequence);
                        buf[9] = msg.set_clipboard.paste;
                        int len = write_string(msg.set_clipboard.text, 2000, buf, 10);
                        return 10 + len;
                    }
                case control_msg_type.CONTROL_MSG_TYPE_INJECT_TOUCH_EVENT:
                    {
                        // Action at 1, 64-bit pointer id at 2, a 12-byte position at 10, and
                        // 16-bit pressure at 22. action_button and buttons follow at 24 and 28, 32
                        // bytes in all.
                        buf[1] = (byte)msg.inject_touch_event.action;
                        buffer_util.buffer_write64be(buf, 2, msg.inject_touch_event.pointer_id);
                        write_position(buf, 10, msg.inject_touch_event.position);
                        ushort pressure = to_fixed_point_16(msg.inject_touch_event.pressure);
                        buffer_util.buffer_write16be(buf, 22, pressure);
                        buffer_util.buffer_write32be(buf, 24, (UInt32)msg.inject_touch_event.action_button);
                        buffer_util.buffer_write32be(buf, 28, (UInt32)msg.inject_touch_event.buttons);
                        return 32;
                    }
                // These types carry no payload, only the type byte.
                case control_msg_type.CONTROL_MSG_TYPE_BACK_OR_SCREEN_ON:
                case control_msg_type.CONTROL_MSG_TYPE_EXPAND_NOTIFICATION_PANEL:
                case control_msg_type.CONTROL_MSG_TYPE_COLLAPSE_PANELS:
                case control_msg_type.CONTROL_MSG_TYPE_ROTATE_DEVICE:
                case control_msg_type.CONTROL_MSG_TYPE_GET_NOTIFICATION:
                case control_msg_type.CONTROL_MSG_TYPE_GET_APPLICATION_INFO:
                case control_msg_type.CONTROL_MSG_TYPE_QUIT:
                    return 1;
                case control_msg_type.CONTROL_MSG_TYPE_GET_CLIPBOARD:
                    // A single zero byte follows the type.
                    buf[1] = 0;
                    return 2;
                default:
                        // Unrecognised types write only byte 0 and return 0, which process_msg
                        // treats as failure.
                        return 0;
            }
        }

        /// <summary>
        /// Writes a 4-byte big-endian byte count followed by the UTF-8 bytes, capped at max_len,
        /// and returns the total written. For example, "hé" encodes to 3 bytes, so 00 00 00 03 and
        /// those 3 bytes are written and 7 is returned.
        /// </summary>
        private int write_string(string utf8, int max_len, byte[] buf, int startIndex)
        {
            byte[] byteStr = Encoding.UTF8.GetBytes(utf8);
            int len = byteStr.Length;
            if (len > max_len)
            {
                len = max_len;
            }
            buffer_util.buffer_write32be(buf, startIndex, (UInt32)len);
            unsafe
            {
                // Only len bytes are copied, so a capped string loses its tail; buf must have 4 +
                // len bytes free from startIndex.
                fixed(byte* p1 = &buf[startIndex + 4], p2 = byteStr) { memcpy(p1, p2, len); }
            }
            
            return 4 + len;
        }

        /// <summary>
        /// Position form: x and y as 32-bit values, then screen width and height as 16-bit values,
        /// 12 bytes.
        /// </summary>
        private static void write_position(byte[] buf, int startIndex, position position)
        {
            buffer_util.buffer_write32be(buf, startIndex, position.point.x);
            buffer_util.buffer_write32be(buf, startIndex + 4, position.point.y);
            buffer_util.buffer_write16be(buf, startIndex + 8, position.screen_size.width);
            buffer_util.buffer_write16be(buf, startIndex + 10, position.screen_size.height);
        }

        /// <summary>
        /// Bare point form with x and y only, 8 bytes.
        /// </summary>
        private static void write_position(byte[] buf, int startIndex, point point)
        {
            buffer_util.buffer_write32be(buf, startIndex, point.x);
            buffer_util.buffer_write32be(buf, startIndex + 4, point.y);
        }

        /// <summary>
        /// Maps pressure 0..1 to 0..0xffff: 0.5 gives 32767 after truncation, 1.0 gives 65535, and
        /// larger values are clamped to 0xffff.
        /// </summary>
        private static UInt16 to_fixed_point_16(float f)
        {
            UInt32 i = (UInt32)(f * 65535f);
            if (i >= 0xffff)
            {
                i = 0xffff;
            }
            return (UInt16)i;
        }
    }

    /// <summary>
    /// event_converter
    /// </summary>
    internal struct event_converter
    {

        /// <summary>
        /// SDL finger motion, down and up become Android MOVE, DOWN and UP; any other type returns
        /// false and leaves to unchanged.
        /// </summary>
        internal static bool convert_touch_action(SDL_EventType from, ref android_motionevent_action to)
        {
            switch (from)
            {
                case SDL_EventType.SDL_FINGERMOTION:
                    to = android_motionevent_action.AMOTION_EVENT_ACTION_MOVE;
                    break;
                case SDL_EventType.SDL_FINGERDOWN:
                    to = android_motionevent_action.AMOTION_EVENT_ACTION_DOWN;
                    break;
                case SDL_EventType.SDL_FINGERUP:
                    to = android_motionevent_action.AMOTION_EVENT_ACTION_UP;
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Key down and up map to Android DOWN and UP; other types return false with to unchanged.
        /// </summary>
        internal static bool convert_keycode_action(SDL_EventType from, ref android_keyevent_action to)
        {
            switch (from)
            {
                case SDL_EventType.SDL_KEYDOWN:
                    to = android_keyevent_action.AKEY_EVENT_ACTION_DOWN;
                    break;
                case SDL_EventType.SDL_KEYUP:
                    to = android_keyevent_action.AKEY_EVENT_ACTION_UP;
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The incoming value is cast straight to android_keycode with no lookup table, so the
        /// caller's number is used as the Android code as is; 0 yields false.
        /// </summary>
        internal static bool convert_keycode(int from, ref android_keycode to, UInt16 mod, bool prefer_text)
        {
            to = (android_keycode)from;
            return to != 0;
        }

        /// <summary>
        /// Same cast as the overload above, without the extra arguments.
        /// </summary>
        internal static bool convert_keycode(int from, out android_keycode to)
        {
            to = (android_keycode)from;
            return to != 0;
        }
    }
}
