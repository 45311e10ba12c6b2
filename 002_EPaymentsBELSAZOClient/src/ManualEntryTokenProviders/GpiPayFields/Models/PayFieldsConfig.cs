/*
 * Builds the settings handed to the payment page. The registry location comes from this assembly's
 * appSettings, the API key and environment come from the payments web service, and the default
 * cardholder details come from the caller. The constructor validates all three required values.
 * ToJson then serializes the whole object with the camelCase settings.
 */
using System.Configuration;
using System.Reflection;
using Newtonsoft.Json;
using EPayments.WebAPI.Contracts;

namespace EPaymentsBELSAZOClient.ManualEntryTokenProviders.GpiPayFields.Models
{
    public static class JsonHelpers
    {
        /// <summary>
        /// Used by ToJson, so properties are written as apiKey, environment, registryLocation and
        /// defaultCardholder; null values are omitted and unknown members are ignored when reading.
        /// </summary>
        public static readonly JsonSerializerSettings CamelCaseJsonSerializerSettings = new JsonSerializerSettings
        {
            DateFormatHandling = DateFormatHandling.IsoDateFormat,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            NullValueHandling = NullValueHandling.Ignore,
            ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
        };

        /// <summary>
        /// Used for messages from the page, so TemporaryToken maps to temporary_token and
        /// MaskedCardNumber to masked_card_number.
        /// </summary>
        public static readonly JsonSerializerSettings SnakeCaseJsonSerializerSettings = new JsonSerializerSettings
        {
            DateFormatHandling = DateFormatHandling.IsoDateFormat,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            NullValueHandling = NullValueHandling.Ignore,
            ContractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver
            {
                NamingStrategy = new Newtonsoft.Json.Serialization.SnakeCaseNamingStrategy()
            }
        };
    }
   

    public sealed class DefaultCardholderInfo
    {
        public string Address { get; internal set; }
        public string PostalCode { get; internal set; }
        public string CardholderName { get; internal set; }
    }

    public sealed class PayFieldsConfig
    {
        public string ApiKey { get; internal set; }
        public string Environment { get; internal set; }
        public string RegistryLocation { get; internal set; }
        public DefaultCardholderInfo DefaultCardholder { get; internal set; }

        public PayFieldsConfig(string defaultCardholderAddress = "", string defaultCardholderPostalCode = "",
            string defaultCardholderName = "")
        {
            // OpenExeConfiguration with a path reads the .config file named after this assembly's
            // location, not necessarily the host process's configuration.
            var config = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);

            var appSettingsSection = (AppSettingsSection)config.GetSection("appSettings");
            // If the registryKey entry is absent, the indexer yields null and reading Value throws
            // NullReferenceException before the checks below run.
            RegistryLocation = appSettingsSection.Settings["registryKey"].Value;

            // Makes a web service call while the object is being constructed; any failure from it
            // propagates out of the constructor.
            PayFieldsConfigurationResult payFieldsConfigResult = PaymentsWebClient.CreateInstance().GetPayFieldsConfiguration();

            Environment = payFieldsConfigResult.Environment;
            ApiKey = payFieldsConfigResult.ApiKey;

            DefaultCardholder = new DefaultCardholderInfo
            {
                Address = defaultCardholderAddress,
                PostalCode = defaultCardholderPostalCode,
                CardholderName = defaultCardholderName
            };

            // The checks run in order ApiKey, Environment, RegistryLocation, so only the first
            // missing value is reported.
            if (string.IsNullOrEmpty(ApiKey))
                ThrowConfigurationException("apiKey is required.");

            if (string.IsNullOrEmpty(Environment))
                ThrowConfigurationException("environment is required.");

            if (string.IsNullOrEmpty(RegistryLocation))
                ThrowConfigurationException("registryLocation is required.");
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, JsonHelpers.CamelCaseJsonSerializerSettings);
        }

        /// <summary>
        /// Returns void but always throws, so no statement after a call to it is reached; for
        /// example, "apiKey is required." becomes "Please check configuration for gpi-payfields:
        /// apiKey is required.".
        /// </summary>
        public static void ThrowConfigurationException(string message)
        {
            throw new ConfigurationErrorsException("Please check configuration for gpi-payfields: " + message);
        }
    }
}
