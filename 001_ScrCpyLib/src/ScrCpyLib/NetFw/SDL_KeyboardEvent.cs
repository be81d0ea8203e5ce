namespace ScrCpyLib
{
    /// <summary>
    /// Keyboard button event structure (event.key.*)
    /// </summary>
    public class SDL_KeyboardEvent : SDL_Event
    {
        internal keysym keysym;
    }

    public class keysym
    {
        internal ushort mod;
        /**
         *  \brief The SDL virtual key representation
         */
        internal int keyCode;
    }
}
