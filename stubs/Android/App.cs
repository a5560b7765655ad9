// Stand-in for Mono.Android's Android.App: the host that runs the app's screens. It inflates their layouts from
// Resources/layout next to the program, keeps the back stack and runs the screens on one UI thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Activity : Context
    {
        /// <summary>The back stack: the top screen is the last.</summary>
        public static readonly List<Activity> Screens = new List<Activity>();

        public static Activity Top => Screens.LastOrDefault();

        /// <summary>The layout's views by their Resource.Id name, in the layout's order.</summary>
        public readonly Dictionary<string, View> Views = new Dictionary<string, View>();

        public Resources Resources => new Resources(GetType().Assembly);

        public object Theme => null;

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        protected virtual void OnSaveInstanceState(Bundle outState) { }

        protected virtual void OnDestroy() { }

        /// <summary>Creates the screen on top of the others.</summary>
        public static Activity Start(Type type, Bundle savedInstanceState = null)
        {
            var activity = (Activity)Activator.CreateInstance(type);
            Screens.Add(activity);
            activity.OnCreate(savedInstanceState);
            return activity;
        }

        public void StartActivity(Intent intent) => Start(intent.Type);

        public void Finish()
        {
            OnDestroy();
            Screens.Remove(this);
        }

        /// <summary>As on a rotation: a new instance of the screen takes over this one's saved state.</summary>
        public void Recreate()
        {
            var state = new Bundle();
            OnSaveInstanceState(state);
            Finish();
            Start(GetType(), state);
        }

        public void SetContentView(int layoutResID)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var app = GetType().Assembly;
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", "layout", Resources.Name(app, "Layout", layoutResID) + ".xml");
            Views.Clear();
            foreach (var element in XDocument.Load(file).Descendants().Where(e => e.Attribute(android + "id") != null))
            {
                var name = element.Attribute(android + "id").Value.Split('/').Last();
                var type = typeof(View).Assembly.GetTypes().Single(t => t.Name == element.Name.LocalName);
                var view = (View)Activator.CreateInstance(type);
                view.Id = Resources.Value(app, "Id", name);
                Views[name] = view;
            }
        }

        public T FindViewById<T>(int id) where T : View => Views.Values.FirstOrDefault(v => v.Id == id) as T;

        public void RunOnUiThread(Action action)
        {
            if (UiThread.IsCurrent) action();
            else UiThread.Post(action);
        }
    }

    /// <summary>
    /// The UI thread: runs posted work and the continuations of the screens' async handlers in turn, and counts
    /// what is queued or running, async void methods included, so that Run can wait until all has ended.
    /// </summary>
    public class UiThread : SynchronizationContext
    {
        private static readonly UiThread context = new UiThread();
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread thread;
        private int pending;

        private UiThread()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        public static bool IsCurrent => Thread.CurrentThread == context.thread;

        public static void Post(Action action) => context.Post(_ => action(), null);

        /// <summary>Runs the action on the UI thread and waits until it and the async work it started have ended.</summary>
        public static void Run(Action action)
        {
            Post(action);
            lock (context)
                while (context.pending > 0) Monitor.Wait(context);
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            OperationStarted();
            queue.Add(() => d(state));
        }

        public override void OperationStarted()
        {
            lock (this) pending++;
        }

        public override void OperationCompleted()
        {
            lock (this)
                if (--pending == 0) Monitor.PulseAll(this);
        }

        private void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var work in queue.GetConsumingEnumerable())
            {
                try { work(); }
                catch (Exception e) { Console.WriteLine("unhandled: " + e); }
                finally { OperationCompleted(); }
            }
        }
    }
}
