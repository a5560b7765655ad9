using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CognitoIdentity;
using Amazon.DynamoDBv2.DocumentModel;
using Amazon.DynamoDBv2.Model;

namespace DadJokesCommon.AwsServices
{
    /// <summary>
    /// Provides methods to retrieve information from a DynamoDb table
    /// </summary>
    public class DynamoDb : IDisposable
    {
        // DynamoDb strings
        private const string _id = "Id";
        private const string _score = "Score";
        private const string _joke = "Joke";
        private const string _upvote = "Upvote";
        private const string _downvote = "Downvote";

        //-------------------------------------------------------------------------------
        //
        //-------------------------------------------------------------------------------

        /// <summary>
        /// Client used to communcate wit the dynamodb table
        /// </summary>
        private Amazon.DynamoDBv2.AmazonDynamoDBClient _client;

        /// <summary>
        /// Credentials used to generate the DynamoDbClient
        /// </summary>
        private CognitoAWSCredentials _credentials;

        /// <summary>
        /// Table name to query the information from
        /// </summary>
        private string _table;

        //-------------------------------------------------------------------------------
        //
        //-------------------------------------------------------------------------------

        /// <summary>
        /// Sets up the required information for communicating with the DynamoDb
        /// </summary>
        public DynamoDb(string endpoint, string tableName, CognitoAWSCredentials credentials)
        {
            _credentials = credentials;

            // Construct the client that will be used to communicate with DynamoDb
            Amazon.DynamoDBv2.AmazonDynamoDBConfig ddbconfig = new Amazon.DynamoDBv2.AmazonDynamoDBConfig();
            ddbconfig.ServiceURL = endpoint;
            _client = new Amazon.DynamoDBv2.AmazonDynamoDBClient(credentials, ddbconfig);

            // Record the table that we will be quering information from
            _table = tableName;
        }
		
		//-------------------------------------------------------------------------------
        //
        //-------------------------------------------------------------------------------

        /// <summary>
        /// Retrieves a random item from the dynamodb table and returns the information
        /// on the dad joke
        /// </summary>
        public async Task<DadJoke> RetrieveRandomItemAsync()
        {
            // Grab a random joke
            ScanRequest scanRequest;

            Dictionary<string, AttributeValue> page = new Dictionary<string, AttributeValue>();
            // A fresh GUID works as a random start key: Scan returns the first item that follows
            // it in the table's internal order, which gives an effectively random joke without
            // knowing the table size.
            page.Add(_id, new AttributeValue(Guid.NewGuid().ToString()));
            scanRequest = new ScanRequest()
            {
                TableName = _table,
                ExclusiveStartKey = page,
                Limit = 1
            };
            var queryResult = await _client.ScanAsync(scanRequest);

            // If we get an empty list of results then grab the first record in the table
            if (queryResult.Items.Count == 0)
            {
                // The start key can fall after the last item, so an empty page means wrap around
                // to the first item. Limit = 1 with no start key returns that first item.
                scanRequest = new ScanRequest()
                {
                    TableName = _table,
                    Limit = 1
                };
                queryResult = await _client.ScanAsync(scanRequest);
            }

            // This throws if the table is empty, because even the second scan returns no items.
            var item = queryResult.Items[0];

            // Parse the results so we can return the dad joke to the caller
            return Parse(item);
        }

        //-------------------------------------------------------------------------------
        //
        //-------------------------------------------------------------------------------

