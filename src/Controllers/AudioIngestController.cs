using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using CYVITIX.AudioIngest.Contract.Models;
using CYVITIX.AudioIngest.Contract.Services;
using CYVITIX.Service.Base.Controllers;
using CYVITIX.Service.Base.Models.Responses;
using CYVITIX.Service.Base.Services.Context;
using CYVITIX.Service.Base.Services.Discovery;

namespace CYVITIX.AudioIngest.Contract.Controllers;

/// <summary>
/// Controller exposing AudioIngest WebSocket endpoints as HTTP REST APIs
/// </summary>
[Produces("application/json")]
[Authorize]
public class AudioIngestController : ApiController
{
    /// <summary>
    /// Holds the discovery wrapper rather than the service itself, because the service is looked up
    /// again on each request.
    /// </summary>
    private readonly IDiscoverableService<IAudioIngestService> _audioIngestServiceDiscovery;
    /// <summary>
    /// Caller information used to build the remote call context for every action.
    /// </summary>
    private readonly IRequestData _requestData;

    /// <summary>
    /// Creates a new instance of AudioIngestController.
    /// </summary>
    /// <param name="audioIngestServiceDiscovery">AudioIngest service discovery</param>
    /// <param name="logger">Logger instance</param>
    /// <param name="requestData">Centralized caller information</param>
    public AudioIngestController(
        IDiscoverableService<IAudioIngestService> audioIngestServiceDiscovery,
        ILogger<AudioIngestController> logger,
        IRequestData requestData)
        : base(logger)
    {
        // The constructor only stores its dependencies and does no lookup, so creating the
        // controller never fails because the service is unavailable.
        _audioIngestServiceDiscovery = audioIngestServiceDiscovery;
        _requestData = requestData;
    }

    /// <summary>
    /// Get WebSocket connection statuses with filtering options
    /// </summary>
    /// <param name="callId">Optional - filter by specific call ID (Guid format)</param>
    /// <param name="streamType">Optional - filter by stream type ('Speaker' or 'Microphone')</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <response code="200">Returns WebSocket connection statuses matching the filter criteria</response>
    /// <response code="400">Invalid request parameters</response>
    /// <response code="503">AudioIngest service not available</response>
    /// <response code="500">Internal server error</response>
    [HttpGet("websocket-status")]
    [ProducesResponseType(typeof(ObjectResponse<WebSocketStatusResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ServiceNotAvaliableResponse), StatusCodes.Status503ServiceUnavailable)]
    public async Task<IActionResult> GetWebSocketStatusAsync(
        [FromQuery] string? callId = null,
        [FromQuery] string? streamType = null,
        CancellationToken cancellationToken = default)
    {
        // Each action resolves the service again on every request instead of holding one instance
        // from construction, so a service that appears or disappears between requests is picked up
        // without restarting the controller.
        var audioIngestService = await _audioIngestServiceDiscovery.GetServiceAsync(cancellationToken).ConfigureAwait(false);
        // A null from discovery means no instance is reachable right now; the action returns early
        // with the not-available response, which is declared as the 503 result, and never calls
        // the remote service.
        if (audioIngestService == null)
        {
            // The string names the contract interface; keep it in step with IAudioIngestService if
            // that interface is renamed, since nameof is not used here.
            return FormatResponse(new ServiceNotAvaliableResponse("IAudioIngestService"), nameof(GetWebSocketStatusAsync));
        }

        // The call context is built only after the service is found, so no context is created for
        // a request that ends with the not-available response.
        var context = ConfigureCallContext(_requestData, cancellationToken);
        var request = new WebSocketStatusRequest
        {
            CallId = callId,
            StreamType = streamType
        };

        // The query values are forwarded unchecked: callId stays a string even though the
        // documentation says Guid format, and any parsing or rejection of a bad value is left to
        // the remote service.
        var result = await audioIngestService.GetWebSocketStatusAsync(request, context).ConfigureAwait(false);
        // FormatResponse receives the action name so that both the success result and the
        // not-available result are reported under the same name.
        return FormatResponse(result, nameof(GetWebSocketStatusAsync));
    }

