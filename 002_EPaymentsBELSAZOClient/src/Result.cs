namespace EPaymentsBELSAZOClient
{
    /// <summary>
    /// The values are the integers returned across the COM interface, with the numbers of the
    /// conversion utility's Result and NativeAPIUtils.
    /// </summary>
    internal enum Result
    {
        Success = 0,
        Failure = -1,
        /// <summary>
        /// A missing or invalid token id, like an invalid parameter.
        /// </summary>
        DpmsTokenError = -2,
        CannotConnectToApi = -3,
        BadApiLogin = -5,
        Cancel = -99
    }
}
