/*
 * Returns the token issued by a successful authentication.
 */
namespace EPayments.WebAPI.Contracts
{
    public class AuthenticationResponseModel
    {
        public string Token { get; set; }
    }
}
