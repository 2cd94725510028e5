// Stand-in for the audio-ingest server: answers every IAudioIngestService call from the
// connections and counts that ConnectionRegistry keeps. Parts the stand-in does not have
// (FFmpeg restarts, circuit-breaker trips, the call-status cache, sequence counters) stay 0.
using CYVITIX.AudioIngest.Contract;
using CYVITIX.AudioIngest.Contract.Models;
using ConnectionInfo = CYVITIX.AudioIngest.Contract.Models.ConnectionInfo;
using CYVITIX.AudioIngest.Contract.Services;
using CYVITIX.Service.Base.Models;
using CYVITIX.Service.Base.Services.Context;
using ProtoBuf.Grpc;

namespace AudioIngestService;

/// <summary>
/// The stand-in's implementation of the audio-ingest gRPC service.
/// </summary>
public class AudioIngestGrpcService(ConnectionRegistry registry, AudioIngestContract contract, AudioDefaultsInfo audioDefaults) : IAudioIngestService
{
    /// <inheritdoc />
    public Task<WebSocketStatusResponse> GetWebSocketStatusAsync(WebSocketStatusRequest request, CallContext context = default)
    {
        var connections = Active(c => Matches(request.CallId, c.Info.CallId) && Matches(request.StreamType, c.Info.From));
        return Task.FromResult(new WebSocketStatusResponse { ActiveConnections = connections.Count, Connections = connections });
    }

    /// <inheritdoc />
    public Task<WebSocketStatsResponse> GetWebSocketStatsAsync(WebSocketStatsRequest request, CallContext context = default)
    {
        var connections = Active(c => Matches(request.StreamType, c.Info.From));
        return Task.FromResult(new WebSocketStatsResponse { ActiveConnections = connections.Count, TotalConnectionsByCall = ByCall(connections) });
    }

    /// <inheritdoc />
    public Task<WebSocketHealthResponse> GetWebSocketHealthAsync(WebSocketHealthRequest request, CallContext context = default)
    {
        var connections = Active(c => Matches(request.CallId, c.Info.CallId));
        var errors = registry.Query(all => all
            .Where(c => c.Failed && Matches(request.CallId, c.Info.CallId))
            .Select(c => $"Connection {c.Info.ConnectionId} of call {c.Info.CallId} broke")
            .ToList());
        var byCall = ByCall(connections);
        var now = DateTime.UtcNow.ToString("O");
        return Task.FromResult(new WebSocketHealthResponse
        {
            IsHealthy = errors.Count == 0,
            Timestamp = now,
            Stats = new WebSocketHandlerStats { ActiveConnections = connections.Count, TotalConnectionsByCall = byCall, CallSessionsCount = byCall.Count },
            Health = new HealthCheckResult
            {
                IsHealthy = errors.Count == 0,
                Timestamp = now,
                ActiveConnections = connections.Count,
                ActiveCallSessions = byCall.Count,
                MemoryUsageMB = request.IncludePerformanceMetrics ? MemoryUsageMB() : 0,
                Errors = errors
            },
            AudioDefaults = audioDefaults
        });
    }

    /// <inheritdoc />
    public Task<WebSocketMetricsResponse> GetWebSocketMetricsAsync(WebSocketMetricsRequest request, CallContext context = default)
    {
        var since = DateTime.UtcNow.AddHours(-request.Hours);
        var timeWindow = $"Last {request.Hours} hour(s)";
        var now = DateTime.UtcNow.ToString("O");
        var metrics = registry.Query(all =>
        {
            var window = all.Where(c => c.Created >= since && Matches(request.StreamType, c.Info.From) && Matches(request.CallId, c.Info.CallId)).ToList();
            return new AudioMetricsSummary
            {
                TimeWindow = timeWindow,
                TotalAudioChunksProcessed = window.Sum(c => c.Chunks),
                TotalBytesProcessed = window.Sum(c => c.Bytes),
                AverageProcessingTimeMs = AverageProcessingTimeMs(window),
                TotalConnections = window.Count,
                FailedConnections = window.Count(c => c.Failed),
                GeneratedAt = now
            };
        });
        return Task.FromResult(new WebSocketMetricsResponse
        {
            Message = $"{metrics.TotalConnections} connection(s) created in the last {request.Hours} hour(s)",
            TimeWindow = timeWindow,
            Metrics = metrics,
            GeneratedAt = now
        });
    }

    /// <inheritdoc />
    public Task<WebSocketConnectionsResponse> GetWebSocketConnectionsAsync(WebSocketConnectionsRequest request, CallContext context = default)
    {
        var connections = Active(c => Matches(request.CallId, c.Info.CallId) && Matches(request.StreamType, c.Info.From) && Matches(request.Source, c.Source));
        return Task.FromResult(new WebSocketConnectionsResponse
        {
            Connections = connections,
            TotalConnections = connections.Count,
            Message = $"{connections.Count} active connection(s) found"
        });
    }

