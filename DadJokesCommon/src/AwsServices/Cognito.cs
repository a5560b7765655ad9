/*
 * Gets AWS credentials from a Cognito identity pool and resolves the caller's identity id. The
 * credentials object is created once per instance and reused. The identity id comes from the
 * stored value when one exists; otherwise it is fetched from the pool and stored.
 */
namespace DadJokesCommon.AwsServices
{
    using Amazon;
    using Amazon.CognitoIdentity;
    public class Cognito
    {
        private readonly RegionEndpoint _region;
        private readonly string _identityPoolId;
        private CognitoAWSCredentials _credentials;
        public Cognito(string identityPoolId, RegionEndpoint region)
        {
            _region = region;
            _identityPoolId = identityPoolId;
        }
        public CognitoAWSCredentials GetCredentials()
        {
            // Created on the first call only, so later calls share the same object and its
            // identity cache.
            if (_credentials == null)
            {
                _credentials = new CredentialsProvider(_identityPoolId, _region);
            }
            return _credentials;
        }
        public string GetIdentityId()
        {
            var credentials = GetCredentials();
            var identity = credentials.GetCachedIdentityId();
            // An empty string counts as no identity, because the settings store returns one for a
            // missing key and ClearIdentityCache writes one.
            if (string.IsNullOrWhiteSpace(identity))
            {
                var identityTask = credentials.GetIdentityIdAsync();
                // This blocks the calling thread until the fetch finishes, and a failed fetch
                // surfaces here as an AggregateException.
                identityTask.Wait();
                identity = identityTask.Result;
                credentials.CacheIdentityId(identity);
            }
            return identity;
        }
    }
}
