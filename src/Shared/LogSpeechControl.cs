namespace VoiceAssistant.Shared
{
    /// <summary>
    /// Log categories of the speech control.
    /// </summary>
    public enum LogSpeechControl
    {
        General,
    }
}
