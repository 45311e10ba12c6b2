namespace EPayments.WebAPI.Contracts
{
    /// <summary>
    /// The sign-in body; the answer is an AuthenticationResponseModel.
    /// </summary>
    public class AuthenticationRequestModel
    {
        public string Username { get; set; }

        public string Password { get; set; }
    }
}
