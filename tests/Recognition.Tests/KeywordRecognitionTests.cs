/*
 * These tests take a keyword recognizer from RecognitionFactory through its whole life:
 * Initialize, Enable with a microphone, Start, Stop, Disable, then Destroy. A microphone is the
 * path of a text file of lines, or null for lines typed on standard input. The tests check four
 * things. The keyword is reported each time a line holds it, in any case. Stopping silences the
 * recognizer. Disable ends a listen that is still waiting. An unknown keyword starts nothing.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace Recognition.Tests
{
    public class KeywordRecognitionTests : TestFiles
    {
        [Fact]
        public async Task KeywordIsRecognizedEachTimeItIsSaidUntilStopped()
        {
            var keyword = RecognitionFactory.CreateKeywordRecognitionInstance();
            // KeywordRecognized is raised from a background task, so a blocking collection with
            // timed TryTake waits for each report without racing it.
            var heard = new BlockingCollection<string>();
            keyword.KeywordRecognized += (s, e) => heard.Add(e.Text);

            Assert.True(keyword.Initialize());
            Assert.Equal(new[] { "Computer" }, keyword.GetAllKeywords());
            string microphone = Microphone("good morning", "computer, turn on the light");
            Assert.True(keyword.Enable(microphone));
            // This task is not awaited yet; it is awaited only after the recognizer is stopped.
            Task started = keyword.StartKeywordRecognitionAsync("Computer");

            // "good morning" lacks the keyword, so the second line is the first match. The
            // reported text is the keyword's name, "Computer", not the line, even though the line
            // says "computer".
            Assert.True(heard.TryTake(out string first, 5000));
            Assert.Equal("Computer", first);
            Assert.True(keyword.IsKeywordRecognitionStarted());

            // It restarts itself and hears a later line
            File.AppendAllText(microphone, "hey COMPUTER" + Environment.NewLine);
            // The file reader resumes after the lines it has already read, so only the appended
            // line can produce this second report.
            Assert.True(heard.TryTake(out string second, 5000));
            Assert.Equal("Computer", second);

            await keyword.StopKeywordRecognitionAsync();
            Assert.False(keyword.IsKeywordRecognitionStarted());
            await started;
            File.AppendAllText(microphone, "computer again" + Environment.NewLine);
            // Once stopped, a line that holds the keyword must raise no event within 500 ms.
            Assert.False(heard.TryTake(out _, 500));
            keyword.Disable();
            keyword.Destroy();
        }

        [Fact]
        public async Task KeywordAndSpeechBothHearALineTypedOnTheDefaultMicrophone()
        {
            string product = NewProduct();
            KeyService("Prod", Speech(product), Clu(product));
            var gatherer = Gather(product);
            // Every default-microphone AudioConfig hears the typed lines from the first one, so
            // the speech recognizer below hears the same line the keyword spotter matched.
            Console.SetIn(new StringReader("Computer, switch off the lounge light" + Environment.NewLine));
            var keyword = RecognitionFactory.CreateKeywordRecognitionInstance();
            var heard = new BlockingCollection<string>();
            keyword.KeywordRecognized += (s, e) => heard.Add(e.Text);
            keyword.Initialize();
            keyword.Enable(null);
            _ = keyword.StartKeywordRecognitionAsync("Computer");

            Assert.True(heard.TryTake(out string spotted, 5000));
            Assert.Equal("Computer", spotted);
            await keyword.StopKeywordRecognitionAsync();
            keyword.Disable();

            var speech = RecognitionFactory.CreateSpeechRecognitionInstance();
            string recognized = null;
            speech.SpeechRecognized += (s, e) => recognized = e.Text;
            speech.Initialize(product, ProductVersion, "en-US");
            speech.Enable(null);
            // The timeout makes a listen that never ends fail the test instead of hanging it.
            await speech.RecognizeOnceAsync().WaitAsync(TimeSpan.FromSeconds(5));

            // The recognized text is the whole line, keyword included.
            Assert.Equal("Computer, switch off the lounge light", recognized);
            speech.Destroy();
            RecognitionFactory.ReleaseServiceDefinitionsGatherer(gatherer);
        }

        [Fact]
        public async Task DisableEndsARecognitionStillListening()
        {
            var keyword = RecognitionFactory.CreateKeywordRecognitionInstance();
            keyword.Initialize();
            keyword.Enable(Microphone("good morning"));
            Task listening = keyword.StartKeywordRecognitionAsync("Computer");

            // The recognizer is disabled while it still waits for a line that holds the keyword.
            keyword.Disable();

            // This passes only if Disable lets the start task finish within five seconds.
            await listening.WaitAsync(TimeSpan.FromSeconds(5));
        }

        [Fact]
        public async Task UnknownKeywordStartsNothing()
        {
            var keyword = RecognitionFactory.CreateKeywordRecognitionInstance();
            keyword.Initialize();
            keyword.Enable(Microphone("computer"));

            await keyword.StartKeywordRecognitionAsync("Nobody");

            // "Nobody" is not among the initialized keywords, so the start completes and
            // recognition is not running.
            Assert.False(keyword.IsKeywordRecognitionStarted());
        }
    }
}
