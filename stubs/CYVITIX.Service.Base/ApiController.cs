// Stand-in for the base library's REST controller base: route prefix, response formatting and
// the gRPC call context that carries the caller to the remote service.
using CYVITIX.Service.Base.Models;
using CYVITIX.Service.Base.Models.Responses;
using CYVITIX.Service.Base.Services.Context;
using Grpc.Core;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using ProtoBuf.Grpc;

namespace CYVITIX.Service.Base.Controllers;

/// <summary>
/// Base of the REST controllers that expose a remote service.
/// </summary>
[ApiController]
[Route("api/[controller]")]
public abstract class ApiController : ControllerBase
{
    /// <summary>
    /// The controller's logger.
    /// </summary>
    protected readonly ILogger Logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="ApiController"/> class.
    /// </summary>
    protected ApiController(ILogger logger)
    {
        Logger = logger;
    }

    /// <summary>
    /// Turns a result into its HTTP answer: 503 for a not-available response, the error's status
    /// code for a failed gRPC response, and 200 with the result otherwise.
    /// </summary>
    protected IActionResult FormatResponse<T>(T result, string actionName)
    {
        switch (result)
        {
            case ServiceNotAvaliableResponse notAvailable:
                Logger.LogWarning("{Action}: {Message}", actionName, notAvailable.Message);
                return StatusCode(StatusCodes.Status503ServiceUnavailable, notAvailable);
            case GrpcResponse { Failed: true } failed:
                Logger.LogWarning("{Action} failed with {StatusCode}: {Message}", actionName, failed.Error.StatusCode, failed.Error.Message);
                return StatusCode(failed.Error.StatusCode, failed.Error);
            default:
                Logger.LogDebug("{Action} succeeded", actionName);
                return Ok(new ObjectResponse<T>(result));
        }
    }

    /// <summary>
    /// Builds the call context that carries the caller's user id and tenant code.
    /// </summary>
    protected CallContext ConfigureCallContext(IRequestData requestData, CancellationToken cancellationToken)
        => ConfigureCallContext(requestData, false, cancellationToken);

    /// <summary>
    /// Builds the call context that carries the caller's user id and tenant code, and the caller's
    /// bearer token when <paramref name="forwardToken"/> is true.
    /// </summary>
    protected CallContext ConfigureCallContext(IRequestData requestData, bool forwardToken, CancellationToken cancellationToken)
    {
        var headers = new Metadata
        {
            { RequestData.UserIdHeader, requestData.UserId ?? string.Empty },
            { RequestData.TenantCodeHeader, requestData.TenantCode ?? string.Empty }
        };
        if (forwardToken && !string.IsNullOrEmpty(requestData.BearerToken))
        {
            headers.Add("authorization", $"Bearer {requestData.BearerToken}");
        }

        return new CallContext(new CallOptions(headers, cancellationToken: cancellationToken));
    }
}
