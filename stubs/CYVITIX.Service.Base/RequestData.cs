// Stand-in for the base library's caller information, filled per request from the signed-in
// user and the Authorization header.
using System.Security.Claims;
using Microsoft.AspNetCore.Http;

namespace CYVITIX.Service.Base.Services.Context;

/// <summary>
/// The caller of the current request.
/// </summary>
public interface IRequestData
{
    /// <summary>
    /// Gets the signed-in user's id.
    /// </summary>
    string? UserId { get; }

    /// <summary>
    /// Gets the signed-in user's tenant code.
    /// </summary>
    string? TenantCode { get; }

    /// <summary>
    /// Gets the bearer token the caller signed in with.
    /// </summary>
    string? BearerToken { get; }
}

/// <summary>
/// Reads the caller of the current HTTP request.
/// </summary>
public class RequestData(IHttpContextAccessor accessor) : IRequestData
{
    /// <summary>
    /// The claim that holds the tenant code.
    /// </summary>
    public const string TenantCodeClaim = "tenant_code";

    /// <summary>
    /// The gRPC header that carries the caller's user id.
    /// </summary>
    public const string UserIdHeader = "x-user-id";

    /// <summary>
    /// The gRPC header that carries the caller's tenant code.
    /// </summary>
    public const string TenantCodeHeader = "x-tenant-code";

    private ClaimsPrincipal? User => accessor.HttpContext?.User;

    /// <inheritdoc />
    public string? UserId => User?.FindFirstValue(ClaimTypes.NameIdentifier);

    /// <inheritdoc />
    public string? TenantCode => User?.FindFirstValue(TenantCodeClaim);

    /// <inheritdoc />
    public string? BearerToken
    {
        get
        {
            string? header = accessor.HttpContext?.Request.Headers.Authorization;
            return header?.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) == true ? header["Bearer ".Length..].Trim() : null;
        }
    }
}
