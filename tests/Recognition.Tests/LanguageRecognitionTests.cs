using System.Collections.Generic;
using System.Threading.Tasks;
using Recognition.Interfaces;
using Xunit;

namespace Recognition.Tests
{
    public class LanguageRecognitionTests : TestFiles
    {
        /// <summary>
        /// Asks for the prediction of an utterance through the factory, with the events raised.
        /// </summary>
        static async Task<(ILanguageRecognitionResponse response, List<string> events)> PredictAsync(string product, string language, string text, bool floatingNumberWorkaroundEnabled = true)
        {
            // Each prediction gets its own gatherer for the product and language, released only
            // after the recognizer is destroyed.
            var gatherer = Gather(product, language);
            var clu = RecognitionFactory.CreateLanguageRecognitionInstance(floatingNumberWorkaroundEnabled: floatingNumberWorkaroundEnabled);
            var events = new List<string>();
            clu.LanguageRecognitionStarted += (s, e) => events.Add("Started");
            clu.LanguageRecognitionStopped += (s, e) => events.Add("Stopped");
            // Recording the error name tells the cancel reasons apart, e.g.
            // "Canceled:NoServiceDefinitionsFound".
            clu.LanguageRecognitionCanceled += (s, e) => events.Add("Canceled:" + e.CancellationError);

            // Initialize must succeed even for a product with only a speech definition; the
            // missing-definition test relies on that and expects a cancel from the prediction
            // instead.
            Assert.True(clu.Initialize(product, ProductVersion, language));
            var response = await clu.GetPredictionAsync(text, false);

            clu.Destroy();
            RecognitionFactory.ReleaseServiceDefinitionsGatherer(gatherer);
            return (response, events);
        }

        [Fact]
        public async Task PredictionGivesTopIntentIntentsAndEntities()
        {
            string product = NewProduct();
            using var service = StartCluService(out string url);
            KeyService("Prod", Speech(product), Clu(product, url));

            var (response, events) = await PredictAsync(product, "en-US", "Turn on the kitchen light and set it to 21 degrees");

            Assert.Equal(new[] { "Started", "Stopped" }, events);
            Assert.Equal("TurnOn", response.GetTopIntent());
            var intents = response.GetIntents();
            // Scores are nullable doubles, compared to six decimal places.
            Assert.Equal(2.0 / 3, intents["TurnOn"].Value, 6);
            Assert.Equal(0.5, intents["TurnOff"].Value, 6);
            var entities = response.GetEntities();
            var number = Assert.Single(entities["number"]);
            // In "Turn on the kitchen light and set it to 21 degrees", "21" begins at index 40 and
            // is 2 characters long.
            Assert.Equal((40L, 2L, "21"), (number.StartIndex, number.Length, Assert.Single(number.Values)));
            var room = Assert.Single(entities["Room"]);
            // "kitchen" spans indexes 12 to 18, while the entity's value is "Kitchen",
            // capitalized.
            Assert.Equal((12L, 7L, "Kitchen"), (room.StartIndex, room.Length, Assert.Single(room.Values)));
        }

        [Fact]
        public async Task FloatingNumberWorkaroundAppliesOnlyWhereTheLanguageUsesADecimalComma()
        {
            string product = NewProduct();
            using var service = StartCluService(out string url);
            // The product needs definitions for both en-US and nb-NO.
            KeyService("Prod", Speech(product), Clu(product, url), Speech(product, language: "nb-NO"), Clu(product, url, language: "nb-NO"));

            var (norwegian, _) = await PredictAsync(product, "nb-NO", "Set temperature to 1,5 degrees");
            // With the workaround on, the Norwegian decimal comma in "1,5" comes back as "1.5".
            Assert.Equal("1.5", Assert.Single(norwegian.GetEntities()["number"]).Values[0]);

            var (disabled, _) = await PredictAsync(product, "nb-NO", "Set temperature to 1,5 degrees", floatingNumberWorkaroundEnabled: false);
            // With the workaround off, the comma is dropped and "1,5" becomes "15".
            Assert.Equal("15", Assert.Single(disabled.GetEntities()["number"]).Values[0]);

            var (english, _) = await PredictAsync(product, "en-US", "Set temperature to 1,500 degrees");
            // In en-US the comma separates thousands, so "1,500" gives "1500" even with the
            // workaround on.
            Assert.Equal("1500", Assert.Single(english.GetEntities()["number"]).Values[0]);
        }

        [Fact]
        public async Task MissingDefinitionOrRefusedKeyCancels()
        {
            string noClu = NewProduct();
            string wrongKey = NewProduct();
            using var service = StartCluService(out string url);
            // noClu has only a speech definition; wrongKey has a CLU definition whose key the
            // service refuses.
            KeyService("Prod", Speech(noClu), Speech(wrongKey), Clu(wrongKey, url, key: "wrong-key"));

            var (missing, missingEvents) = await PredictAsync(noClu, "en-US", "Turn on the light");
            Assert.Null(missing);
            // Without a definition, Canceled is the only event; no Started is raised.
            Assert.Equal(new[] { "Canceled:NoServiceDefinitionsFound" }, missingEvents);

            var (refused, refusedEvents) = await PredictAsync(wrongKey, "en-US", "Turn on the light");
            Assert.Null(refused);
            // A refused key cancels after Started, with no Stopped and a null response.
            Assert.Equal(new[] { "Started", "Canceled:UnspecifiedReason" }, refusedEvents);
        }
    }
}
