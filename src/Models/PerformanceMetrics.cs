using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using CYVITIX.Service.Base.Models;
using CYVITIX.Service.Base.Models.Responses;

namespace CYVITIX.AudioIngest.Contract.Models;

/// <summary>
/// Represents a request to retrieve performance metrics for the Audio Ingest service.
/// </summary>
[DataContract]
public class PerformanceMetricsRequest
{
    /// <summary>
    /// Gets or sets the Call ID to filter metrics for a specific call. If null, returns global metrics.
    /// </summary>
    [DataMember(Order = 1)]
    public string? CallId { get; set; }

    /// <summary>
    /// Gets or sets the stream type to filter metrics ("FromAgent" or "ToAgent"). If null, returns all streams.
    /// </summary>
    [DataMember(Order = 2)]
    public string? StreamType { get; set; }
}

/// <summary>
/// Represents the response containing performance metrics for the Audio Ingest service.
/// </summary>
[DataContract]
public class PerformanceMetricsResponse : GrpcResponse
{
    /// <summary>
    /// Gets or sets the error information when the operation fails.
    /// </summary>
    [JsonIgnore]
    [DataMember(Order = 1)]
    public override GrpcError Error { get; set; }

    /// <summary>
    /// Gets or sets the performance metrics data.
    /// </summary>
    [DataMember(Order = 2)]
    public PerformanceMetrics Metrics { get; set; } = new();

    /// <summary>
    /// Gets or sets the timestamp of when these metrics were collected.
    /// </summary>
    [DataMember(Order = 3)]
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;
}

/// <summary>
/// Represents performance metrics data for the Audio Ingest service.
/// </summary>
[DataContract]
public class PerformanceMetrics
{
    /// <summary>
    /// Gets or sets the average processing time in milliseconds.
    /// </summary>
    [DataMember(Order = 1)]
    public double AverageProcessingTimeMs { get; set; }

    /// <summary>
    /// Gets or sets the total bytes processed.
    /// </summary>
    [DataMember(Order = 2)]
    public long TotalBytesProcessed { get; set; }

    /// <summary>
    /// Gets or sets the total audio chunks processed.
    /// </summary>
    [DataMember(Order = 3)]
    public int TotalAudioChunksProcessed { get; set; }

    /// <summary>
    /// Gets or sets the audio throughput in Mbps.
    /// </summary>
    [DataMember(Order = 4)]
    public double AudioThroughputMbps { get; set; }

    /// <summary>
    /// Gets or sets the number of active connections.
    /// </summary>
    [DataMember(Order = 5)]
    public int ActiveConnections { get; set; }

    /// <summary>
    /// Gets or sets the number of failed connections.
    /// </summary>
    [DataMember(Order = 6)]
    public int FailedConnections { get; set; }

    /// <summary>
    /// Gets or sets the memory usage in MB.
    /// </summary>
    [DataMember(Order = 7)]
    public long MemoryUsageMB { get; set; }

    /// <summary>
    /// Gets or sets the list of recent errors.
    /// </summary>
    [DataMember(Order = 8)]
    public List<string> Errors { get; set; } = new();
}
