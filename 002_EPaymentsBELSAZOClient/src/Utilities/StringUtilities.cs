/*
 * Substring test with a chosen comparison; a null source gives false through the lifted comparison
 * instead of throwing.
 */
using System;

namespace EPaymentsBELSAZOClient.Utilities
{
    public static class StringUtilities
    {
        public static bool Contains(this string source, string substring, StringComparison comparison)
        {
            return source?.IndexOf(substring, comparison) > -1;
        }
    }
}
