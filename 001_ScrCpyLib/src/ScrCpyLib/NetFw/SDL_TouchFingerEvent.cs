using System;

namespace ScrCpyLib
{
    /// <summary>
    /// Touch finger event structure (event.tfinger.*)
    /// </summary>
    public class SDL_TouchFingerEvent : SDL_Event
    {
        internal UInt32 x;
        internal UInt32 y;
        internal UInt64 fingerId;
        internal float pressure;
    }
}
