// Stand-in for the Xam.Plugins.TextToSpeech package: the phone's speech engine, a device. It writes what it
// would speak, with pitch and rate, to standard output.
using System;
using System.Threading.Tasks;

namespace Plugin.TextToSpeech
{
    public class CrossTextToSpeech
    {
        public static CrossTextToSpeech Current { get; } = new CrossTextToSpeech();

        public Task Speak(string text, float? pitch = null, float? speakRate = null, float? volume = null)
        {
            Console.WriteLine(FormattableString.Invariant($"speak: {text} (pitch {pitch}, rate {speakRate})"));
            return Task.CompletedTask;
        }
    }
}