    /// <summary>
    /// Get comprehensive WebSocket connection statistics and performance metrics
    /// </summary>
    /// <param name="streamType">Optional - filter by stream type ('Speaker' or 'Microphone')</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <response code="200">Returns comprehensive WebSocket connection statistics</response>
    /// <response code="400">Invalid request parameters</response>
    /// <response code="503">AudioIngest service not available</response>
    /// <response code="500">Internal server error</response>
    [HttpGet("stats")]
    [ProducesResponseType(typeof(ObjectResponse<WebSocketStatsResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ServiceNotAvaliableResponse), StatusCodes.Status503ServiceUnavailable)]
    public async Task<IActionResult> GetWebSocketStatsAsync(
        [FromQuery] string? streamType = null,
        CancellationToken cancellationToken = default)
    {
        // Same lookup-then-fail-fast pattern as the status action; every action in this controller
        // follows it.
        var audioIngestService = await _audioIngestServiceDiscovery.GetServiceAsync(cancellationToken).ConfigureAwait(false);
        if (audioIngestService == null)
        {
            return FormatResponse(new ServiceNotAvaliableResponse("IAudioIngestService"), nameof(GetWebSocketStatsAsync));
        }

        var context = ConfigureCallContext(_requestData, cancellationToken);
        var request = new WebSocketStatsRequest
        {
            StreamType = streamType
        };

        var result = await audioIngestService.GetWebSocketStatsAsync(request, context).ConfigureAwait(false);
        return FormatResponse(result, nameof(GetWebSocketStatsAsync));
    }

    /// <summary>
    /// Get WebSocket connection health status with actionable insights
    /// </summary>
    /// <param name="callId">Optional - filter by specific call ID (Guid format)</param>
    /// <param name="includePerformanceMetrics">Whether to include detailed performance metrics</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <response code="200">Returns WebSocket connection health status</response>
    /// <response code="400">Invalid request parameters</response>
    /// <response code="503">AudioIngest service not available</response>
    /// <response code="500">Internal server error</response>
    [HttpGet("health")]
    [ProducesResponseType(typeof(ObjectResponse<WebSocketHealthResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ServiceNotAvaliableResponse), StatusCodes.Status503ServiceUnavailable)]
    public async Task<IActionResult> GetWebSocketHealthAsync(
        [FromQuery] string? callId = null,
        [FromQuery] bool includePerformanceMetrics = false,
        CancellationToken cancellationToken = default)
    {
        var audioIngestService = await _audioIngestServiceDiscovery.GetServiceAsync(cancellationToken).ConfigureAwait(false);
        if (audioIngestService == null)
        {
            return FormatResponse(new ServiceNotAvaliableResponse("IAudioIngestService"), nameof(GetWebSocketHealthAsync));
        }

        var context = ConfigureCallContext(_requestData, cancellationToken);
        // includePerformanceMetrics defaults to false when absent from the query, so detailed
        // metrics come back only when asked for.
        var request = new WebSocketHealthRequest
        {
            CallId = callId,
            IncludePerformanceMetrics = includePerformanceMetrics
        };

        var result = await audioIngestService.GetWebSocketHealthAsync(request, context).ConfigureAwait(false);
        return FormatResponse(result, nameof(GetWebSocketHealthAsync));
    }

    /// <summary>
    /// Get comprehensive WebSocket metrics for monitoring and analysis
    /// </summary>
    /// <param name="hours">Number of hours of historical data to include (default: 24)</param>
    /// <param name="streamType">Optional - filter by stream type ('Speaker' or 'Microphone')</param>
    /// <param name="callId">Optional - filter by specific call ID</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <response code="200">Returns comprehensive WebSocket metrics and analytics</response>
    /// <response code="400">Invalid request parameters</response>
    /// <response code="503">AudioIngest service not available</response>
    /// <response code="500">Internal server error</response>
    [HttpGet("metrics")]
    [ProducesResponseType(typeof(ObjectResponse<WebSocketMetricsResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ServiceNotAvaliableResponse), StatusCodes.Status503ServiceUnavailable)]
    public async Task<IActionResult> GetWebSocketMetricsAsync(
        [FromQuery] int hours = 24,
        [FromQuery] string? streamType = null,
        [FromQuery] string? callId = null,
        CancellationToken cancellationToken = default)
    {
        var audioIngestService = await _audioIngestServiceDiscovery.GetServiceAsync(cancellationToken).ConfigureAwait(false);
        if (audioIngestService == null)
        {
            return FormatResponse(new ServiceNotAvaliableResponse("IAudioIngestService"), nameof(GetWebSocketMetricsAsync));
        }

        var context = ConfigureCallContext(_requestData, cancellationToken);
        // Hours is passed through as given, with 24 when the query omits it; zero, negative or
        // very large values reach the remote service unchanged.
        var request = new WebSocketMetricsRequest
        {
            Hours = hours,
            StreamType = streamType,
            CallId = callId
        };

        var result = await audioIngestService.GetWebSocketMetricsAsync(request, context).ConfigureAwait(false);
        return FormatResponse(result, nameof(GetWebSocketMetricsAsync));
    }

