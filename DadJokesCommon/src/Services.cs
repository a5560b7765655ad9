/*
 * Wraps the joke backend, speech and sharing for the app, and sets the AWS SDK clock offset from
 * network time. The constructor queries three NTP servers, takes the first reply, and stores the
 * gap between that time and the local clock before lazily building Cognito credentials and the
 * DynamoDB client. Vote and GetNewJoke rebuild those clients if needed, so they still work after
 * Dispose has cleared them. GetNewJoke keeps the last joke id in Settings, so each call asks the
 * table for the item after the previous one.
 */
using System;
using System.Linq;
using System.Net;
using Amazon.CognitoIdentity;
using DadJokesCommon.AwsServices;
using Plugin.Share.Abstractions;
using System.Threading.Tasks;
using DadJokesCommon.Helpers;
using Plugin.TextToSpeech;
using System.Net.Sockets;
using Plugin.Share;

namespace DadJokesCommon
{
    public class Services : IDisposable
    {
        private CognitoAWSCredentials credentials;
        private DynamoDb _dynamoDb;
        private const string LAST_JOKE = "LASTJOKE_ID";

        public Services()
        {
            try
            {
                // GetTime returns local time, which is converted back to UTC here. Blocking on
                // Result, any failure lands in the empty catch and leaves the correction unset.
                Amazon.AWSConfigs.ManualClockCorrection = (GetTime().Result.ToUniversalTime() - DateTime.UtcNow);
            }
            catch { }
            InitializeDynamoDb();
        }

		public async Task Vote(string id, bool upvote)
		{
            InitializeDynamoDb();
            await _dynamoDb.Vote(id, upvote);
		}

        public async Task<DadJoke> GetNewJoke()
        {
            var previousJokeId = Settings.GetString(LAST_JOKE);
            InitializeDynamoDb();
            var joke = await _dynamoDb.RetrieveNextItemAsync(previousJokeId);
            // Saving the id after the fetch lets the next call, even in a later run, continue from
            // this joke.
            Settings.PutString(LAST_JOKE, joke.Id);
            return joke;
        }

        /// <summary>
        /// Credentials and client are created once each and reused. Environment variables override
        /// the built-in pool id and endpoint.
        /// </summary>
        protected void InitializeDynamoDb()
        {
            if (credentials == null)
                credentials = new Cognito(Environment.GetEnvironmentVariable("IDENTITY_POOL_ID") ?? "us-west-2:IDENTITY_POOL_ID_PLACEHOLDER", Amazon.RegionEndpoint.USWest2).GetCredentials();
            if (_dynamoDb != null) return;
            _dynamoDb = new DynamoDb(Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL") ?? "https://dynamodb.us-west-2.amazonaws.com", "DadJokes", credentials);
        }

        public async Task Speak(string textToSpeak, float pitch, float speed)
        {
            await CrossTextToSpeech.Current.Speak(textToSpeak, pitch: pitch, speakRate: speed, volume: 1.0f);
        }

        public void Share(string subject, string messageText, string title)
        {
            var shareOptions = new ShareOptions();
            var msg = new ShareMessage();
            msg.Title = subject;
            msg.Text = messageText;
            // The subject becomes the message title, while title only labels the platform's share
            // chooser.
            shareOptions.ChooserTitle = title;
            CrossShare.Current.Share(msg, shareOptions);
        }

        public static async Task<DateTime> GetTime()
        {
            var requests = new Task<DateTime>[3];
            requests[0] = Task.Run(() => GetNetworkTime("time.windows.com"));
            requests[1] = Task.Run(() => GetNetworkTime("time.google.com"));
            requests[2] = Task.Run(() => GetNetworkTime("pool.ntp.org"));
            // The first of the three lookups to finish decides the outcome, whether it returned a
            // time or threw.
            return await Task.WhenAny(requests).Result;
        }

        public static async Task<DateTime> GetNetworkTime(string ntpServer)
        {
            var addresses = Dns.GetHostEntry(ntpServer).AddressList;

            if ((null == addresses) || (0 == addresses.Length))
                throw new ArgumentException(@"Could not resolve ip address from '" + ntpServer + @"'.", "ntpServer");

            // Only the first resolved address is tried, on the standard NTP port 123.
            return await GetNetworkTime(new IPEndPoint(addresses[0], 123));
        }

        public static async Task<DateTime> GetNetworkTime(IPEndPoint ep)
        {
            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    await Task.Factory.FromAsync(socket.BeginConnect, socket.EndConnect, ep, null);
                    // The same 48-byte buffer carries the request and then receives the server's
                    // reply over it.
                    byte[] ntpData = new byte[48];
                    ntpData[0] = 0x1B;
                    await Task.Factory.FromAsync(
                        socket.BeginSend(ntpData, 0, ntpData.Length, SocketFlags.None, null, null),
                        socket.EndSend);

                    // A reply that is lost or late ends the wait after two seconds with a
                    // TimeoutException, and disposing the socket ends the receive.
                    await Task.Factory.FromAsync(
    socket.BeginReceive(ntpData, 0, ntpData.Length, SocketFlags.None, null, null),
    socket.EndReceive).WaitAsync(TimeSpan.FromSeconds(2));

                    return GetTime(ntpData);
                }
        }

        private static DateTime GetTime(byte[] ntpData)
        {
            // Bytes 40 to 47 hold the transmit timestamp: big-endian whole seconds since 1900,
            // then a fraction of 2^32. For example, a fraction of 0x80000000 gives 0x80000000 *
            // 1000 / 0x100000000 = 500 ms.
            ulong intpart = 0, fractpart = 0;

            for (var i = 0; i <= 3; i++) intpart = 256 * intpart + ntpData[40 + i];

            for (var i = 4; i <= 7; i++) fractpart = 256 * fractpart + ntpData[40 + i];

            var milliseconds = (intpart * 1000 + (fractpart * 1000) / 0x100000000L);
            var networkDateTime = (new DateTime(1900, 1, 1) + TimeSpan.FromTicks((long)milliseconds * TimeSpan.TicksPerMillisecond));

            // The result has no DateTime kind, so ToUniversalTime in the constructor treats it as
            // local and undoes this offset.
            return networkDateTime + TimeZoneInfo.Local.GetUtcOffset(networkDateTime);
        }

        #region IDisposable

        private bool _disposed;

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing after the first.
            if (_disposed) return;

            if (disposing)
            {
                credentials = null;
                if (_dynamoDb != null) _dynamoDb.Dispose();
                _dynamoDb = null;
            }
            _disposed = true;
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        #endregion
    }
}
