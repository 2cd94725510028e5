using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using CYVITIX.Service.Base.Models;
using CYVITIX.Service.Base.Models.Responses;

namespace CYVITIX.AudioIngest.Contract.Models;

/// <summary>
/// Represents a request to retrieve WebSocket connections for the Audio Ingest service.
/// </summary>
[DataContract]
public class WebSocketConnectionsRequest
{
    /// <summary>
    /// Gets or sets the Call ID to filter connections for a specific call. If null, returns all connections.
    /// </summary>
    [DataMember(Order = 1)]
    public string? CallId { get; set; }

    /// <summary>
    /// Gets or sets the stream type to filter connections ("FromAgent" or "ToAgent"). If null, returns all streams.
    /// </summary>
    [DataMember(Order = 2)]
    public string? StreamType { get; set; }

    /// <summary>
    /// Gets or sets the FreeSwitch source to filter connections for a specific source. If null, returns all sources.
    /// </summary>
    [DataMember(Order = 3)]
    public string? Source { get; set; }
}

/// <summary>
/// Represents the response containing WebSocket connections for the Audio Ingest service.
/// </summary>
[DataContract]
public class WebSocketConnectionsResponse : GrpcResponse
{
    /// <summary>
    /// Gets or sets the error information when the operation fails.
    /// </summary>
    [JsonIgnore]
    [DataMember(Order = 1)]
    public override GrpcError Error { get; set; }

    /// <summary>
    /// Gets or sets the list of active WebSocket connections.
    /// </summary>
    [DataMember(Order = 4)]
    public List<ConnectionInfo> Connections { get; set; } = new();

    /// <summary>
    /// Gets or sets the total number of connections.
    /// </summary>
    [DataMember(Order = 3)]
    public int TotalConnections { get; set; }

    /// <summary>
    /// Gets or sets the message of the response.
    /// </summary>
    [DataMember(Order = 2)]
    public string Message { get; set; } = string.Empty;
}

