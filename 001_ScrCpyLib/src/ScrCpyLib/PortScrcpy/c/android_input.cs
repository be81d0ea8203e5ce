using System;

namespace ScrCpyLib.port_scrcpy.c
{
    /// <summary>
    /// android_keyevent_action (android/input.h)
    /// </summary>
    internal enum android_keyevent_action
    {
        AKEY_EVENT_ACTION_DOWN = 0,
        AKEY_EVENT_ACTION_UP = 1
    }

    /// <summary>
    /// android_motionevent_action (android/input.h)
    /// </summary>
    internal enum android_motionevent_action
    {
        AMOTION_EVENT_ACTION_DOWN = 0,
        AMOTION_EVENT_ACTION_UP = 1,
        AMOTION_EVENT_ACTION_MOVE = 2
    }

    /// <summary>
    /// android_motionevent_buttons (android/input.h)
    /// </summary>
    [Flags]
    internal enum android_motionevent_buttons
    {
        AMOTION_EVENT_BUTTON_PRIMARY = 1 << 0,
        AMOTION_EVENT_BUTTON_SECONDARY = 1 << 1,
        AMOTION_EVENT_BUTTON_TERTIARY = 1 << 2
    }

    /// <summary>
    /// android_metastate (android/input.h)
    /// </summary>
    [Flags]
    internal enum android_metastate
    {
        AMETA_NONE = 0,
        AMETA_ALT_ON = 0x02,
        AMETA_SHIFT_ON = 0x01,
        AMETA_CTRL_ON = 0x1000
    }

    /// <summary>
    /// android_keycode (android/keycodes.h)
    /// </summary>
    internal enum android_keycode
    {
        AKEYCODE_UNKNOWN = 0,
        AKEYCODE_HOME = 3,
        AKEYCODE_BACK = 4,
        AKEYCODE_ENTER = 66
    }
}
