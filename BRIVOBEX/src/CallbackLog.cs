namespace BRIVOBEXCoreCLR
{
    public delegate void CallbackLogWriteHandler(string text);

    /// <summary>
    /// A log that owns no file: each write is handed to whoever listens, so a library can log into
    /// its caller's log.
    /// </summary>
    public class CallbackLog
    {
        public event CallbackLogWriteHandler WriteEvent;
        public event CallbackLogWriteHandler DebugWriteEvent;

        public void Write(string text)
        {
            CallbackLogWriteHandler handler = WriteEvent;
            if (handler != null)
            {
                handler(text);
            }
        }
    }
}
