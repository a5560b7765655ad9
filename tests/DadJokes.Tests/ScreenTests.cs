/*
 * Drives the screens the way the device program does: the constructor sends the console into a
 * buffer and launches the launcher activity. Tests touch views by their layout names through
 * Program.Command and read back view state, toasts, speech and share lines, and Dispose closes
 * every screen. Shown reads the joke whose id the app last stored under LASTJOKE_ID, so the screen
 * can be compared with the table.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Views;
using Android.Widget;
using DadJokesCommon;
using DadJokesCommon.Helpers;
using DadJokesTalking;
using Device;
using Xunit;
using static DadJokesCommon.Resources;

namespace DadJokes.Tests
{
    /// <summary>
    /// The screens on the Android stand-in, started and touched as the device does, against the local server.
    /// </summary>
    public class ScreenTests : IDisposable
    {
        private readonly TextWriter console = Console.Out;
        private readonly StringWriter output = new StringWriter();

        public ScreenTests()
        {
            Console.SetOut(output);
            Program.Launch();
        }

        public void Dispose()
        {
            // Closing first keeps any output from destroying the screens in the buffer.
            Program.Close();
            Console.SetOut(console);
        }

        private static View View(string id) => Activity.Top.Views[id];

        private static string Text(string id) => ((TextView)View(id)).Text;

        /// <summary>
        /// Through Program.Command, a hidden or unclickable view only prints a refusal and is not
        /// clicked.
        /// </summary>
        private static void Tap(string id) => Program.Command("tap " + id);

        private static async Task<DadJoke> Shown()
        {
            using (var db = BackEndTests.Table())
                return await db.GetItemAsync(Settings.GetString("LASTJOKE_ID"));
        }

        [Fact]
        public void DeviceStartsTheLauncherWithTheIntroAndTakesTouches()
        {
            // Main reads both lines: the tap is refused because the vote buttons start hidden, and
            // back finishes the only screen, which ends its loop.
            Console.SetIn(new StringReader("tap UpVote\nback\n"));
            Program.Main();
            var screen = output.ToString();
            Assert.StartsWith("[MainActivity]\n  BackgroundImage: Visible", screen);
            Assert.Contains($"joke: \"{Intro}\" Visible", screen);
            Assert.Contains("UpVote can't be tapped", screen);
            Assert.Null(Activity.Top);
            foreach (var id in new[] { "UpVote: ", "DownVote: ", "Share: ", "upvote: \"\" ", "downote: \"\" " })
                Assert.Contains(id + "Invisible", screen);
        }

        [Fact]
        public async Task NextJokeShowsAJokeOfTheTableOnceIn5Seconds()
        {
            Tap("BackgroundImage");
            var joke = await Shown();
            Assert.Equal(joke.Joke, Text("joke"));
            Assert.Equal(joke.Upvote.ToString(), Text("upvote"));
            Assert.Equal(joke.Downvote.ToString(), Text("downote"));
            Assert.All(new[] { "UpVote", "DownVote", "Share" }, id => Assert.Equal(ViewStates.Visible, View(id).Visibility));
            // A second request at once must leave the same joke, as a new one is allowed only once
            // in 5 seconds.
            Tap("nextButton");
            Assert.Equal(joke.Joke, Text("joke"));
            // The loading timer fires once, so nothing holds the screen after it is closed.
            var screen = new WeakReference(Activity.Top);
            await Task.Delay(1000);
            Program.Close();
            // Collect, run finalizers and collect again, so that only a live reference can keep
            // the closed screen alive.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            Assert.False(screen.IsAlive);
            // With no network the message takes the joke's place.
            var endpoint = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL");
            // An endpoint that is not expected to answer makes the request fail; the finally
            // restores the variable, which later tests read too.
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL", "http://127.0.0.1:9");
            try
            {
                Program.Launch();
                Tap("nextButton");
                Assert.Equal(Fail_Internet, Text("joke"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL", endpoint);
            }
        }

        [Fact]
        public void JokeIsSpokenUntilTheSoundIsTurnedOff()
        {
            Tap("nextButton");
            Assert.Contains($"speak: {Text("joke")} (pitch 0.4, rate 0.8)", output.ToString());
            Program.Command("back");
            Program.Launch();
            Tap("Sound");
            Assert.EndsWith("image=audioOff", View("Sound").ToString());
            // Drops the earlier speech, so only output after the sound was turned off is checked.
            output.GetStringBuilder().Clear();
            Tap("nextButton");
            // Proves that a joke was loaded, so the missing speak line does not just mean that
            // nothing happened.
            Assert.NotEqual(Intro, Text("joke"));
            Assert.DoesNotContain("speak:", output.ToString());
        }

        [Theory]
        [InlineData("UpVote", "upvote")]
        [InlineData("DownVote", "downote")]
        public async Task VoteCountsOnceAndReachesTheTable(string button, string count)
        {
            Tap("nextButton");
            var before = int.Parse(Text(count));
            Tap(button);
            Assert.Equal((before + 1).ToString(), Text(count));
            Assert.Equal(ViewStates.Visible, View(count).Visibility);
            Assert.Contains("toast: " + VoteRecorded, output.ToString());
            // After one vote both buttons are dimmed to 0.3 and stop taking taps.
            Assert.All(new[] { "UpVote", "DownVote" }, id => Assert.Equal((0.3f, false), (View(id).Alpha, View(id).Clickable)));
            var joke = await Shown();
            // The table's count rose too, so the vote reached the back end.
            Assert.Equal(before + 1, button == "UpVote" ? joke.Upvote : joke.Downvote);
        }

        [Fact]
        public void ShareHandsTheJokeToTheShareSheet()
        {
            Tap("nextButton");
            Tap("Share");
            Assert.Contains($"share: {ShareJoke}\nsubject: {EmailSubject}\ntext: {Text("joke")}{EmailBody}\n", output.ToString());
        }

        [Fact]
        public void InfoOpensTheInfoScreenAndCloseReturns()
        {
            Tap("Info");
            Assert.IsType<InfoActivity>(Activity.Top);
            Assert.EndsWith("page=" + InfoScreen, View("webview1").ToString());
            Tap("closeBtn");
            Assert.IsType<MainActivity>(Activity.Top);
            // Close finishes the info screen rather than starting a new main one, so one screen is
            // left.
            Assert.Single(Activity.Screens);
        }

        [Fact]
        public void RotationKeepsTheJokeCountsVoteAndSound()
        {
            Tap("nextButton");
            Tap("UpVote");
            Tap("Sound");
            // Every view but Sound must print the same after rotation. Sound was turned off before
            // rotating, so one more tap turning it back on to audio shows that the state survived.
            var before = Activity.Top.Views.Where(v => v.Key != "Sound").Select(v => v.Key + v.Value).ToList();
            Program.Command("rotate");
            Assert.Equal(before, Activity.Top.Views.Where(v => v.Key != "Sound").Select(v => v.Key + v.Value));
            Tap("Sound");
            Assert.EndsWith("image=audio", View("Sound").ToString());
        }
    }
}
