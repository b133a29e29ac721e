/*
 * Checks how the key service definitions gatherer merges the key service's JSON files with the
 * overrides file, picks the best override for a product and language, and is shared and freed by
 * the factory. Each test writes its files through the TestFiles helpers under a fresh product
 * name. It then asks RecognitionFactory for a gatherer, waits for the background gathering and
 * reads the speech and CLU definitions. Every gatherer it obtains is released, so the factory's
 * cache ends each test as it began.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using VoiceAssistant.Shared;
using Xunit;

namespace Recognition.Tests
{
    public class ServiceDefinitionsGathererTests : TestFiles
    {
        [Fact]
        public void GathersKeyServiceDefinitionsMergedWithOverridesIntoOneSharedInstance()
        {
            string product = NewProduct();
            KeyService("Prod", Speech(product), Clu(product));
            // The override sets only the CLU key. The app id and endpoint still come from the key
            // service, yet the merged definition reports the overrides file as its source.
            Overrides(new { LuisEndpoints = new[] { new { product, language = "en-US", key = "override-key" } } });

            var gatherer = RecognitionFactory.GetKeyServiceDefinitionsGatherer(product, ProductVersion, "en-US");
            // Gathering runs in the background, so the definitions are read only after this wait
            // returns true within the timeout.
            Assert.True(gatherer.WaitForKeyServiceToBeGathered(TimeSpan.FromSeconds(10)));

            var speech = gatherer.GetSpeechServiceDefinition();
            // No speech override exists here, so both the key and the default westeurope region
            // are the key service's own values.
            Assert.Equal(("speech-key", "westeurope", ServiceDefinitionSource.KeyService), (speech.subscriptionKey, speech.subscriptionKeyRegion, speech.source));
            var clu = gatherer.GetLuisServiceDefinition();
            // Neither file sets a slot, so the expected Production value is supplied by the
            // gatherer.
            Assert.Equal(("override-key", "HomeAssistant", "Production", "http://127.0.0.1:1", ServiceDefinitionSource.OverridesFile),
                (clu.key, clu.appId, clu.slot, clu.endpoint, clu.source));

            // A diagnostic record of the definitions is written
            string log = Path.Combine(Path.GetTempPath(), "VoiceAssistantDiagnostics.log");
            // Polls for up to 5000 ms because the log is written separately from the gather call.
            // The unique product name and the app id identify this test's line.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(log) && File.ReadLines(log).Any(line => line.Contains(product) && line.Contains("HomeAssistant")), 5000));

            // Same product, major.minor and language: the same instance; another minor version: another
            Assert.Same(gatherer, RecognitionFactory.GetKeyServiceDefinitionsGatherer(product, new Version(2, 3, 9), "en-US"));
            // ProductVersion is 2.3.4, so 2.3.9 shares its major.minor and 2.4 does not. The extra
            // instance is released at once so it holds no reference afterwards.
            var other = RecognitionFactory.GetKeyServiceDefinitionsGatherer(product, new Version(2, 4), "en-US");
            Assert.NotSame(gatherer, other);
            RecognitionFactory.ReleaseServiceDefinitionsGatherer(other);

            // Cleared when the last user releases it
            RecognitionFactory.ReleaseServiceDefinitionsGatherer(gatherer);
            // The gatherer was handed out twice, by the first Get and by the same-instance check,
            // so one release leaves one user and the definitions stay readable.
            Assert.NotNull(gatherer.GetSpeechServiceDefinition());
            RecognitionFactory.ReleaseServiceDefinitionsGatherer(gatherer);
            // The second release drops the last user, which clears both definitions.
            Assert.Null(gatherer.GetSpeechServiceDefinition());
            Assert.Null(gatherer.GetLuisServiceDefinition());
            // A fully released gatherer is no longer cached, so asking again builds a new
            // instance.
            var next = RecognitionFactory.GetKeyServiceDefinitionsGatherer(product, ProductVersion, "en-US");
            Assert.NotSame(gatherer, next);
            RecognitionFactory.ReleaseServiceDefinitionsGatherer(next);
        }

        [Fact]
        public void StagingSettingReadsTheStagingKeyService()
        {
            string product = NewProduct();
            KeyService("Prod", Speech(product, "prod-key"), Clu(product));
            KeyService("Staging", Speech(product, "staging-key"), Clu(product));
            // Both environments have data, so getting the staging key shows the setting chose
            // KeyService.Staging.json over the Prod file that is read without it.
            Overrides(new { KeyserviceEnvironment = "Staging" });

            var gatherer = Gather(product);

            Assert.Equal("staging-key", gatherer.GetSpeechServiceDefinition().subscriptionKey);
            RecognitionFactory.ReleaseServiceDefinitionsGatherer(gatherer);
        }

        [Fact]
        public void BestOverrideIsProductAndLanguageThenProductThenLanguageThenAny()
        {
            string product = NewProduct();
            string otherProduct = NewProduct();
            // Key service data exists for both products in both languages, so every case has a
            // base definition and only the chosen override changes the key.
            KeyService("Prod", new[] { product, otherProduct }.SelectMany(p => new[] { "en-US", "de-DE" }.SelectMany(l => new[] { Speech(p, "key-service", l), Clu(p, language: l) })).ToArray());
            Overrides(new
            {
                SpeechEndpoints = new[]
                {
                    new { product = "*", language = "*", subscriptionKey = "any-product-any-language" },
                    new { product = "*", language = "en-US", subscriptionKey = "any-product-en-US" },
                    new { product, language = "*", subscriptionKey = "product-any-language" },
                    new { product, language = "en-US", subscriptionKey = "product-en-US" },
                },
            });

            // Example: otherProduct in de-DE matches neither product entry nor the en-US entry, so
            // only the any-product-any-language entry applies.
            foreach (var (p, language, expected) in new[]
            {
                (product, "en-US", "product-en-US"),
                (product, "de-DE", "product-any-language"),
                (otherProduct, "en-US", "any-product-en-US"),
                (otherProduct, "de-DE", "any-product-any-language"),
            })
            {
                var gatherer = Gather(p, language);
                var speech = gatherer.GetSpeechServiceDefinition();
                // The override entries carry no region, so westeurope still comes from the key
                // service while the source becomes the overrides file.
                Assert.Equal((expected, "westeurope", ServiceDefinitionSource.OverridesFile), (speech.subscriptionKey, speech.subscriptionKeyRegion, speech.source));
                RecognitionFactory.ReleaseServiceDefinitionsGatherer(gatherer);
            }
        }

        [Fact]
        public void WithoutKeyServiceDataTheOverridesAloneAreUsed()
        {
            string product = NewProduct();
            Overrides(new
            {
                SpeechEndpoints = new[] { new { product, language = "*", subscriptionKey = "override-speech", subscriptionKeyRegion = "northeurope" } },
                LuisEndpoints = new[] { new { product = "*", language = "*", appId = "OverrideApp", endpoint = "http://127.0.0.1:2", key = "override-clu" } },
            });

            // The TestFiles constructor deleted both key service files, so only the overrides file
            // feeds this gatherer.
            var gatherer = RecognitionFactory.GetKeyServiceDefinitionsGatherer(product, ProductVersion, "en-US");

            // Definitions taken from the overrides alone still count as gathered, so the wait
            // returns true.
            Assert.True(gatherer.WaitForKeyServiceToBeGathered(TimeSpan.FromSeconds(10)));
            var speech = gatherer.GetSpeechServiceDefinition();
            Assert.Equal(("override-speech", "northeurope", ServiceDefinitionSource.OverridesFile), (speech.subscriptionKey, speech.subscriptionKeyRegion, speech.source));
            var clu = gatherer.GetLuisServiceDefinition();
            Assert.Equal(("OverrideApp", "http://127.0.0.1:2", "override-clu", ServiceDefinitionSource.OverridesFile), (clu.appId, clu.endpoint, clu.key, clu.source));
            RecognitionFactory.ReleaseServiceDefinitionsGatherer(gatherer);
        }

        [Fact]
        public void WithNoDefinitionsAnywhereTheWaitReturnsFalse()
        {
            var gatherer = RecognitionFactory.GetKeyServiceDefinitionsGatherer(NewProduct(), ProductVersion, "en-US");

            // With no files at all, the wait runs out its ten seconds and returns false, and no
            // speech definition exists.
            Assert.False(gatherer.WaitForKeyServiceToBeGathered(TimeSpan.FromSeconds(10)));
            Assert.Null(gatherer.GetSpeechServiceDefinition());
            RecognitionFactory.ReleaseServiceDefinitionsGatherer(gatherer);
        }
    }
}
