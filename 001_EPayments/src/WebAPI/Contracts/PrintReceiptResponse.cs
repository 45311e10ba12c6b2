namespace EPayments.WebAPI.Contracts
{
    /// <summary>
    /// The device's answer to a receipt print; Status holds a PrintJobStatus name.
    /// </summary>
    public class PrintReceiptResponse
    {
        public string Status { get; set; }

        public string Message { get; set; }

        public bool IsSuccessful { get; set; }

        public string DpmsTransactionId { get; set; }
    }
}
