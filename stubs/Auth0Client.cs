// Plain stand-in for Auth0's OIDC client (Auth0.OidcClient): sign-in is a service and is not
// rebuilt. LoginAsync signs in the user whose id the environment variable AUTH0_STANDIN_USER
// holds (for example apple|001234.0a1b2c3d4e5f60718293a4b5c6d7e8f9.0123), and answers with the
// error "login_required" when it is unset.
using System;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Auth0.OidcClient
{
    public class Auth0ClientOptions
    {
        public string Domain { get; set; }
        public string ClientId { get; set; }
    }

    public class LoginResult
    {
        public bool IsError { get { return Error != null; } }
        public string Error { get; internal set; }
        public ClaimsPrincipal User { get; internal set; }
    }

    public class Auth0Client
    {
        private readonly Auth0ClientOptions options;

        public Auth0Client(Auth0ClientOptions options)
        {
            this.options = options;
        }

        public Task<LoginResult> LoginAsync()
        {
            string userId = Environment.GetEnvironmentVariable("AUTH0_STANDIN_USER");
            if (string.IsNullOrEmpty(userId))
            {
                return Task.FromResult(new LoginResult { Error = "login_required" });
            }
            ClaimsIdentity identity = new ClaimsIdentity(new[] { new Claim("sub", userId) }, "stand-in");
            return Task.FromResult(new LoginResult { User = new ClaimsPrincipal(identity) });
        }
    }
}
