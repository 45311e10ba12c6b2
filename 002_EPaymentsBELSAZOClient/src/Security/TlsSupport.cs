/*
 * Sets the process-wide ServicePointManager.SecurityProtocol from the SecurityProtocolType app
 * setting, using Tls12 when the setting is missing or empty.
 */
using System;
using System.Configuration;
using System.Net;

namespace EPaymentsBELSAZOClient.Security
{
    public class TlsSupport
    {
        public static void SetTlsVersion()
        {
            SecurityProtocolType tlsSetting = SecurityProtocolType.Tls12;
            string securityProtocolTypeString  = ConfigurationManager.AppSettings["SecurityProtocolType"];
            if (!string.IsNullOrEmpty(securityProtocolTypeString))
            {
                // Starts from SystemDefault (0) and ORs in each comma-separated entry, by name or
                // number; for example, "Tls12, Tls13" gives Tls12|Tls13. Entries that do not parse
                // are skipped, and if none parse the result stays SystemDefault.
                tlsSetting = SecurityProtocolType.SystemDefault;
                var splitString = securityProtocolTypeString.Split(new[] { ',' });
                foreach (var protocol in splitString)
                {
                    SecurityProtocolType parsedValue;
                    int parsedInt = 0;
                    if (Enum.TryParse<SecurityProtocolType>(protocol.Trim(), out parsedValue))
                    {
                        tlsSetting |= parsedValue;
                    }
                    else if (int.TryParse(protocol, out parsedInt))
                    {
                        tlsSetting |= (SecurityProtocolType)parsedInt;
                    }
                }
            }

            ServicePointManager.SecurityProtocol = tlsSetting;

        }

    }
}
