/*
 * Groups a list of ResultsData transaction results under one customer identifier string.
 */
using EPayments.WebAPI.Contracts;
using System.Collections.Generic;

namespace EPayments.WebAPI.Contracts
{
    public class CustomerTransactionResponses
    {
        public string LanterixCustomerId { get; set; }
        public List<ResultsData> TransactionResponses { get; set; }
    }
}