    /// <summary>
    /// Get detailed information about individual WebSocket connections with advanced filtering
    /// </summary>
    /// <param name="callId">Optional - filter by specific call ID (Guid format)</param>
    /// <param name="streamType">Optional - filter by stream type ('Speaker' or 'Microphone')</param>
    /// <param name="source">Optional - filter by source component ('CallBridge', 'Copilot', 'Browser', 'Unknown')</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <response code="200">Returns detailed WebSocket connection information</response>
    /// <response code="400">Invalid request parameters</response>
    /// <response code="503">AudioIngest service not available</response>
    /// <response code="500">Internal server error</response>
    [HttpGet("connections")]
    [ProducesResponseType(typeof(ObjectResponse<WebSocketConnectionsResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ServiceNotAvaliableResponse), StatusCodes.Status503ServiceUnavailable)]
    public async Task<IActionResult> GetWebSocketConnectionsAsync(
        [FromQuery] string? callId = null,
        [FromQuery] string? streamType = null,
        [FromQuery] string? source = null,
        CancellationToken cancellationToken = default)
    {
        var audioIngestService = await _audioIngestServiceDiscovery.GetServiceAsync(cancellationToken).ConfigureAwait(false);
        if (audioIngestService == null)
        {
            return FormatResponse(new ServiceNotAvaliableResponse("IAudioIngestService"), nameof(GetWebSocketConnectionsAsync));
        }

        var context = ConfigureCallContext(_requestData, cancellationToken);
        // Any of the three filters may be null; a null filter is sent as null rather than as an
        // empty string.
        var request = new WebSocketConnectionsRequest
        {
            CallId = callId,
            StreamType = streamType,
            Source = source
        };

        var result = await audioIngestService.GetWebSocketConnectionsAsync(request, context).ConfigureAwait(false);
        return FormatResponse(result, nameof(GetWebSocketConnectionsAsync));
    }

    /// <summary>
    /// Pause recording for a specific stream
    /// </summary>
    /// <param name="request">Pause recording request details</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <response code="200">Pause operation completed</response>
    /// <response code="400">Invalid request parameters</response>
    /// <response code="503">AudioIngest service not available</response>
    /// <response code="500">Internal server error</response>
    [HttpPost("call-record/pause")]
    [ProducesResponseType(typeof(ObjectResponse<PauseRecordingResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ServiceNotAvaliableResponse), StatusCodes.Status503ServiceUnavailable)]
    public async Task<IActionResult> PauseRecordingAsync(
        [FromBody] PauseRecordingRequest request,
        CancellationToken cancellationToken = default)
    {
        var audioIngestService = await _audioIngestServiceDiscovery.GetServiceAsync(cancellationToken).ConfigureAwait(false);
        if (audioIngestService == null)
        {
            return FormatResponse(new ServiceNotAvaliableResponse("IAudioIngestService"), nameof(PauseRecordingAsync));
        }

        var context = ConfigureCallContext(_requestData, cancellationToken);
        // The request body is forwarded as the same object the model binder produced, with no null
        // check here, so a missing or unreadable body reaches the remote call as whatever binding
        // produced.
        var result = await audioIngestService.PauseRecordingAsync(request, context).ConfigureAwait(false);
        return FormatResponse(result, nameof(PauseRecordingAsync));
    }

