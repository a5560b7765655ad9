// Stand-in for the phone: launches the app's MainLauncher activity on the Android stand-in, then reads one
// command a line from standard input until it ends, and prints the top screen after each:
//   tap ID   touches the view with that Resource.Id name, if it is visible and clickable
//   rotate   turns the phone: the top screen is saved, destroyed and created anew from its saved state
//   back     finishes the top screen
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Views;

namespace Device
{
    public static class Program
    {
        public static void Main()
        {
            Launch();
            Print();
            string line;
            while (Activity.Top != null && (line = Console.ReadLine()) != null)
            {
                Command(line);
                Print();
            }
            Close();
        }

        /// <summary>Destroys every screen, as at the end of input.</summary>
        public static void Close() => UiThread.Run(() => { while (Activity.Top != null) Activity.Top.Finish(); });

        /// <summary>Starts the activity that is marked as the launcher.</summary>
        public static void Launch()
        {
            var launcher = typeof(DadJokesTalking.Resource).Assembly.GetTypes()
                .Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            UiThread.Run(() => Activity.Start(launcher));
        }

        /// <summary>Carries out one command and waits until the work it started has ended.</summary>
        public static void Command(string line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var top = Activity.Top;
            switch (words.FirstOrDefault())
            {
                case "tap" when words.Length == 2:
                    var view = top.Views.GetValueOrDefault(words[1]);
                    if (view == null) Console.WriteLine("no view " + words[1]);
                    else if (view.Visibility != ViewStates.Visible || !view.Clickable) Console.WriteLine(words[1] + " can't be tapped");
                    else UiThread.Run(() => view.PerformClick());
                    break;
                case "rotate":
                    UiThread.Run(top.Recreate);
                    break;
                case "back":
                    UiThread.Run(top.Finish);
                    break;
                default:
                    Console.WriteLine("commands: tap ID, rotate, back");
                    break;
            }
        }

        private static void Print()
        {
            var top = Activity.Top;
            if (top == null) return;
            Console.WriteLine("[" + top.GetType().Name + "]");
            foreach (var view in top.Views)
                Console.WriteLine("  " + view.Key + ": " + view.Value);
        }
    }
}
