// Stand-in for Azure's conversational language understanding (CLU) service, which can't be had here.
// It answers POST /language/:analyze-conversations on the URL it is given, for the project file and key it is given:
// 401 when the key differs, 404 when projectName isn't its project; else the prediction computed from the project file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace CluService
{
    /// <summary>
    /// A CLU project: intents with their words, and list entities with their keys and synonyms.
    /// </summary>
    public class CluProject
    {
        public string ProjectName { get; set; }
        public Dictionary<string, List<string>> Intents { get; set; } = new Dictionary<string, List<string>>();
        public Dictionary<string, Dictionary<string, List<string>>> ListEntities { get; set; } = new Dictionary<string, Dictionary<string, List<string>>>();
    }

    /// <summary>
    /// Serves predictions for one project on a loopback URL until disposed.
    /// </summary>
    public sealed class CluServer : IDisposable
    {
        const string _analyzePath = "/language/:analyze-conversations";

        readonly HttpListener _listener = new HttpListener();
        readonly CluProject _project;
        readonly string _key;

        public CluServer(string url, string projectFile, string key)
        {
            _project = JsonSerializer.Deserialize<CluProject>(File.ReadAllText(projectFile), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            _key = key;
            _listener.Prefixes.Add(url.EndsWith('/') ? url : url + "/");
            _listener.Start();
            Task.Run(ServeAsync);
        }

        public string ProjectName => _project.ProjectName;

        async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // Stopped
                    return;
                }

                (int status, object body) = Answer(context.Request);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                byte[] bytes = JsonSerializer.SerializeToUtf8Bytes(body);
                await context.Response.OutputStream.WriteAsync(bytes).ConfigureAwait(false);
                context.Response.Close();
            }
        }

        (int, object) Answer(HttpListenerRequest request)
        {
            if (request.HttpMethod != "POST" || request.Url.AbsolutePath != _analyzePath)
            {
                return Error(404, "NotFound", "Resource not found.");
            }
            if (request.Headers["Ocp-Apim-Subscription-Key"] != _key)
            {
                return Error(401, "401", "Access denied due to invalid subscription key.");
            }

            JsonNode input;
            try
            {
                input = JsonNode.Parse(request.InputStream);
            }
            catch (JsonException)
            {
                return Error(400, "InvalidRequest", "The request body is not JSON.");
            }
            // Only projectName is checked here; the deploymentName parameter, which the real
            // service requires, and the api-version query are ignored.
            if ((string)input?["parameters"]?["projectName"] != _project.ProjectName)
            {
                return Error(404, "ProjectNotFound", "The project could not be found.");
            }
            if (input["analysisInput"]?["conversationItem"]?["text"]?.GetValue<string>() is not { } query)
            {
                return Error(400, "InvalidArgument", "No conversation item text.");
            }

            return (200, new { kind = "ConversationResult", result = new { query, prediction = Predict(query) } });
        }

        static (int, object) Error(int status, string code, string message) => (status, new { error = new { code, message } });

        /// <summary>
        /// Each intent scores the share of its words found in the query; digits make number entities and synonyms list entities.
        /// </summary>
        object Predict(string query)
        {
            var words = new HashSet<string>(Regex.Matches(query, @"\w+").Select(m => m.Value), StringComparer.OrdinalIgnoreCase);
            // An intent scores the fraction of its listed words that appear in the query: words
            // [set, timer] against "set an alarm" give 1/2 = 0.5. The real service scores with a
            // trained model instead.
            var intents = _project.Intents
                .Select(intent => new { category = intent.Key, confidenceScore = intent.Value.Count == 0 ? 0 : (double)intent.Value.Count(words.Contains) / intent.Value.Count })
                .OrderByDescending(intent => intent.confidenceScore)
                .ToList();
            string topIntent = intents.FirstOrDefault(intent => intent.confidenceScore > 0)?.category ?? "None";

            var entities = new List<(int offset, object entity)>();
            foreach (Match number in Regex.Matches(query, @"[0-9]+(,[0-9]+)*(\.[0-9]+)?"))
            {
                // "," is a group separator
                double value = double.Parse(number.Value.Replace(",", string.Empty), CultureInfo.InvariantCulture);
                var resolutions = new[] { new { resolutionKind = "NumberResolution", numberKind = value % 1 == 0 ? "Integer" : "Decimal", value } };
                entities.Add((number.Index, new { category = "number", text = number.Value, offset = number.Index, length = number.Length, confidenceScore = 1.0, resolutions }));
            }
            foreach (var listEntity in _project.ListEntities)
            {
                foreach (var item in listEntity.Value)
                {
                    foreach (string synonym in item.Value)
                    {
                        foreach (Match match in Regex.Matches(query, $@"\b{Regex.Escape(synonym)}\b", RegexOptions.IgnoreCase))
                        {
                            var extraInformation = new[] { new { extraInformationKind = "ListKey", key = item.Key } };
                            entities.Add((match.Index, new { category = listEntity.Key, text = match.Value, offset = match.Index, length = match.Length, confidenceScore = 1.0, extraInformation }));
                        }
                    }
                }
            }

            return new { topIntent, projectKind = "Conversation", intents, entities = entities.OrderBy(e => e.offset).Select(e => e.entity) };
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