    /// <inheritdoc />
    public Task<PauseRecordingResponse> PauseRecordingAsync(PauseRecordingRequest request, CallContext context = default)
    {
        var (success, message) = SetPaused(request.CallId, true);
        return Task.FromResult(new PauseRecordingResponse { Success = success, Message = message, CallId = request.CallId });
    }

    /// <inheritdoc />
    public Task<ResumeRecordingResponse> ResumeRecordingAsync(ResumeRecordingRequest request, CallContext context = default)
    {
        var (success, message) = SetPaused(request.CallId, false);
        return Task.FromResult(new ResumeRecordingResponse { Success = success, Message = message, CallId = request.CallId });
    }

    /// <inheritdoc />
    public Task<UpdateCallOwnerResponse> UpdateCallOwnerAsync(UpdateCallOwnerRequest request, CallContext context = default)
    {
        var (matched, changed) = registry.ChangeCall(request.CallId, c =>
        {
            c.Info.CallRecordId = request.CallRecordId;
            c.UserId = request.UserId;
            c.AllowedToRecord = request.AllowedToRecord;
            c.CallRecordLegEnable = request.CallRecordLegEnable;
            return true;
        });
        return Task.FromResult(new UpdateCallOwnerResponse
        {
            Success = matched > 0,
            Message = matched > 0 ? $"Call owner updated on {changed} connection(s)" : NoConnection(request.CallId),
            CallId = request.CallId
        });
    }

    /// <inheritdoc />
    public Task<PerformanceMetricsResponse> GetPerformanceMetricsAsync(PerformanceMetricsRequest request, CallContext context = default)
    {
        var metrics = registry.Query(all =>
        {
            var connections = all.Where(c => Matches(request.CallId, c.Info.CallId) && Matches(request.StreamType, c.Info.From)).ToList();
            var bytes = connections.Sum(c => c.Bytes);
            var seconds = connections.Count == 0 ? 0 : (connections.Max(c => c.LastActivity) - connections.Min(c => c.Created)).TotalSeconds;
            return new PerformanceMetrics
            {
                AverageProcessingTimeMs = AverageProcessingTimeMs(connections),
                TotalBytesProcessed = bytes,
                TotalAudioChunksProcessed = connections.Sum(c => c.Chunks),
                AudioThroughputMbps = seconds > 0 ? bytes * 8 / 1_000_000d / seconds : 0,
                ActiveConnections = connections.Count(c => c.Active),
                FailedConnections = connections.Count(c => c.Failed),
                MemoryUsageMB = MemoryUsageMB()
            };
        });
        return Task.FromResult(new PerformanceMetricsResponse { Metrics = metrics });
    }

    /// <inheritdoc />
    public Task<AudioIngestWebSocketConnectionResponse> WebSocketConnectAsync(AudioIngestWebSocketConnectRequest request, CallContext context = default)
    {
        var headers = context.RequestHeaders;
        var authorization = headers?.GetValue("authorization");
        if (headers is null || authorization?.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) != true)
        {
            return Task.FromResult(new AudioIngestWebSocketConnectionResponse(new GrpcError(StatusCodes.Status401Unauthorized, "The caller's bearer token is required")));
        }

        var token = registry.IssueToken(headers.GetValue(RequestData.UserIdHeader) ?? string.Empty, headers.GetValue(RequestData.TenantCodeHeader) ?? string.Empty);
        return Task.FromResult(new AudioIngestWebSocketConnectionResponse(contract.WebSocketUrl, token));
    }

    private static bool Matches(string? filter, string value) => filter is null || string.Equals(filter, value, StringComparison.OrdinalIgnoreCase);

    private static Dictionary<string, int> ByCall(List<ConnectionInfo> connections)
        => connections.GroupBy(c => c.CallId).ToDictionary(g => g.Key, g => g.Count());

    private static double AverageProcessingTimeMs(List<TrackedConnection> connections)
    {
        var chunks = connections.Sum(c => c.Chunks);
        return chunks == 0 ? 0 : connections.Sum(c => c.ProcessingMs) / chunks;
    }

    private static long MemoryUsageMB() => Environment.WorkingSet / (1024 * 1024);

    private static string NoConnection(string callId) => $"No active connection for call {callId}";

    private List<ConnectionInfo> Active(Func<TrackedConnection, bool> filter)
        => registry.Query(all => all.Where(c => c.Active && filter(c)).Select(c => c.Info).ToList());

    private (bool Success, string Message) SetPaused(string callId, bool paused)
    {
        var (matched, changed) = registry.ChangeCall(callId, c =>
        {
            var changes = c.Paused != paused;
            c.Paused = paused;
            return changes;
        });
        var verb = paused ? "paused" : "resumed";
        return matched == 0
            ? (false, NoConnection(callId))
            : (true, $"Recording {verb} on {changed} of {matched} connection(s) of call {callId}");
    }
}
