/*
 * Maps the JSON fields of an access-token response onto public fields by their JsonProperty names,
 * and uses the user name as the object's identifier.
 */
using System;
using Newtonsoft.Json;

namespace SolnoLin
{
    /// <summary>
    ///     The response model returned from the access token response.
    /// </summary>
    public class MelrorenAccessToken : MelrorenObject
    {
        [JsonProperty("access_token")]
        public string accessToken;
        [JsonProperty("token_type")]
        public string tokenType;
        [JsonProperty("expires_in")]
        public long expiresIn;
        [JsonProperty("userName")]
        public string userName;
        [JsonProperty(".issued")]
        public DateTime issued;
        [JsonProperty(".expires")]
        public DateTime expires;

        /// <summary>
        /// The user name serves as the ID, so it is null when the response carries no userName
        /// field.
        /// </summary>
        protected override string GetObjectId()
        {
            return userName;
        }
    }
}
