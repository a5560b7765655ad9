// Stand-in for the AWSSDK.CognitoIdentity package, which no registry here serves: AWS credentials for an
// unauthenticated identity of a Cognito identity pool. It asks the Cognito Identity service for the identity
// (GetId) and its credentials (GetCredentialsForIdentity) over the service's JSON protocol, at
// AWS_ENDPOINT_URL when that is set, else at the region's own endpoint.
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;
using Amazon.Runtime;

namespace Amazon.CognitoIdentity
{
    public class CognitoAWSCredentials : RefreshingAWSCredentials
    {
        private static readonly HttpClient http = new HttpClient();
        private readonly string identityPoolId;
        private readonly string endpoint;
        private string identityId;

        public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region)
        {
            this.identityPoolId = identityPoolId;
            endpoint = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL")
                ?? "https://cognito-identity." + region.SystemName + ".amazonaws.com";
        }

        public virtual string GetCachedIdentityId() => identityId;

        public virtual void CacheIdentityId(string identityId) => this.identityId = identityId;

        public virtual void ClearIdentityCache() => identityId = null;

        /// <summary>
        /// The cached identity, or a new one from the identity pool, which is then cached.
        /// </summary>
        public async Task<string> GetIdentityIdAsync()
        {
            var id = GetCachedIdentityId();
            if (string.IsNullOrWhiteSpace(id))
            {
                var response = await CallAsync("GetId", new { IdentityPoolId = identityPoolId }).ConfigureAwait(false);
                id = response.GetProperty("IdentityId").GetString();
                CacheIdentityId(id);
            }
            return id;
        }

        protected override CredentialsRefreshState GenerateNewCredentials()
        {
            return GenerateNewCredentialsAsync().GetAwaiter().GetResult();
        }

        protected override async Task<CredentialsRefreshState> GenerateNewCredentialsAsync()
        {
            var identity = await GetIdentityIdAsync().ConfigureAwait(false);
            var response = await CallAsync("GetCredentialsForIdentity", new { IdentityId = identity }).ConfigureAwait(false);
            var c = response.GetProperty("Credentials");
            return new CredentialsRefreshState(
                new ImmutableCredentials(c.GetProperty("AccessKeyId").GetString(), c.GetProperty("SecretKey").GetString(),
                    c.GetProperty("SessionToken").GetString()),
                DateTime.UnixEpoch.AddSeconds(c.GetProperty("Expiration").GetDouble()));
        }

        private async Task<JsonElement> CallAsync(string action, object request)
        {
            var content = new StringContent(JsonSerializer.Serialize(request));
            content.Headers.ContentType = new MediaTypeHeaderValue("application/x-amz-json-1.1");
            var message = new HttpRequestMessage(HttpMethod.Post, endpoint) { Content = content };
            message.Headers.Add("X-Amz-Target", "AWSCognitoIdentityService." + action);
            using (var response = await http.SendAsync(message).ConfigureAwait(false))
            {
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                    throw new AmazonServiceException(action + " failed: " + body);
                return JsonDocument.Parse(body).RootElement;
            }
        }
    }
}
