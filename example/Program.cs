/*
 * Runs one voice turn from the console. It waits up to 10 seconds for service definitions, then
 * spots the first listed keyword within another 10 seconds, recognizes a single utterance and
 * sends its text for a prediction whose intents and entities it prints. Each recognizer is stopped
 * or disabled before the next stage starts. The keyword and the speech results reach the main flow
 * only through event handlers. The process exits with 0 only when a prediction came back, and with
 * 1 otherwise.
 */
using System;
using System.Threading.Tasks;
using Recognition;

namespace Example
{
    /// <summary>
    /// A caller of the recognition library: waits for the keyword on a microphone, recognizes the utterance and asks
    /// language understanding what it means. Usage: Example [microphone file]
    /// </summary>
    static class Program
    {
        const string _product = "Example";
        const string _language = "en-US";
        static readonly Version _version = new Version(1, 0);

        static async Task<int> Main(string[] args)
        {
            string microphone = args.Length > 0 ? args[0] : null;

            var gatherer = RecognitionFactory.GetKeyServiceDefinitionsGatherer(_product, _version, _language);
            if (!gatherer.WaitForKeyServiceToBeGathered(TimeSpan.FromSeconds(10)))
            {
                Console.WriteLine("No service definitions found.");
                return 1;
            }

            var keyword = RecognitionFactory.CreateKeywordRecognitionInstance();
            var keywordHeard = new TaskCompletionSource<string>();
            // TrySetResult is used rather than SetResult, so a second keyword event after the
            // first is ignored instead of throwing.
            keyword.KeywordRecognized += (s, e) => keywordHeard.TrySetResult(e.Text);
            keyword.KeywordRecognitionCanceled += (s, e) => Console.WriteLine("Keyword recognition canceled: " + e.CancellationError);
            keyword.Initialize();
            string[] keywords = keyword.GetAllKeywords();
            Console.WriteLine("Keywords: " + string.Join(", ", keywords));
            keyword.Enable(microphone);
            // The start task is discarded because completion is awaited through keywordHeard
            // below; only the first listed keyword is spotted.
            _ = keyword.StartKeywordRecognitionAsync(keywords[0]);
            // WhenAny returns whichever task ends first, so the delay winning means no keyword
            // came within 10 seconds.
            if (await Task.WhenAny(keywordHeard.Task, Task.Delay(TimeSpan.FromSeconds(10))) != keywordHeard.Task)
            {
                Console.WriteLine("No keyword heard.");
                return 1;
            }
            Console.WriteLine("Keyword: " + keywordHeard.Task.Result);
            await keyword.StopKeywordRecognitionAsync();
            keyword.Disable();

            var speech = RecognitionFactory.CreateSpeechRecognitionInstance();
            string text = null;
            // Each recognized event overwrites text, so the last one wins; text stays null when
            // none fires.
            speech.SpeechRecognized += (s, e) => text = e.Text;
            speech.SpeechRecognitionCanceled += (s, e) => Console.WriteLine("Speech recognition canceled: " + e.CancellationError);
            speech.Initialize(_product, _version, _language);
            speech.Enable(microphone);
            await speech.RecognizeOnceAsync();
            speech.Disable();
            speech.Destroy();
            Console.WriteLine("Recognized: " + text);

            var language = RecognitionFactory.CreateLanguageRecognitionInstance();
            language.LanguageRecognitionCanceled += (s, e) => Console.WriteLine("Language recognition canceled: " + e.CancellationError);
            language.Initialize(_product, _version, _language);
            var response = string.IsNullOrEmpty(text) ? null : await language.GetPredictionAsync(text, false);
            if (response != null)
            {
                Console.WriteLine("Top intent: " + response.GetTopIntent());
                foreach (var intent in response.GetIntents())
                {
                    Console.WriteLine($"Intent: {intent.Key} {intent.Value:0.00}");
                }
                foreach (var entity in response.GetEntities())
                {
                    foreach (var info in entity.Value)
                    {
                        // Offsets index the recognized text, which is the message that was sent:
                        // an entity at StartIndex 16 with Length 1 in "set a timer for 5 minutes"
                        // prints '5'.
                        Console.WriteLine($"Entity: {entity.Key} '{text.Substring((int)info.StartIndex, (int)info.Length)}' = {string.Join(", ", info.Values)}");
                    }
                }
            }
            language.Destroy();

            RecognitionFactory.ReleaseServiceDefinitionsGatherer(gatherer);
            return response != null ? 0 : 1;
        }
    }
}
