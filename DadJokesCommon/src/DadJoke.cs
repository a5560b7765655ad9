namespace DadJokesCommon
{
    /// <summary>
    /// A joke from the DadJokes table with its score and vote counters
    /// </summary>
    public class DadJoke
    {
        public string Id { get; set; }
        public string Joke { get; set; }
        public int Score { get; set; }
        public int Upvote { get; set; }
        public int Downvote { get; set; }
    }
}
