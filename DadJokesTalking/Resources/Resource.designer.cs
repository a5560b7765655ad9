namespace DadJokesTalking
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int audio = 0x7f020000;
            public const int audioOff = 0x7f020001;
        }

        public partial class Id
        {
            public const int joke = 0x7f050000;
            public const int upvote = 0x7f050001;
            public const int downote = 0x7f050002;
            public const int nextButton = 0x7f050003;
            public const int BackgroundImage = 0x7f050004;
            public const int DownVote = 0x7f050005;
            public const int UpVote = 0x7f050006;
            public const int Info = 0x7f050007;
            public const int Share = 0x7f050008;
            public const int Sound = 0x7f050009;
            public const int webview1 = 0x7f05000a;
            public const int closeBtn = 0x7f05000b;
        }

        public partial class Layout
        {
            public const int activity_main = 0x7f030000;
            public const int info = 0x7f030001;
        }
    }
}
