namespace ScrCpyLib
{
    /// <summary>
    /// SDL event types the controller converts (SDL_events.h values)
    /// </summary>
    public enum SDL_EventType : uint
    {
        SDL_KEYDOWN = 0x300,
        SDL_KEYUP = 0x301,
        SDL_FINGERDOWN = 0x700,
        SDL_FINGERUP = 0x701,
        SDL_FINGERMOTION = 0x702
    }

    /// <summary>
    /// General event structure
    /// </summary>
    public class SDL_Event
    {
        internal SDL_EventType type;
    }

    /// <summary>
    /// Swipe event structure
    /// </summary>
    public class SDL_SwipeFingerEvent : SDL_Event
    {
    }
}
