/*
 * Enumerates the language recognition technologies; CLU is its only member.
 */
using static FSLogging.Logging;
using VoiceAssistant.Shared;

namespace Recognition
{
    public enum LanguageRecognitionTechnology
    {
        CLU,
    }
}
