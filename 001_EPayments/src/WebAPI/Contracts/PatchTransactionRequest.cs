/*
 * Request data for one transaction, keyed by its Guid, carrying a practice name, postal address,
 * phone and timezone identifier as plain strings.
 */
using System;

namespace EPayments.WebAPI.Contracts
{
    public class PatchTransactionRequest
    {
        public Guid LanterixTransactionId { get; set; }
        public string PracticeName { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Phone { get; set; }
        public string TimezoneId { get; set; }
    }
}
