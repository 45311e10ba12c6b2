/*
 * Parses messages posted by the payment page. The action is read as an enum name string, and the
 * payload is kept untyped until AsTokenResult turns it into a TokenResult.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace EPaymentsBELSAZOClient.ManualEntryTokenProviders.GpiPayFields.Models
{
    public class WebViewMessage<T>
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public MessageType Action { get; set; }
        public T Payload { get; set; }

        public static WebViewMessage<T> FromJson(string json)
        {
            return JsonConvert.DeserializeObject<WebViewMessage<T>>(json, JsonHelpers.SnakeCaseJsonSerializerSettings);
        }

        public TokenResult AsTokenResult()
        {
            // Re-serializes the already parsed payload and deserializes it again with snake_case
            // names, turning the generic object into a TokenResult.
            return JsonConvert.DeserializeObject<TokenResult>(
                JsonConvert.SerializeObject(Payload), JsonHelpers.SnakeCaseJsonSerializerSettings);
        }
    }
}
