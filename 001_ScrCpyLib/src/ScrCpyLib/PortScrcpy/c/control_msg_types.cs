using System;

namespace ScrCpyLib.port_scrcpy.c
{
    /// <summary>
    /// control_msg_type: scrcpy's types with its wire values, then the types of this port
    /// </summary>
    internal enum control_msg_type : byte
    {
        CONTROL_MSG_TYPE_INJECT_KEYCODE = 0,
        CONTROL_MSG_TYPE_INJECT_TEXT = 1,
        CONTROL_MSG_TYPE_INJECT_TOUCH_EVENT = 2,
        CONTROL_MSG_TYPE_BACK_OR_SCREEN_ON = 4,
        CONTROL_MSG_TYPE_EXPAND_NOTIFICATION_PANEL = 5,
        CONTROL_MSG_TYPE_COLLAPSE_PANELS = 7,
        CONTROL_MSG_TYPE_GET_CLIPBOARD = 8,
        CONTROL_MSG_TYPE_SET_CLIPBOARD = 9,
        CONTROL_MSG_TYPE_ROTATE_DEVICE = 11,
        CONTROL_MSG_TYPE_INJECT_SWIPE_EVENT,
        CONTROL_MSG_TYPE_INJECT_LONG_SWIPE_EVENT,
        CONTROL_MSG_TYPE_INJECT_SWIPE_CURVED_EVENT,
        CONTROL_MSG_TYPE_INJECT_LONG_SWIPE_CURVED_EVENT,
        CONTROL_MSG_TYPE_INJECT_TWO_FINGER_EVENT,
        CONTROL_MSG_TYPE_INJECT_TEXT_INTENT,
        CONTROL_MSG_TYPE_REMOVE_TASK,
        CONTROL_MSG_TYPE_GET_NOTIFICATION,
        CONTROL_MSG_TYPE_GET_APPLICATION_INFO,
        CONTROL_MSG_TYPE_QUIT
    }

    /// <summary>
    /// size
    /// </summary>
    internal struct size
    {
        internal UInt16 width;
        internal UInt16 height;
    }

    /// <summary>
    /// position: a point on a screen of the given size
    /// </summary>
    internal struct position
    {
        internal point point;
        internal size screen_size;
    }

    internal struct inject_keycode
    {
        internal android_keyevent_action action;
        internal android_keycode keycode;
        internal UInt32 repeat;
        internal android_metastate metastate;
    }

    internal struct inject_text
    {
        internal string text;
    }

    internal struct inject_touch_event
    {
        internal android_motionevent_action action;
        internal UInt64 pointer_id;
        internal position position;
        internal float pressure;
        internal android_motionevent_buttons action_button;
        internal android_motionevent_buttons buttons;
    }

    internal struct set_clipboard
    {
        internal UInt64 sequence;
        internal string text;
        internal byte paste;
    }

    internal struct inject_swipe_event
    {
        internal point startPoint;
        internal point endPoint;
        internal UInt32 duration;
        internal UInt32 tapDuration;
    }

    internal struct inject_swipe_curved_event
    {
        internal point startPoint;
        internal point pivotPoint;
        internal point endPoint;
        internal UInt32 duration;
        internal UInt32 tapDuration;
    }

    internal struct inject_swipe_two_finger_event
    {
        internal point startPoint1;
        internal point endPoint1;
        internal point startPoint2;
        internal point endPoint2;
        internal UInt32 duration;
    }
}