/// <summary>
/// Represents detailed information about a specific WebSocket connection.
/// </summary>
[DataContract]
public class ConnectionInfo
{
    /// <summary>
    /// Gets or sets the unique connection identifier.
    /// </summary>
    [DataMember(Order = 1)]
    public string ConnectionId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the CallID of the connection.
    /// </summary>
    [DataMember(Order = 2)]
    public string CallId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the stream type ("FromAgent" or "ToAgent").
    /// </summary>
    [DataMember(Order = 3)]
    public string From { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the stream direction (Inbound/Outbound).
    /// </summary>
    [DataMember(Order = 4)]
    public string Direction { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the audio sample rate.
    /// </summary>
    [DataMember(Order = 5)]
    public string SampleRate { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the number of audio channels.
    /// </summary>
    [DataMember(Order = 6)]
    public string Channels { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the audio codec.
    /// </summary>
    [DataMember(Order = 7)]
    public string Codec { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the connection creation timestamp.
    /// </summary>
    [DataMember(Order = 8)]
    public string CreatedAt { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the last activity timestamp for this connection.
    /// </summary>
    [DataMember(Order = 9)]
    public string? LastActivity { get; set; }

    /// <summary>
    /// Gets or sets the tenant code.
    /// </summary>
    [DataMember(Order = 10)]
    public string TenantCode { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the current buffer size in bytes for this connection.
    /// </summary>
    [DataMember(Order = 12)]
    public int BufferSize { get; set; }

    /// <summary>
    /// Gets or sets the call record ID for this connection.
    /// </summary>
    [DataMember(Order = 11)]
    public string CallRecordId { get; set; } = string.Empty;
}

/// <summary>
/// Represents a request to get WebSocket health status for the Audio Ingest service.
/// </summary>
[DataContract]
public class WebSocketHealthRequest
{
    /// <summary>
    /// Gets or sets the Call ID to check health for a specific call context. If null, returns overall health.
    /// </summary>
    [DataMember(Order = 1)]
    public string? CallId { get; set; }

    /// <summary>
    /// Gets or sets whether to include detailed performance metrics in the health check.
    /// </summary>
    [DataMember(Order = 2)]
    public bool IncludePerformanceMetrics { get; set; } = false;
}

/// <summary>
/// Represents the response containing WebSocket health status for the Audio Ingest service.
/// </summary>
[DataContract]
public class WebSocketHealthResponse : GrpcResponse
{
    /// <summary>
    /// Gets or sets the error information when the operation fails.
    /// </summary>
    [JsonIgnore]
    [DataMember(Order = 1)]
    public override GrpcError Error { get; set; }

    /// <summary>
    /// Gets or sets the health endpoint status.
    /// </summary>
    [DataMember(Order = 2)]
    public bool IsHealthy { get; set; }

    /// <summary>
    /// Gets or sets the timestamp of the health check.
    /// </summary>
    [DataMember(Order = 3)]
    public string Timestamp { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the WebSocket handler statistics.
    /// </summary>
    [DataMember(Order = 4)]
    public WebSocketHandlerStats Stats { get; set; } = new();

    /// <summary>
    /// Gets or sets the health check results.
    /// </summary>
    [DataMember(Order = 5)]
    public HealthCheckResult Health { get; set; } = new();

    /// <summary>
    /// Gets or sets the audio defaults configuration.
    /// </summary>
    [DataMember(Order = 6)]
    public AudioDefaultsInfo AudioDefaults { get; set; } = new();
}

/// <summary>
/// Represents WebSocket handler statistics.
/// </summary>
[DataContract]
public class WebSocketHandlerStats
{
    /// <summary>
    /// Gets or sets the total number of active connections.
    /// </summary>
    [DataMember(Order = 1)]
    public int ActiveConnections { get; set; }

    /// <summary>
    /// Gets or sets the total connections per call.
    /// </summary>
    [DataMember(Order = 3)]
    public Dictionary<string, int> TotalConnectionsByCall { get; set; } = new();

    /// <summary>
    /// Gets or sets the number of active sequence counters.
    /// </summary>
    [DataMember(Order = 2)]
    public int ActiveSequenceCounters { get; set; }

    /// <summary>
    /// Gets or sets the number of active call sessions.
    /// </summary>
    [DataMember(Order = 4)]
    public int CallSessionsCount { get; set; }

    /// <summary>
    /// Gets or sets the number of contacts that are in the process of checking status.
    /// </summary>
    [DataMember(Order = 5)]
    public int CallStatusCacheInProgress { get; set; }

    /// <summary>
    /// Gets or sets the number of cached contact status entries.
    /// </summary>
    [DataMember(Order = 6)]
    public int CallStatusCacheEntries { get; set; }
}

/// <summary>
/// Represents health check results.
/// </summary>
[DataContract]
public class HealthCheckResult
{
    /// <summary>
    /// Gets or sets whether the service is healthy.
    /// </summary>
    [DataMember(Order = 1)]
    public bool IsHealthy { get; set; }

    /// <summary>
    /// Gets or sets the timestamp of the health check.
    /// </summary>
    [DataMember(Order = 2)]
    public string Timestamp { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the number of active connections.
    /// </summary>
    [DataMember(Order = 3)]
    public int ActiveConnections { get; set; }

    /// <summary>
    /// Gets or sets the number of active call sessions.
    /// </summary>
    [DataMember(Order = 4)]
    public int ActiveCallSessions { get; set; }

    /// <summary>
    /// Gets or sets the memory usage in MB.
    /// </summary>
    [DataMember(Order = 5)]
    public long MemoryUsageMB { get; set; }

    /// <summary>
    /// Gets or sets any health errors.
    /// </summary>
    [DataMember(Order = 6)]
    public List<string> Errors { get; set; } = new();
}

/// <summary>
/// Represents audio defaults information.
/// </summary>
[DataContract]
public class AudioDefaultsInfo
{
    /// <summary>
    /// Gets or sets the sample rate.
    /// </summary>
    [DataMember(Order = 1)]
    public string SampleRate { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the number of channels.
    /// </summary>
    [DataMember(Order = 2)]
    public string Channels { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the audio codec.
    /// </summary>
    [DataMember(Order = 3)]
    public string Codec { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the format.
    /// </summary>
    [DataMember(Order = 4)]
    public string Format { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the encoding.
    /// </summary>
    [DataMember(Order = 5)]
    public string Encoding { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the endianness.
    /// </summary>
    [DataMember(Order = 6)]
    public string Endianness { get; set; } = string.Empty;
}

/// <summary>
/// Represents a request to get WebSocket metrics for the Audio Ingest service.
/// </summary>
[DataContract]
public class WebSocketMetricsRequest
{
    /// <summary>
    /// Gets or sets the number of hours to look back for metrics.
    /// </summary>
    [DataMember(Order = 1)]
    public int Hours { get; set; } = 24;

    /// <summary>
    /// Gets or sets the stream type to filter metrics. If null, returns overall metrics.
    /// </summary>
    [DataMember(Order = 2)]
    public string? StreamType { get; set; }

    /// <summary>
    /// Gets or sets the Call ID to filter metrics for a specific call. If null, returns overall metrics.
    /// </summary>
    [DataMember(Order = 3)]
    public string? CallId { get; set; }
}

/// <summary>
/// Represents the response containing WebSocket metrics for the Audio Ingest service.
/// </summary>
[DataContract]
public class WebSocketMetricsResponse : GrpcResponse
{
    /// <summary>
    /// Gets or sets the error information when the operation fails.
    /// </summary>
    [JsonIgnore]
    [DataMember(Order = 1)]
    public override GrpcError Error { get; set; }

    /// <summary>
    /// Gets or sets the information message for the response.
    /// </summary>
    [DataMember(Order = 2)]
    public string Message { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the time window for the metrics.
    /// </summary>
    [DataMember(Order = 3)]
    public string TimeWindow { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the audio metrics summary.
    /// </summary>
    [DataMember(Order = 4)]
    public AudioMetricsSummary Metrics { get; set; } = new();

    /// <summary>
    /// Gets or sets the timestamp when metrics were generated.
    /// </summary>
    [DataMember(Order = 5)]
    public string GeneratedAt { get; set; } = string.Empty;
}

/// <summary>
/// Represents summarized audio processing metrics.
/// </summary>
[DataContract]
public class AudioMetricsSummary
{
    /// <summary>
    /// Gets or sets the time window for these metrics.
    /// </summary>
    [DataMember(Order = 8)]
    public string TimeWindow { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the total audio chunks processed.
    /// </summary>
    [DataMember(Order = 1)]
    public int TotalAudioChunksProcessed { get; set; }

    /// <summary>
    /// Gets or sets the total bytes processed.
    /// </summary>
    [DataMember(Order = 2)]
    public long TotalBytesProcessed { get; set; }

    /// <summary>
    /// Gets or sets the average processing time in milliseconds.
    /// </summary>
    [DataMember(Order = 3)]
    public double AverageProcessingTimeMs { get; set; }

    /// <summary>
    /// Gets or sets the total FFmpeg restarts.
    /// </summary>
    [DataMember(Order = 4)]
    public int TotalFFmpegRestarts { get; set; }

    /// <summary>
    /// Gets or sets the total circuit breaker trips.
    /// </summary>
    [DataMember(Order = 5)]
    public int TotalCircuitBreakerTrips { get; set; }

    /// <summary>
    /// Gets or sets the total connections.
    /// </summary>
    [DataMember(Order = 6)]
    public int TotalConnections { get; set; }

    /// <summary>
    /// Gets or sets the failed connections.
    /// </summary>
    [DataMember(Order = 7)]
    public int FailedConnections { get; set; }

    /// <summary>
    /// Gets or sets the timestamp when metrics were generated.
    /// </summary>
    [DataMember(Order = 9)]
    public string GeneratedAt { get; set; } = string.Empty;
}

/// <summary>
/// Represents a request to get WebSocket connection pool statistics.
/// </summary>
[DataContract]
public class WebSocketStatsRequest
{
    /// <summary>
    /// Gets or sets the stream type to filter statistics.
    /// </summary>
    [DataMember(Order = 1)]
    public string? StreamType { get; set; }
}

/// <summary>
/// Represents the response containing WebSocket connection pool statistics.
/// </summary>
[DataContract]
public class WebSocketStatsResponse : GrpcResponse
{
    /// <summary>
    /// Gets or sets the error information when the operation fails.
    /// </summary>
    [JsonIgnore]
    [DataMember(Order = 1)]
    public override GrpcError Error { get; set; }

    /// <summary>
    /// Gets or sets the number of active connections.
    /// </summary>
    [DataMember(Order = 2)]
    public int ActiveConnections { get; set; }

    /// <summary>
    /// Gets or sets the total active connections per call.
    /// </summary>
    [DataMember(Order = 4)]
    public Dictionary<string, int> TotalConnectionsByCall { get; set; } = new();

    /// <summary>
    /// Gets or sets the number of active sequence counters.
    /// </summary>
    [DataMember(Order = 3)]
    public int ActiveSequenceCounters { get; set; }

    /// <summary>
    /// Gets or sets the response timestamp.
    /// </summary>
    [DataMember(Order = 5)]
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Gets or sets the number of cached contact status entries.
    /// </summary>
    [DataMember(Order = 6)]
    public int CallStatusCacheEntries { get; set; }

    /// <summary>
    /// Gets or sets the number of contacts that are in the process of checking status.
    /// </summary>
    [DataMember(Order = 7)]
    public int CallStatusCacheInProgress { get; set; }
}

/// <summary>
/// Represents a request to get WebSocket connection pool status.
/// </summary>
[DataContract]
public class WebSocketStatusRequest
{
    /// <summary>
    /// Gets or sets the Call ID to get the status of.
    /// </summary>
    [DataMember(Order = 1)]
    public string? CallId { get; set; }

    /// <summary>
    /// Gets or sets the stream type.
    /// </summary>
    [DataMember(Order = 2)]
    public string? StreamType { get; set; }
}

/// <summary>
/// Represents the response containing WebSocket connection pool status.
/// </summary>
[DataContract]
public class WebSocketStatusResponse : GrpcResponse
{
    /// <summary>
    /// Gets or sets the error information when the operation fails.
    /// </summary>
    [JsonIgnore]
    [DataMember(Order = 1)]
    public override GrpcError Error { get; set; }

    /// <summary>
    /// Gets or sets the number of active connections.
    /// </summary>
    [DataMember(Order = 2)]
    public int ActiveConnections { get; set; }

    /// <summary>
    /// Gets or sets the list of matching connections.
    /// </summary>
    [DataMember(Order = 3)]
    public List<ConnectionInfo> Connections { get; set; } = new();
}
