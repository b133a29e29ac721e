/*
 * Drives a speech recognition instance end to end, using a text file of utterances as the
 * microphone. A gatherer is obtained first and released last. The calls go Initialize, then Enable
 * with the microphone path, then RecognizeOnceAsync. The outcome is read from the events the
 * instance raises: the recognized text on success, or a single cancellation reason when the
 * definition, the microphone or the key cannot be used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Recognition.Interfaces;
using Xunit;

namespace Recognition.Tests
{
    public class SpeechRecognitionTests : TestFiles
    {
        [Fact]
        public async Task RecognizeOnceRaisesTheSessionAndRecognizedEvents()
        {
            string product = NewProduct();
            KeyService("Prod", Speech(product), Clu(product));
            // The gatherer is held for the whole test and released only after the instance is
            // destroyed.
            var gatherer = Gather(product);
            var speech = RecognitionFactory.CreateSpeechRecognitionInstance();
            var events = new List<string>();
            string recognized = null;
            bool recognizingDuringSession = false;
            speech.SessionStarted += (s, e) => events.Add("SessionStarted");
            speech.SpeechStartDetected += (s, e) => events.Add("SpeechStartDetected");
            speech.SpeechRecognizing += (s, e) => events.Add("SpeechRecognizing");
            // IsRecognizing is sampled inside the handler to show the session is still open when
            // the result arrives.
            speech.SpeechRecognized += (s, e) => { events.Add("SpeechRecognized"); recognized = e.Text; recognizingDuringSession = speech.IsRecognizing(); };
            speech.SpeechEndDetected += (s, e) => events.Add("SpeechEndDetected");
            speech.SessionStopped += (s, e) => events.Add("SessionStopped");
            speech.SpeechRecognitionCanceled += (s, e) => events.Add("Canceled");

            Assert.True(speech.Initialize(product, ProductVersion, "en-US"));
            Assert.True(speech.Enable(Microphone("turn on the kitchen light", "and the hall")));
            await speech.RecognizeOnceAsync();

            // Distinct keeps the first occurrence of each event in order, so repeated
            // SpeechRecognizing events pass the check, while a Canceled event would fail it.
            Assert.Equal(new[] { "SessionStarted", "SpeechStartDetected", "SpeechRecognizing", "SpeechRecognized", "SpeechEndDetected", "SessionStopped" }, events.Distinct());
            // A single RecognizeOnceAsync call yields only the first utterance line, not the
            // second.
            Assert.Equal("turn on the kitchen light", recognized);
            Assert.True(recognizingDuringSession);
            // Once the awaited call returns, the session is over.
            Assert.False(speech.IsRecognizing());

            await speech.StopRecognizeOnceAsync();
            Assert.True(speech.Disable());
            Assert.False(speech.IsEnabled());
            Assert.True(speech.Destroy());
            RecognitionFactory.ReleaseServiceDefinitionsGatherer(gatherer);
        }

        [Fact]
        public async Task MissingDefinitionMissingMicrophoneOrEmptyKeyCancels()
        {
            string noSpeech = NewProduct();
            string withSpeech = NewProduct();
            string emptyKey = NewProduct();
            // noSpeech has only a CLU definition and emptyKey has a speech definition whose key is
            // empty, giving one product for each failure case below.
            KeyService("Prod", Clu(noSpeech), Speech(withSpeech), Clu(withSpeech), Speech(emptyKey, key: ""), Clu(emptyKey));

            // Each case breaks a different step: no speech definition, a microphone path that does
            // not exist, or an empty key.
            foreach (var (product, microphone, expected) in new[]
            {
                (noSpeech, Microphone("hello"), CancellationErrors.MissingServiceDefinitions),
                (withSpeech, "/no/such/microphone", CancellationErrors.RuntimeError),
                (emptyKey, Microphone("hello"), CancellationErrors.AuthenticationFailure),
            })
            {
                var gatherer = Gather(product);
                var speech = RecognitionFactory.CreateSpeechRecognitionInstance();
                var canceled = new List<CancellationErrors>();
                speech.SpeechRecognitionCanceled += (s, e) => canceled.Add(e.CancellationError);

                speech.Initialize(product, ProductVersion, "en-US");
                speech.Enable(microphone);
                await speech.RecognizeOnceAsync();

                // Each failure raises exactly one cancellation, with the expected reason.
                Assert.Equal(new[] { expected }, canceled);
                // A canceled recognition leaves the instance enabled.
                Assert.True(speech.IsEnabled());
                speech.Destroy();
                RecognitionFactory.ReleaseServiceDefinitionsGatherer(gatherer);
            }
        }
    }
}
