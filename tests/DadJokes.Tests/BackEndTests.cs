/*
 * Tests the back-end helpers against the DadJokes table at the endpoint and identity pool read
 * from the environment. Each test gets its own DynamoDb from Table, built with Cognito
 * credentials, while Ids scans the table directly so that results can be checked against the table
 * itself. Votes change shared rows, so the vote checks compare with a read taken just before. The
 * network-time test answers its own query on a loopback UDP socket.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Amazon;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.Model;
using DadJokesCommon;
using DadJokesCommon.AwsServices;
using DadJokesCommon.Helpers;
using Xunit;

// The tests share the console, the settings file and the screens' back stack.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DadJokes.Tests
{
    /// <summary>
    /// The back end against the local server that stubs/local-aws starts.
    /// </summary>
    public class BackEndTests : IDisposable
    {
        private static readonly string endpoint = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL");
        private static readonly string poolId = Environment.GetEnvironmentVariable("IDENTITY_POOL_ID");
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own client and
        /// disposes it.
        /// </summary>
        private readonly DynamoDb db = Table();

        public void Dispose() => db.Dispose();

        internal static DynamoDb Table() => new DynamoDb(endpoint, "DadJokes", new Cognito(poolId, RegionEndpoint.USWest2).GetCredentials());

        /// <summary>The table's ids in the order that a scan returns them.</summary>
        private static List<string> Ids()
        {
            // Uses the SDK client rather than DynamoDb, so the expected order does not come from
            // the code under test.
            using (var client = new AmazonDynamoDBClient(new AmazonDynamoDBConfig { ServiceURL = endpoint }))
                return client.ScanAsync(new ScanRequest("DadJokes")).Result.Items.Select(i => i["Id"].S).ToList();
        }

        [Fact]
        public async Task NextItemFollowsTheGivenIdAndWrapsToTheFirst()
        {
            var ids = Ids();
            // With scan order a, b, ..., z, the item after a must be b, and the item after z wraps
            // to a.
            Assert.Equal(ids[1], (await db.RetrieveNextItemAsync(ids[0])).Id);
            Assert.Equal(ids[0], (await db.RetrieveNextItemAsync(ids.Last())).Id);
            // A single space matches no row, yet some joke of the table must still come back.
            Assert.Contains((await db.RetrieveNextItemAsync(" ")).Id, ids);
        }

        [Fact]
        public async Task RandomItemIsAJokeOfTheTable()
        {
            var joke = await db.RetrieveRandomItemAsync();
            Assert.Contains(joke.Id, Ids());
            Assert.False(string.IsNullOrWhiteSpace(joke.Joke));
        }

        [Fact]
        public async Task GetItemReturnsTheJokeWithThatIdAndFailsForAnUnknownOne()
        {
            var id = Ids()[2];
            var joke = await db.GetItemAsync(id);
            Assert.Equal(id, joke.Id);
            // Every vote keeps Score = Upvote - Downvote, as the loaded jokes start.
            Assert.Equal(joke.Upvote - joke.Downvote, joke.Score);
            await Assert.ThrowsAnyAsync<Exception>(() => db.GetItemAsync("no such joke"));
        }

        [Fact]
        public async Task VoteMovesTheScoreAndTheVotedCounter()
        {
            var id = Ids()[3];
            var before = await db.GetItemAsync(id);
            await db.Vote(id, true);
            var up = await db.GetItemAsync(id);
            await db.Vote(id, false);
            var down = await db.GetItemAsync(id);
            // Example: Score 5, Upvote 7, Downvote 2 must become 6, 8, 2 after the up vote and 5,
            // 8, 3 after the down vote.
            Assert.Equal((before.Score + 1, before.Upvote + 1, before.Downvote), (up.Score, up.Upvote, up.Downvote));
            Assert.Equal((up.Score - 1, up.Upvote, up.Downvote + 1), (down.Score, down.Upvote, down.Downvote));
        }

        [Fact]
        public void PrintItemWritesALinePerAttributeAndTheClosingRow()
        {
            var text = DynamoDb.PrintItem(new Dictionary<string, AttributeValue>
            {
                ["Id"] = new AttributeValue("a"),
                ["Score"] = new AttributeValue { N = "3" },
                ["Tags"] = new AttributeValue { SS = new List<string> { "x", "y" } },
            });
            // Expects one line per attribute with its name, type and bracketed value, set members
            // joined by commas, then 48 asterisks; carriage returns are removed so that either
            // line ending passes.
            Assert.Equal("Id S=[a]\nScore N=[3]\nTags SS=[x,y]\n" + new string('*', 48) + "\n", text.Replace("\r", ""));
        }

        [Fact]
        public void CognitoAsksForANewIdentityOnlyWhenNoneIsKept()
        {
            var cognito = new Cognito(poolId, RegionEndpoint.USWest2);
            var old = cognito.GetIdentityId();
            cognito.GetCredentials().ClearIdentityCache();
            var identity = cognito.GetIdentityId();
            Assert.NotEqual(old, identity);
            // A second Cognito for the same pool must see the new identity, so the kept identity
            // has to outlive the instance that fetched it.
            Assert.Equal(identity, new Cognito(poolId, RegionEndpoint.USWest2).GetIdentityId());
        }

        [Fact]
        public async Task ServicesMovesOnFromTheLastJokeAndVotes()
        {
            var ids = Ids();
            // With the first id stored as the last one shown, GetNewJoke must return the second
            // and store it in its place.
            Settings.PutString("LASTJOKE_ID", ids[0]);
            using (var services = new Services())
            {
                var joke = await services.GetNewJoke();
                Assert.Equal(ids[1], joke.Id);
                Assert.Equal(ids[1], Settings.GetString("LASTJOKE_ID"));
                await services.Vote(joke.Id, false);
                Assert.Equal(joke.Downvote + 1, (await db.GetItemAsync(joke.Id)).Downvote);
            }
        }

        [Fact]
        public async Task NetworkTimeReadsTheSecondsAndFractionOfTheReply()
        {
            using (var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                var answer = Task.Run(async () =>
                {
                    var request = await server.ReceiveAsync();
                    Assert.Equal(0x1B, request.Buffer[0]);
                    // The reply is 48 zero bytes except for the seconds at offset 40 and the
                    // fraction at offset 44, both written big-endian.
                    var reply = new byte[48];
                    // 2026-01-01 00:00:00 UTC is 3976214400 s after 1900; the fraction is half a second.
                    BinaryPrimitives.WriteUInt32BigEndian(reply.AsSpan(40), 3976214400);
                    BinaryPrimitives.WriteUInt32BigEndian(reply.AsSpan(44), 0x80000000);
                    await server.SendAsync(reply, reply.Length, request.RemoteEndPoint);
                });
                var time = await Services.GetNetworkTime((IPEndPoint)server.Client.LocalEndPoint);
                await answer;
                Assert.Equal(new DateTime(2026, 1, 1, 0, 0, 0, 500), time.ToUniversalTime());
                // A reply that never comes ends the request instead of leaving it waiting.
                var unanswered = Services.GetNetworkTime((IPEndPoint)server.Client.LocalEndPoint);
                // The listener task has ended after its one reply, so this query gets none; it
                // must end within 10 seconds and then fault with TimeoutException.
                Assert.Same(unanswered, await Task.WhenAny(unanswered, Task.Delay(10000)));
                await Assert.ThrowsAsync<TimeoutException>(() => unanswered);
            }
        }
    }
}
