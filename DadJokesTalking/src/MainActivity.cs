/*
 * An Android activity that shows one joke at a time, fetched through a Services object. The user
 * can vote a joke up or down once, share it, open an info screen and switch speech on or off. The
 * joke text, vote counts, current id, voted flag, sound flag and last fetch time live in fields
 * and are saved to the Bundle and restored across recreation. UpdateTextAndButtonStates works out
 * the visibility and enabled state of the controls from LastJokeTime and HasVoted, so it runs
 * after those change. The service is created in OnCreate and disposed in OnDestroy, which also
 * removes every click handler added in OnCreate.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;
using DadJokesCommon;
using System.Net;
using System.Net.Http;
using static DadJokesCommon.Resources;
using Android.Content.PM;
using System.Timers;

namespace DadJokesTalking
{

    [Activity(MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait, Theme = "@android:style/Theme.Holo.Light.NoActionBar")]
    public class MainActivity : Activity
    {
        private Services service;

        private TextView jokeTextView;
        private TextView upVotes;
        private TextView downVotes;
        private ImageButton nextButton;
        private ImageButton UpVote;
        private ImageButton DownVote;
        private ImageButton Share;
        private ImageButton Info;
        private ImageButton Sound;
        private ImageView BackgroundImage;

        public static readonly string Tag = "DadJokesTalking";

        private bool SoundOn = true;
        private string currentId;
        private bool HasVoted;
        private bool FetchingJoke;
        const string STATE_JOKE = "last_joke";
        const string STATE_ID = "CurrentId";
        const string STATE_HASVOTED = "HasVoted";
        const string STATE_UPVOTES = "UpVotes";
        const string STATE_DOWNVOTES = "DownVotes";
        const string STATE_SOUND = "SoundOn";
        const string STATE_LASTJOKETIME = "LastJokeTime";

        /// <summary>
        /// Null until the first successful fetch; it drives both the five-second throttle and
        /// whether a joke counts as shown.
        /// </summary>
        private DateTime? LastJokeTime;
        protected override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutString(STATE_JOKE, jokeTextView.Text);
            outState.PutString(STATE_UPVOTES, this.upVotes.Text);
            outState.PutString(STATE_DOWNVOTES, this.downVotes.Text);
            outState.PutBoolean(STATE_SOUND, this.SoundOn);
            outState.PutString(STATE_ID, currentId);
            outState.PutBoolean(STATE_HASVOTED, HasVoted);
            // The time is written as culture-formatted text and read back with DateTime.TryParse
            // in OnCreate; if parsing fails, LastJokeTime stays null and the intro screen returns.
            if(LastJokeTime.HasValue) outState.PutString(STATE_LASTJOKETIME, LastJokeTime.ToString());

            base.OnSaveInstanceState(outState);
        }

        protected override void OnDestroy()
        {
            nextButton.Click -= NextButton_Click;
            BackgroundImage.Click -= NextButton_Click;
            DownVote.Click -= Voted_Click;
            UpVote.Click -= Voted_Click;
            Info.Click -= Info_Click;
            Share.Click -= Share_Click;
            Sound.Click -= Sound_Click;
            // Disposal releases the service created in OnCreate; the field is nulled so it is not
            // disposed twice.
            if (service != null)
            {
                service.Dispose();
                service = null;
            }
            base.OnDestroy();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Boot up
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_main);
            jokeTextView = FindViewById<TextView>(Resource.Id.joke);
            upVotes = FindViewById<TextView>(Resource.Id.upvote);
            downVotes = FindViewById<TextView>(Resource.Id.downote);
            // Restoring happens before UpdateTextAndButtonStates runs, so the restored HasVoted
            // and LastJokeTime decide which controls are visible.
            if(savedInstanceState != null)
            {
                jokeTextView.Text = savedInstanceState.GetString(STATE_JOKE);
                upVotes.Text = savedInstanceState.GetString(STATE_UPVOTES);
                downVotes.Text = savedInstanceState.GetString(STATE_DOWNVOTES);
                SoundOn = savedInstanceState.GetBoolean(STATE_SOUND);
                currentId = savedInstanceState.GetString(STATE_ID);
                HasVoted = savedInstanceState.GetBoolean(STATE_HASVOTED);
                string time = savedInstanceState.GetString(STATE_LASTJOKETIME);
                if(!string.IsNullOrWhiteSpace(time))
                {
                    DateTime temp;
                    if (DateTime.TryParse(time, out temp)) LastJokeTime = temp;
                }
            }
            nextButton = FindViewById<ImageButton>(Resource.Id.nextButton);
            nextButton.Click += NextButton_Click;
            BackgroundImage = FindViewById<ImageView>(Resource.Id.BackgroundImage);
            BackgroundImage.Click += NextButton_Click;
            DownVote = FindViewById<ImageButton>(Resource.Id.DownVote);
            DownVote.Click += Voted_Click;
            UpVote = FindViewById<ImageButton>(Resource.Id.UpVote);
            UpVote.Click += Voted_Click;
            Info = FindViewById<ImageButton>(Resource.Id.Info);
            Info.Click += Info_Click;
            Share = FindViewById<ImageButton>(Resource.Id.Share);
            Share.Click += Share_Click;
            Sound = FindViewById<ImageButton>(Resource.Id.Sound);
            Sound.Click += Sound_Click;
            // The icon follows SoundOn, which may have just been restored, so it matches the saved
            // setting after rotation.
            Sound.SetImageDrawable(Resources.GetDrawable(SoundOn ? Resource.Drawable.audio : Resource.Drawable.audioOff, this.Theme));
            // On a first launch LastJokeTime is null, so this shows the intro text and hides the
            // vote and share controls.
            UpdateTextAndButtonStates();
            // Remember to always dispose of Services when done.
            service = new Services();
        }

        private void Sound_Click(object sender, EventArgs e)
        {
            SoundOn = !SoundOn;
            Sound.SetImageDrawable(Resources.GetDrawable(SoundOn ? Resource.Drawable.audio : Resource.Drawable.audioOff, this.Theme));
        }

        /// <summary>
        /// Both the next button and the background image use this handler. The guard drops taps
        /// while a fetch is pending or within 5 seconds of the last success: after a fetch at
        /// 10:00:00, a tap at 10:00:03 gives 3 &lt; 5 and is ignored, while a tap at 10:00:06 goes
        /// ahead.
        /// </summary>
        private async void NextButton_Click(object sender, System.EventArgs e)
        {
            // Check if some form of joke is loaded
            if (FetchingJoke || LastJokeTime.HasValue && (DateTime.Now - LastJokeTime.Value).TotalSeconds < 5) return;
            try
            {
                // Get a new joke
                HasVoted = false;
                FetchingJoke = true;
                // The request starts before the text is cleared, so NoJoke's 500 ms "pause"
                // message appears only if the joke has not arrived by then.
                var randomJokeTask = service.GetNewJoke();

                RunOnUiThread(NoJoke);

                DadJoke randomJoke = await randomJokeTask;
                FetchingJoke = false;
                // LastJokeTime is set only after a successful fetch, and taps are ignored while
                // one is in flight. A network failure therefore leaves the throttle window
                // unchanged, and the user can retry at once.
                LastJokeTime = DateTime.Now;
                this.jokeTextView.Text = randomJoke.Joke;
                this.upVotes.Text = randomJoke.Upvote.ToString();
                this.downVotes.Text = randomJoke.Downvote.ToString();
                currentId = randomJoke.Id;
                // LastJokeTime is now set and HasVoted is false, so the vote buttons become
                // visible and clickable and the counts stay hidden until a vote.
                UpdateTextAndButtonStates();
                // Speak the joke
                if (SoundOn)
                {
                    await service.Speak(randomJoke.Joke, 0.4f, 0.8f);
                }
            }
            catch (Exception ex) when (ex is WebException || ex is HttpRequestException)
            {
                FetchingJoke = false;
                this.jokeTextView.Text = DadJokesCommon.Resources.Fail_Internet;
            }

        }
        private void Share_Click(object sender, System.EventArgs e)
        {
            OnShareClick();
        }
        private void Info_Click(object sender, System.EventArgs e)
        {
            var intent = new Intent(this, typeof(InfoActivity));
            this.StartActivity(intent);
        }
        /// <summary>
        /// Both vote buttons share this handler, and the sender is compared with UpVote to pick the
        /// direction. HasVoted is set before the request is sent, so one joke accepts only one
        /// vote.
        /// </summary>
        private async void Voted_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(currentId)) return;
            HasVoted = true;
            var upVote = sender == UpVote;
            try
            {
                var voteTask = service.Vote(currentId, upVote);
                // The buttons are dimmed while the request is pending, which blocks a second tap.
                RunOnUiThread(DisableButtons);
                await voteTask;
                RunOnUiThread(() =>
                {
                    int vote;
                    if (upVote)
                    {
                        // The count shown is raised locally instead of being fetched again: "12"
                        // becomes "13"; text that does not parse leaves vote at 0, so "1" is
                        // shown.
                        int.TryParse(upVotes.Text, out vote);
                        this.upVotes.Text = (vote +1).ToString();
                    }

                    else
                    {
                        int.TryParse(downVotes.Text, out vote);
                        this.downVotes.Text = (vote +1).ToString();
                    }
                    Toast.MakeText(this, DadJokesCommon.Resources.VoteRecorded, ToastLength.Long).Show();

                });
                // With HasVoted true, this reveals both counts and keeps the buttons disabled.
                UpdateTextAndButtonStates();
            }
            catch (Exception ex) when (ex is WebException || ex is HttpRequestException)
            {

                // The flag stays set here, so the dimmed buttons remain disabled after a failed
                // vote.
                this.jokeTextView.Text = DadJokesCommon.Resources.Fail_Internet;
            }
        }
        protected void OnShareClick()
        {
            // Nothing is shared when the text view is empty; otherwise the subject, the joke
            // followed by EmailBody, and ShareJoke come from the statically imported resources.
            if (string.IsNullOrWhiteSpace(jokeTextView.Text))
                return;

            service.Share(
                EmailSubject,
                string.Format("{0}{1}", this.jokeTextView.Text, EmailBody), ShareJoke);
        }

        private void UpdateTextAndButtonStates()
        {
            // A joke counts as shown only once a fetch has succeeded, not merely when the text
            // view holds text.
            bool hasJoke = LastJokeTime.HasValue;
            if (!hasJoke) this.jokeTextView.Text = DadJokesCommon.Resources.Intro;

            this.DownVote.Visibility = hasJoke ? ViewStates.Visible : ViewStates.Invisible;
            this.UpVote.Visibility = hasJoke ? ViewStates.Visible : ViewStates.Invisible;
            this.Share.Visibility = hasJoke ? ViewStates.Visible : ViewStates.Invisible;
            // The counts are shown only after a vote on a shown joke, so a voter sees the totals
            // only after voting.
            this.upVotes.Visibility = !hasJoke || !HasVoted ? ViewStates.Invisible : ViewStates.Visible;
            this.downVotes.Visibility = !hasJoke || !HasVoted ? ViewStates.Invisible : ViewStates.Visible;

            // Set Buttons as ClickAble
            if (HasVoted)
            {
                DisableButtons();
                return;
            }
            // Full opacity and clickability undo the dimming set by DisableButtons.
            this.DownVote.Alpha = 1.0f;
            this.DownVote.Clickable = true;
            this.UpVote.Alpha = 1.0f;
            this.UpVote.Clickable = true;
        }
        private void DisableButtons()
        {
            // An alpha of 0.3 dims the buttons to show they are disabled.
            this.DownVote.Alpha = 0.3f;
            this.DownVote.Clickable = false;
            this.UpVote.Alpha = 0.3f;
            this.UpVote.Clickable = false;
        }
        // Method to handle what happens when there is no currently loaded joke
        private void NoJoke()
        {
            // Loading later checks for this empty text to decide whether to show the pause
            // message.
            this.jokeTextView.Text = "";
            
            // A new timer is created on every call and fires once. The Loading handler checks the
            // text again on the UI thread, so it never overwrites a joke that has already arrived.
            var timer = new Timer(500) { AutoReset = false };

            // Elapsed is raised on a thread-pool thread, which is why Loading goes through
            // RunOnUiThread before touching the view.
            timer.Elapsed += Loading;
                timer.Start();
        }

        // Handles the loading process while there is no cached or loaded joke.
        void Loading(object sender, ElapsedEventArgs e) {
            RunOnUiThread(() =>
            {
                if (string.IsNullOrWhiteSpace(jokeTextView.Text))
                {
                    jokeTextView.Text = DadJokesCommon.Resources.Pause;
                }
            });
            return;
        }
    }
}
