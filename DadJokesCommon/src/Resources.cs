/*
 * Fixed texts the screens show, speak or hand on; the screen tests compare the joke view, vote
 * toast, share sheet and info page with them exactly.
 */
namespace DadJokesCommon
{
    /// <summary>
    /// The texts the app shows, speaks and shares
    /// </summary>
    public static class Resources
    {
        public const string Intro = "Tap the screen or the arrow for a dad joke.";
        public const string Pause = "Thinking of a good one...";
        public const string Fail_Internet = "No jokes without the internet. Check your connection and try again.";
        public const string VoteRecorded = "Thanks, your vote was recorded.";
        public const string EmailSubject = "A dad joke for you";
        /// <summary>
        /// Appended right after the joke in the shared text, so the two line breaks leave a blank
        /// line before the signature.
        /// </summary>
        public const string EmailBody = "\n\nSent from my dad jokes app.";
        public const string ShareJoke = "Share this joke";
        public const string InfoScreen = "<html><body><h2>Dad jokes</h2><p>Tap the screen or the arrow for a new joke, "
            + "vote it up or down, share it, or turn the sound off.</p></body></html>";
    }
}
