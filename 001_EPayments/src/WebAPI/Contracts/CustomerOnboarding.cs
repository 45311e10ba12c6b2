/*
 * Wraps onboarding values as single-property objects: instruction text, a JWT and a URL.
 */
namespace EPayments.WebAPI.Contracts
{
    public class OnboardingInstructions
    {
        public string Text { get; set; }
    }

    public class OnboardingJwt
    {
        public string Jwt { get; set; }
    }

    public class OnboardingUrl
    {
        public string Url { get; set; }
    }
}
