// Stand-in for Mono.Android's Android.Views, Android.Widget and Android.Webkit: the views' state that the
// screens set, and their clicks. ToString shows that state as the device prints it.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public class View
    {
        private EventHandler click;

        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public float Alpha { get; set; } = 1;
        public bool Clickable { get; set; }

        /// <summary>As on Android, subscribing makes the view clickable.</summary>
        public event EventHandler Click
        {
            add { click += value; Clickable = true; }
            remove { click -= value; }
        }

        public bool PerformClick()
        {
            click?.Invoke(this, EventArgs.Empty);
            return click != null;
        }

        public override string ToString() => FormattableString.Invariant($"{Visibility} alpha={Alpha} clickable={Clickable}");
    }
}

namespace Android.Widget
{
    public class TextView : View
    {
        public string Text { get; set; } = "";

        public override string ToString() => "\"" + Text + "\" " + base.ToString();
    }

    public class ImageView : View
    {
        private Drawable image;

        public void SetImageDrawable(Drawable drawable) => image = drawable;

        public override string ToString() => base.ToString() + (image == null ? "" : " image=" + image);
    }

    public class ImageButton : ImageView { }

    public enum ToastLength { Short, Long }

    public class Toast
    {
        private string text;

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };

        /// <summary>
        /// Android shows the toast on screen for the chosen length; this stub prints the text to
        /// the console, and MakeText ignores the context and the length.
        /// </summary>
        public void Show() => Console.WriteLine("toast: " + text);
    }
}

namespace Android.Webkit
{
    public class WebView : View
    {
        private string page;

        /// <summary>
        /// Empty here; Android's WebView sets its background color.
        /// </summary>
        public void SetBackgroundColor(Color color) { }

        public void LoadData(string data, string mimeType, string encoding) => page = data;

        public override string ToString() => base.ToString() + (page == null ? "" : " page=" + page);
    }
}
