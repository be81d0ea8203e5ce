/*
 * Extends the swipe finger event with two more unsigned x/y coordinate pairs.
 */
using System;

namespace ScrCpyLib
{
    public class SDL_SwipeTwoFingerEvent : SDL_SwipeFingerEvent
    {
        internal UInt32 x3;
        internal UInt32 y3;
        internal UInt32 x4;
        internal UInt32 y4;
    }
}
