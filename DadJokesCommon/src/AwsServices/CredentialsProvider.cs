/*
 * Keeps the Cognito identity id in the app settings store under one fixed key through the base
 * class's cache overrides, so Cognito.GetIdentityId reads and writes it there.
 */
namespace DadJokesCommon.AwsServices
{
    using Amazon;
    using Amazon.CognitoIdentity;
    using DadJokesCommon.Helpers;

    public class CredentialsProvider : CognitoAWSCredentials
    {
        private const string IDENTITY_ID = "IDENTITY_ID";

        public CredentialsProvider(string identityPoolId, RegionEndpoint region)
            : base(identityPoolId, region)
        {}

        public override string GetCachedIdentityId()
        {
            return Settings.GetString(IDENTITY_ID);
        }

        public override void CacheIdentityId(string identityId)
        {
            Settings.PutString(IDENTITY_ID, identityId);
        }

        /// <summary>
        /// Clearing writes an empty string rather than removing the key, which callers treat the
        /// same as no stored id.
        /// </summary>
        public override void ClearIdentityCache()
        {
            Settings.PutString(IDENTITY_ID, "");
        }
    }
}
