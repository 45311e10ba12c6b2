namespace EPaymentsBELSAZOClient.Native
{
    /// <summary>
    /// Transaction status codes of the capture dialogs, in the numbers of NativeAPIUtils and the
    /// view models.
    /// </summary>
    public static class InternalError
    {
        public const int Success = 0;
        /// <summary>
        /// What NativeAPIUtils gives for a 400, 403, 404 or 406 answer, whose message is read.
        /// </summary>
        public const int EPaymentsWebApiResponseError = -2;
        /// <summary>
        /// Taken from the codes that no other status uses.
        /// </summary>
        public const int AmountDueIsZero = -7;
        public const int UserCanceledTransaction = -99;
    }
}
