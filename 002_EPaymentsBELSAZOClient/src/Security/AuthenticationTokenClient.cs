/*
 * Posts the credential payload to v1.0/api/authentication under the given base address, in a
 * blocking or an async form, and deserializes the response. It reports false from
 * ShouldAuthenticate.
 */
using EPayments.WebAPI.Contracts;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace EPaymentsBELSAZOClient.Security
{
    public class AuthenticationTokenClient : PaymentsWebClientBase
    {
        private readonly AuthenticationRequestModel PostPayload;

        public AuthenticationTokenClient(AuthenticationRequestModel payload, string baseAddress)
        {
            PostPayload = payload;
            BaseAddress = baseAddress;
        }

        public AuthenticationResponseModel PostSecurityAccessRequest()
        {
            // Serialized with default Newtonsoft settings, so property names keep their C# casing.
            string requestContentPayload = JsonConvert.SerializeObject(PostPayload);

            string responseContent = PostData("v1.0/api/authentication", requestContentPayload);
            // A null response from PostData is treated as a failed login; the message names the
            // base address and username but not the password.
            if (responseContent == null)
            {
                throw new Exception("Please check username, password, and URL for authentication service " + BaseAddress + " and username " + PostPayload.Username +  ".");
            }
            return JsonConvert.DeserializeObject<AuthenticationResponseModel>(responseContent);
        }
        public async Task<AuthenticationResponseModel> PostSecurityAccessRequestAsync()
        {
            string requestContentPayload = JsonConvert.SerializeObject(PostPayload);

            string responseContent = await PostDataAsync("v1.0/api/authentication", requestContentPayload);
            if (responseContent == null)
            {
                throw new Exception("Please check username, password, and URL for authentication service " + BaseAddress + " and username " + PostPayload.Username + ".");
            }
            return JsonConvert.DeserializeObject<AuthenticationResponseModel>(responseContent);
        }
        public override bool ShouldAuthenticate()
        {
            return false;
        }
    }
}
