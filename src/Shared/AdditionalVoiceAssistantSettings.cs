using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace VoiceAssistant.Shared
{
    /// <summary>
    /// Settings from the overrides file AdditionalVoiceAssistantSettings.json in the app's folder, read each time they are asked for.
    /// </summary>
    public sealed class AdditionalVoiceAssistantSettings
    {
        const string _settingsFile = "AdditionalVoiceAssistantSettings.json";

        static readonly JsonSerializerOptions _options = new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true };

        public static AdditionalVoiceAssistantSettings Instance { get; } = new AdditionalVoiceAssistantSettings();

        class Settings
        {
            public string KeyserviceEnvironment { get; set; }
            public List<SpeechEndpointServiceDefinition> SpeechEndpoints { get; set; }
            public List<LuisEndpointServiceDefinition> LuisEndpoints { get; set; }
        }

        AdditionalVoiceAssistantSettings()
        {
        }

        Settings Read()
        {
            string path = Path.Combine(AppContext.BaseDirectory, _settingsFile);
            return File.Exists(path) ? JsonSerializer.Deserialize<Settings>(File.ReadAllText(path), _options) : null;
        }

        /// <summary>
        /// The key service environment named in the overrides file, or empty.
        /// </summary>
        public string GetKeyserviceEnvironment() => Read()?.KeyserviceEnvironment ?? string.Empty;

        /// <summary>
        /// The speech endpoints of the overrides file, or null.
        /// </summary>
        public List<SpeechEndpointServiceDefinition> GetSpeechEndpointSettings()
        {
            var endpoints = Read()?.SpeechEndpoints;
            endpoints?.ForEach(endpoint => endpoint.source = ServiceDefinitionSource.OverridesFile);
            return endpoints;
        }

        /// <summary>
        /// The language understanding endpoints of the overrides file, or null.
        /// </summary>
        public List<LuisEndpointServiceDefinition> GetLuisEndpointSettings()
        {
            var endpoints = Read()?.LuisEndpoints;
            endpoints?.ForEach(endpoint => endpoint.source = ServiceDefinitionSource.OverridesFile);
            return endpoints;
        }
    }
}
