// Example host: does on Windows, through COM, the host program's part. Register both DLLs first
// (regasm /codebase) and start the stand-in (stubs/EPaymentsStandIn); arguments: [user] [password].
using System;
using System.IO;
using EPaymentsBELSAZOClient;
using EpaymentsBELSAZOConversionUtilites;

namespace Host
{
    internal static class Program
    {
        /// <summary>
        /// The true argument makes GetTypeFromProgID throw when the ProgID is not registered, so a
        /// missing regasm fails here instead of producing a null type.
        /// </summary>
        private static object Create(string progId)
        {
            return Activator.CreateInstance(Type.GetTypeFromProgID(progId, true));
        }

        private static void Main(string[] args)
        {
            // Arguments are positional: with one argument only the user changes, and with none
            // both fall back to "standin".
            var user = args.Length > 0 ? args[0] : "standin";
            var password = args.Length > 1 ? args[1] : "standin";
            const string tenant = "T-host";
            // The same log path is passed to each conversion call below.
            var log = Path.Combine(Path.GetTempPath(), "EPaymentsHost.log");

            var payments = (PaymentsInterface)Create("EPaymentsBELSAZOClient.PaymentsClient");
            payments.SetDpmsTenantId(tenant);
            payments.SetCredentials(user, password);
            payments.SetDeviceId(0);
            payments.SetDefaultCardholderAddress("1 Main St", "12345", "Ann Lee");
            // Each printed number is the raw status code; 0 means Success.
            Console.WriteLine("SetReceiptPractice: " + payments.SetReceiptPractice("Host clinic", "1 Main St", "Springfield", "IL", "62701", "555-0100"));
            Console.WriteLine("RegisterTenant: " + payments.RegisterTenant(tenant, "Host clinic"));
            // The link uses merchant id 7, the same merchant that the token fields below name as
            // "7".
            Console.WriteLine("LinkMerchant: " + payments.LinkMerchant(tenant, "X-7", 7, "Host merchant"));

            var conversion = (EpaymentsBELSAZOConversionInterface)Create("EpaymentsBELSAZOConversionUtilites.EpaymentsBELSAZOConversionUtilites");
            var token = conversion.GetAuthenticationToken(user, password, log);
            // When sign-in fails, only "failed" is printed and the run continues, so the following
            // calls receive that empty or null token.
            Console.WriteLine("GetAuthenticationToken: " + (string.IsNullOrEmpty(token) ? "failed" : "signed in"));
            // Two tokens, CC1 and CC2, are sent with the same card number, each as its own
            // nine-field array.
            foreach (var id in new[] { "CC1", "CC2" })
            {
                // Token id, account number, routing number, expiration, holder, guarantor, merchant, account type, bank account type.
                var fields = new[] { id, "4111111111111111", "", "1229", "Ann Lee", "G1", "7", "Cc", "" };
                // fields.Length passes the field count, which is 9, alongside the array.
                Console.WriteLine("AddCreditCardToken " + id + ": " + conversion.AddCreditCardToken(fields, fields.Length, log));
            }
            // A new GUID string is generated on every run, so no two runs send the same value
            // here.
            Console.WriteLine("TransmitBatchToService: " + conversion.TransmitBatchToService(log, Guid.NewGuid().ToString(), tenant, token, 1));
        }
    }
}