        /// <summary>
        /// Retrieves the next dad that occurs after the last joke given to this method
        /// </summary>
        public async Task<DadJoke> RetrieveNextItemAsync(string lastItem)
        {
            ScanRequest scanRequest;

            // If we are not given an item then provide a random item
            if (String.IsNullOrWhiteSpace(lastItem))
            {
                // With no previous joke, a new GUID serves as the start key, so this behaves like
                // RetrieveRandomItemAsync.
                lastItem = Guid.NewGuid().ToString();
            }

            // Set the query for the next item
            Dictionary<string, AttributeValue> page = new Dictionary<string, AttributeValue>()
            {
                { _id, new AttributeValue(lastItem) }
            };

            // Execute the query to get the next record after the last joke given to this method
            scanRequest = new ScanRequest()
            {
                TableName = _table,
                ExclusiveStartKey = page,
                Limit = 1
            };
            // Limit caps how many items are evaluated, so this page holds at most the single item
            // after lastItem. An id that no longer exists still works as a position in the order.
            var queryResult = await _client.ScanAsync(scanRequest);

            // If we get an empty list of results then grab the first record in the table
            if (queryResult.Items.Count == 0)
            {
                // Past the end of the scan order, wrap to the start of the table, so repeated
                // calls cycle through every joke.
                scanRequest = new ScanRequest()
                {
                    TableName = _table,
                    Limit = 1
                };
                // If the table is empty, this result is still empty and the indexing below throws.
                queryResult = await _client.ScanAsync(scanRequest);
            }

            // Get the first item that was found
            var item = queryResult.Items[0];

            // Parse the results so we can return the dad joke to the caller
            return Parse(item);
        }

        //-------------------------------------------------------------------------------
        //
        //-------------------------------------------------------------------------------

        /// <summary>
        /// Searches for the given item in the dynamodb table
        /// </summary>
        public async Task<DadJoke> GetItemAsync(string id)
        {
            // Look for the Item given to us
            Dictionary<string, AttributeValue> key = new Dictionary<string, AttributeValue>
            {
                { _id, new AttributeValue { S = id } }
            };

            // This is a strongly consistent read only if ConsistentRead is set. Here it is left at
            // its default, so a vote just recorded may not show up yet.
            var request = new GetItemRequest
            {
                TableName = _table,
                Key = key,
            };

            // Get the item
            var response = await _client.GetItemAsync(request);

            // Get the dad joke
            var item = response.Item;

            // Parse the results so we can return the dad joke to the caller
            return Parse(item);
        }

        //-------------------------------------------------------------------------------
        //
        //-------------------------------------------------------------------------------

        /// <summary>
        /// Votes on the current joke, either up or down and increments the score accordingly
        /// </summary>
        public async Task Vote(string id, bool upvote)
        {
            // Setup the attribute name to enable query score and votes
            Dictionary<string, string> expressionAttributeNames = new Dictionary<string, string>();
            // The names are aliased through #S, #U and #D so the expression never uses the
            // attribute names directly. This keeps them clear of DynamoDB reserved words.
            expressionAttributeNames.Add("#S", _score);

            // Setup the attributes we will use to update the counters
            Dictionary<string, AttributeValue> expressionAttributeValues = new Dictionary<string, AttributeValue>();
            string updateExpression;
            if (upvote == true)
            {
                // Add the Upvote counter to our query so we can handle the voting process
                expressionAttributeNames.Add("#U", DynamoDb._upvote);

                // An upvote uses the same +1 for both the score and the Upvote counter, so a
                // single value placeholder is enough.
                expressionAttributeValues.Add(":incrScore", new AttributeValue { N = "1" });

                // "#S + x" fails if Score is missing on the item. Every stored joke needs numeric
                // Score, Upvote and Downvote attributes, which Parse also requires.
                updateExpression = "SET #S = #S + :incrScore, #U = #U + :incrScore";
            }
            else
            {
                // Add the downvote counter to our query so we can handle the down voting process
                expressionAttributeNames.Add("#D", DynamoDb._downvote);

                // A downvote moves the score and the counter in opposite directions, so it needs
                // two separate values: -1 for the score and +1 for Downvote.
                expressionAttributeValues.Add(":incrScore", new AttributeValue { N = "-1" });
                expressionAttributeValues.Add(":incrDown", new AttributeValue { N = "1" });

                // Both attributes change in one UpdateItem call, so the score and the matching
                // counter are updated atomically together. Concurrent votes do not lose
                // increments.
                updateExpression = "SET #S = #S + :incrScore, #D = #D + :incrDown";
            }

            // This request will handle updating the score and the vote counters
            var request = new UpdateItemRequest
            {
                Key = new Dictionary<string, AttributeValue>()
                {
                    { _id, new AttributeValue { S = id } }
                },
                ExpressionAttributeNames = expressionAttributeNames,
                ExpressionAttributeValues = expressionAttributeValues,
                UpdateExpression = updateExpression,
                TableName = _table
            };

            // make the actual request to update the item
            await _client.UpdateItemAsync(request);
        }

