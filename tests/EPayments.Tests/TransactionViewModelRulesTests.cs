using EPayments.WebAPI.Contracts;
using EPaymentsBELSAZOClient.ViewModels;
using Xunit;

namespace EPayments.Tests
{
    /// <summary>
    /// The rules of the charge, undo and transaction details view models that run without WPF.
    /// </summary>
    public class TransactionViewModelRulesTests
    {
        [Fact]
        public void Details_WithNoAmountShowNoAuthorizedAmount()
        {
            var details = new SingleTransactionDetailsViewModel(new TransactionDetails { DpmsTransactionId = "D1" });

            Assert.Null(details.AuthorizedAmount);
        }
    }
}
