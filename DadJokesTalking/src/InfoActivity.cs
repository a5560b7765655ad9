/*
 * Shows a portrait page that renders the shared HTML info text in a transparent web view and
 * closes when its close button is tapped; the click handler is hooked up in OnCreate and removed
 * again in OnDestroy.
 */
using System;
using Android.App;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using DadJokesCommon;
using IO = System.IO;
using Console = System.Console;

namespace DadJokesTalking
{
    [Activity(Theme = "@android:style/Theme.Holo.Light.NoActionBar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class InfoActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.info);

            WebView web = FindViewById<WebView>(Resource.Id.webview1);
            // A transparent background lets the layout behind the web view show through the HTML
            // page.
            web.SetBackgroundColor(Color.Transparent);

            // The HTML string itself is passed in rather than a URL, so its text is decoded as
            // UTF-8.
            web.LoadData(DadJokesCommon.Resources.InfoScreen,
                "text/html", "utf-8");

            ImageButton closeBtn = FindViewById<ImageButton>(Resource.Id.closeBtn);
            closeBtn.Click += CloseBtn_Click;
        }

        private void CloseBtn_Click(object sender, EventArgs e)
        {
            Finish();
        }

        protected override void OnDestroy()
        {
            // No field keeps the button, so it is looked up again to unhook the handler added in
            // OnCreate.
            ImageButton closeBtn = FindViewById<ImageButton>(Resource.Id.closeBtn);
            closeBtn.Click -= CloseBtn_Click;
            base.OnDestroy();
        }
    }
}
