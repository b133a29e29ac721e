/*
 * Gives each recognition test an empty set of data files in the app's folder, plus helpers to
 * write them. The constructor and Dispose both delete the key service files, the overrides file
 * and the microphone files this instance created. A test therefore starts without them even if an
 * earlier run left some behind. Each test writes only the files it needs, and RecognitionFactory
 * reads them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using CluService;
using Recognition;
using Xunit;

// The tests share the key service's files and the overrides file in the app's folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Recognition.Tests
{
    /// <summary>
    /// Writes the key service's data and the overrides file for a test, and removes them after it.
    /// </summary>
    public abstract class TestFiles : IDisposable
    {
        protected static readonly Version ProductVersion = new Version(2, 3, 4);

        /// <summary>
        /// The file names the gatherer reads from AppContext.BaseDirectory. Each one is deleted
        /// before and after every test.
        /// </summary>
        static readonly string[] _files = { "KeyService.Prod.json", "KeyService.Staging.json", "AdditionalVoiceAssistantSettings.json" };

        readonly List<string> _microphones = new List<string>();

        protected TestFiles()
        {
            // Deleting here removes files left by a run that ended before Dispose.
            Dispose();
        }

        public void Dispose()
        {
            foreach (string file in _microphones.Concat(_files.Select(f => Path.Combine(AppContext.BaseDirectory, f))))
            {
                // File.Delete does nothing when the file is absent, so files a test never wrote
                // cause no error.
                File.Delete(file);
            }
        }

        /// <summary>
        /// The N format gives 32 hex digits with no dashes, so each call yields a product name no
        /// other test shares.
        /// </summary>
        protected static string NewProduct() => "Product" + Guid.NewGuid().ToString("N");

        /// <summary>
        /// All definitions for one environment are written as a single JSON array.
        /// </summary>
        protected static void KeyService(string environment, params object[] definitions) =>
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, $"KeyService.{environment}.json"), JsonSerializer.Serialize(definitions));

        protected static void Overrides(object settings) =>
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "AdditionalVoiceAssistantSettings.json"), JsonSerializer.Serialize(settings));

        protected static object Speech(string product, string key = "speech-key", string language = "en-US") =>
            new { ServiceName = "SpeechService", ProductsSupported = product, Language = language, Region = "westeurope", ServiceKey = key };

        protected static object Clu(string product, string endpoint = "http://127.0.0.1:1", string key = "clu-key", string language = "en-US") =>
            new { ServiceName = "CluService", ProductsSupported = product, Language = language, Region = "westeurope", ServiceKey = key, AppId = "HomeAssistant", EndPoint = endpoint };

        protected static IServiceDefinitionsGatherer Gather(string product, string language = "en-US")
        {
            var gatherer = RecognitionFactory.GetKeyServiceDefinitionsGatherer(product, ProductVersion, language);
            // The wait's result is ignored, so tests that expect gathering to fail can use this
            // helper too.
            gatherer.WaitForKeyServiceToBeGathered(TimeSpan.FromSeconds(10));
            return gatherer;
        }

        /// <summary>
        /// Starts the stand-in CLU service on a free loopback port.
        /// </summary>
        protected static CluServer StartCluService(out string url)
        {
            // Binding to port 0 lets the system choose a free port. The listener is stopped at
            // once so CluServer can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            url = $"http://127.0.0.1:{port}/";
            // The server's key is the same as the default key in Clu.
            return new CluServer(url, Path.Combine(AppContext.BaseDirectory, "SampleProject.json"), "clu-key");
        }

        protected string Microphone(params string[] utterances)
        {
            string path = Path.GetTempFileName();
            // Recorded per instance so Dispose deletes the temp file. Each utterance becomes one
            // line.
            _microphones.Add(path);
            File.WriteAllLines(path, utterances);
            return path;
        }
    }
}