    /// <summary>
    /// Resume recording for a specific stream
    /// </summary>
    /// <param name="request">Resume recording request details</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <response code="200">Resume operation completed</response>
    /// <response code="400">Invalid request parameters</response>
    /// <response code="503">AudioIngest service not available</response>
    /// <response code="500">Internal server error</response>
    [HttpPost("call-record/resume")]
    [ProducesResponseType(typeof(ObjectResponse<ResumeRecordingResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ServiceNotAvaliableResponse), StatusCodes.Status503ServiceUnavailable)]
    public async Task<IActionResult> ResumeRecordingAsync(
        [FromBody] ResumeRecordingRequest request,
        CancellationToken cancellationToken = default)
    {
        var audioIngestService = await _audioIngestServiceDiscovery.GetServiceAsync(cancellationToken).ConfigureAwait(false);
        if (audioIngestService == null)
        {
            return FormatResponse(new ServiceNotAvaliableResponse("IAudioIngestService"), nameof(ResumeRecordingAsync));
        }

        var context = ConfigureCallContext(_requestData, cancellationToken);
        // Like pause, the bound body goes straight to the remote service, and the controller adds
        // no state of its own, so calling resume twice simply makes two remote calls.
        var result = await audioIngestService.ResumeRecordingAsync(request, context).ConfigureAwait(false);
        return FormatResponse(result, nameof(ResumeRecordingAsync));
    }

    /// <summary>
    /// Get performance metrics for WebSocket connections
    /// </summary>
    /// <param name="callId">Optional - filter by specific call ID</param>
    /// <param name="streamType">Optional - filter by stream type</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <response code="200">Performance metrics retrieved</response>
    /// <response code="400">Invalid request parameters</response>
    /// <response code="503">AudioIngest service not available</response>
    /// <response code="500">Internal server error</response>
    [HttpGet("performance")]
    [ProducesResponseType(typeof(ObjectResponse<PerformanceMetricsResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ServiceNotAvaliableResponse), StatusCodes.Status503ServiceUnavailable)]
    public async Task<IActionResult> GetPerformanceMetricsAsync(
        [FromQuery] string? callId = null,
        [FromQuery] string? streamType = null,
        CancellationToken cancellationToken = default)
    {
        var audioIngestService = await _audioIngestServiceDiscovery.GetServiceAsync(cancellationToken).ConfigureAwait(false);
        if (audioIngestService == null)
        {
            return FormatResponse(new ServiceNotAvaliableResponse("IAudioIngestService"), nameof(GetPerformanceMetricsAsync));
        }

        var context = ConfigureCallContext(_requestData, cancellationToken);
        // Both filters are optional and go out as null when absent.
        var request = new PerformanceMetricsRequest
        {
            CallId = callId,
            StreamType = streamType
        };

        var result = await audioIngestService.GetPerformanceMetricsAsync(request, context).ConfigureAwait(false);
        return FormatResponse(result, nameof(GetPerformanceMetricsAsync));
    }

    /// <summary>
    /// Start a WebSocket connection for audio streaming
    /// </summary>
    /// <remarks>
    /// Requires authentication.
    /// </remarks>
    /// <param name="request">WebSocket connection request with session details</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Connection response with unique connection identifier</returns>
    /// <response code="200">Returns connection response with unique connection ID</response>
    /// <response code="400">Invalid request parameters</response>
    /// <response code="401">Unauthorized</response>
    /// <response code="503">AudioIngest service not available</response>
    /// <response code="500">Internal server error</response>
    [HttpPost("connect")]
    [ProducesResponseType(typeof(ObjectResponse<AudioIngestWebSocketConnectionResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ServiceNotAvaliableResponse), StatusCodes.Status503ServiceUnavailable)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    public async Task<IActionResult> WebSocketConnectAsync(
        [FromBody] AudioIngestWebSocketConnectRequest request,
        CancellationToken cancellationToken = default)
    {
        var audioIngestService = await _audioIngestServiceDiscovery.GetServiceAsync(cancellationToken).ConfigureAwait(false);
        if (audioIngestService == null)
        {
            return FormatResponse(new ServiceNotAvaliableResponse("IAudioIngestService"), nameof(WebSocketConnectAsync));
        }
        // This is the only action that passes true to ConfigureCallContext; the other actions use
        // the overload without it, so the connect call gets a different call context from every
        // other operation.
        var context = ConfigureCallContext(_requestData, true, cancellationToken);
        // Unlike the other actions, this one declares a 401 result in addition to the
        // controller-wide Authorize attribute.
        var result = await audioIngestService.WebSocketConnectAsync(request, context).ConfigureAwait(false);
        return FormatResponse(result, nameof(WebSocketConnectAsync));
    }
}
