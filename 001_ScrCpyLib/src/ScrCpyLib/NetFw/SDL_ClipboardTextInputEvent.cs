namespace ScrCpyLib
{
    /// <summary>
    /// Clipboard text input event structure (event.text.*)
    /// </summary>
    public class SDL_ClipboardTextInputEvent : SDL_Event
    {
        /// < The input string
        internal string text;
        internal byte paste;
    }
}
