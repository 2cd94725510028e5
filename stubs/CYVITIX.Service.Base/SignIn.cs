// Stand-in for the sign-in service, which is not rebuilt: it accepts "Authorization: Bearer <token>"
// for the tokens listed in configuration under "SignIn:Tokens:<token>" (UserId, TenantCode), and
// answers 401 otherwise.
using System.Security.Claims;
using System.Text.Encodings.Web;
using CYVITIX.Service.Base.Services.Context;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace CYVITIX.Service.Base.Services.Authentication;

/// <summary>
/// Signs in the callers whose bearer token is listed in configuration.
/// </summary>
public class ConfiguredTokenHandler(
    IOptionsMonitor<AuthenticationSchemeOptions> options,
    ILoggerFactory logger,
    UrlEncoder encoder,
    IConfiguration configuration,
    IRequestData requestData)
    : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
{
    /// <summary>
    /// The name of the scheme.
    /// </summary>
    public const string SchemeName = "ConfiguredToken";

    /// <inheritdoc />
    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        var token = requestData.BearerToken;
        if (string.IsNullOrEmpty(token))
        {
            return Task.FromResult(AuthenticateResult.NoResult());
        }

        var entry = configuration.GetSection($"SignIn:Tokens:{token}");
        if (!entry.Exists())
        {
            return Task.FromResult(AuthenticateResult.Fail("Unknown token"));
        }

        var identity = new ClaimsIdentity(
            [new Claim(ClaimTypes.NameIdentifier, entry["UserId"] ?? string.Empty), new Claim(RequestData.TenantCodeClaim, entry["TenantCode"] ?? string.Empty)],
            SchemeName);
        return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), SchemeName)));
    }
}
