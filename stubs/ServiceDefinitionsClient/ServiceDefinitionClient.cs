// Stand-in for the key service and its client library (ServiceDefinitionsClient), which can't be had here.
// The key service's data is read from KeyService.Prod.json or KeyService.Staging.json in the app's folder,
// a JSON array of ServiceDefinition; a missing file throws, as an unreachable service would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace ServiceDefinitionsClient
{
    /// <summary>
    /// A service the key service knows of.
    /// </summary>
    public class ServiceDefinition
    {
        public string ServiceName { get; set; }
        public string Description { get; set; }
        public string ProductsSupported { get; set; }
        public string Language { get; set; }
        public string EndPointName { get; set; }
        public string EndPoint { get; set; }
        public string AppId { get; set; }
        public string Region { get; set; }
        public string ServiceKey { get; set; }
        public string Version { get; set; }
    }

    /// <summary>
    /// Client of the key service.
    /// </summary>
    public class ServiceDefinitionClient
    {
        public enum Environment
        {
            Prod,
            Staging,
        }

        readonly Environment _environment;

        ServiceDefinitionClient(Environment environment)
        {
            _environment = environment;
        }

        public static ServiceDefinitionClient CreateClient(Environment environment) => new ServiceDefinitionClient(environment);

        /// <summary>
        /// The services of the key service for a product (one of those ProductsSupported names, comma separated) and language.
        /// </summary>
        public List<ServiceDefinition> VoiceAssistServices(string product, string language, string major, string minor)
        {
            string path = Path.Combine(AppContext.BaseDirectory, $"KeyService.{_environment}.json");
            var definitions = JsonSerializer.Deserialize<List<ServiceDefinition>>(File.ReadAllText(path));

            return definitions
                .Where(d => d != null && string.Equals(d.Language, language, StringComparison.OrdinalIgnoreCase))
                .Where(d => (d.ProductsSupported ?? string.Empty).Split(',').Any(p => string.Equals(p.Trim(), product, StringComparison.OrdinalIgnoreCase)))
                .ToList();
        }
    }
}
