namespace ScrCpyLib
{
    /// <summary>
    /// Keyboard text input event structure (event.text.*)
    /// </summary>
    public class SDL_TextInputEvent : SDL_Event
    {
        /// < The input text
        internal string text;
    }
}