        /// <summary>
        /// Handles the parsing of the table item into an object we can use on the device
        /// </summary>
        private DadJoke Parse(Dictionary<string, AttributeValue> newItem)
        {
            AttributeValue value;

            // Fetch the id
            if (newItem.TryGetValue(_id, out value) == false)
            {
                // GetItemAsync passes response.Item here. When the id is not found, that item has
                // no attributes, and this check throws before anything else runs.
                throw new Exception("Unable to parse Id");
            }
            string id = value.S;


            // Fetch the joke
            if (newItem.TryGetValue(_joke, out value) == false)
            {
                throw new Exception("Unable to parse joke");
            }
            string joke = value.S;

            // Fetch the score
            if (newItem.TryGetValue(_score, out value) == false)
            {
                throw new Exception("Unable to parse score");
            }
            int score;
            // Numbers are sent as strings in AttributeValue.N. A value outside the int range, or a
            // decimal value, fails the parse and throws instead of being truncated.
            if (int.TryParse(value.N, out score) == false)
            {
                throw new Exception("Unable to parse score value");
            }

            // Fetch the upvote
            if (newItem.TryGetValue(_upvote, out value) == false)
            {
                throw new Exception("Unable to parse upvote");
            }
            int upvote;
            if (int.TryParse(value.N, out upvote) == false)
            {
                throw new Exception("Unable to parse upvote value");
            }

            // Fetch the downvote
            if (newItem.TryGetValue(_downvote, out value) == false)
            {
                throw new Exception("Unable to parse downvote");
            }
            int downvote;
            if (int.TryParse(value.N, out downvote) == false)
            {
                throw new Exception("Unable to parse downvote value");
            }

            // Construct the dad joke object
            return new DadJoke() { Id = id, Joke = joke, Score = score, Upvote = upvote, Downvote = downvote };
        }

        /// <summary>
        /// Prints the item to a string so we can see the output
        /// </summary>
        public static string PrintItem(Dictionary<string, AttributeValue> attributeList)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            foreach (KeyValuePair<string, AttributeValue> kvp in attributeList)
            {
                string attributeName = kvp.Key;
                AttributeValue value = kvp.Value;

                // Only the S, N, SS and NS value types are printed. An attribute of any other type
                // shows its name with nothing after it.
                sb.AppendLine(attributeName + " " +
                    (value.S == null ? "" : "S=[" + value.S + "]") +
                    (value.N == null ? "" : "N=[" + value.N + "]") +
                    (value.SS == null ? "" : "SS=[" + string.Join(",", value.SS.ToArray()) + "]") +
                    (value.NS == null ? "" : "NS=[" + string.Join(",", value.NS.ToArray()) + "]")
                    );
            }
            // The row of asterisks separates items when several printouts are written one after
            // another.
            sb.AppendLine("************************************************");

            return sb.ToString();
        }
		
		//-------------------------------------------------------------------------------
        //
        //-------------------------------------------------------------------------------

        /// <summary>
        /// Handles the clean up process of releasing the dynamo db client
        /// </summary>
		public void Dispose()
        {
            // The client is set to null after it is disposed, so calling Dispose more than once
            // does nothing. The credentials are not disposed here and remain owned by the caller.
            if (_client != null)
            {
                _client.Dispose();
                _client = null;
            }
        }
    }
}
