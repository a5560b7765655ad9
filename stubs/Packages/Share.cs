// Stand-in for the Plugin.Share package: the phone's share sheet. It writes the chooser title, subject and
// text to standard output.
using System;
using System.Threading.Tasks;

namespace Plugin.Share.Abstractions
{
    public class ShareMessage
    {
        public string Title { get; set; }
        public string Text { get; set; }
    }

    public class ShareOptions
    {
        public string ChooserTitle { get; set; }
    }
}

namespace Plugin.Share
{
    using Plugin.Share.Abstractions;

    public class CrossShare
    {
        public static CrossShare Current { get; } = new CrossShare();

        public Task<bool> Share(ShareMessage message, ShareOptions options = null)
        {
            Console.WriteLine("share: " + options?.ChooserTitle + "\nsubject: " + message.Title + "\ntext: " + message.Text);
            return Task.FromResult(true);
        }
    }
}
