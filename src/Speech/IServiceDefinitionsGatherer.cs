/*
 * Declares contracts for gathering speech and LUIS endpoint service definitions from a key
 * service, with a timed wait for that gathering. The internal extension adds product, version and
 * language matching plus clearing.
 */
using System;

using VoiceAssistant.Shared;
using static FSLogging.Logging;

namespace Recognition
{
    public interface IServiceDefinitionsGatherer
    {
        bool GatherFromKeyService();

        bool WaitForKeyServiceToBeGathered(TimeSpan timeout);

        SpeechEndpointServiceDefinition GetSpeechServiceDefinition();

        LuisEndpointServiceDefinition GetLuisServiceDefinition();
    }

    interface IServiceDefinitionsGathererInternal : IServiceDefinitionsGatherer
    {
        bool IsProduct(string product, Version version, string language);

        void Clear();
    }
}
