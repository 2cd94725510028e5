using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using CYVITIX.Service.Base.Models;
using CYVITIX.Service.Base.Models.Responses;

namespace CYVITIX.AudioIngest.Contract.Models;

/// <summary>
/// Represents a request to resume recording of audio ingest streams for a specific CallID.
/// </summary>
[DataContract]
public class ResumeRecordingRequest
{
    /// <summary>
    /// Gets or sets the CallID to resume recording for.
    /// </summary>
    [DataMember(Order = 1)]
    public string CallId { get; set; } = string.Empty;
}

/// <summary>
/// Represents the response from resuming audio ingest recording.
/// </summary>
[DataContract]
public class ResumeRecordingResponse : GrpcResponse
{
    /// <summary>
    /// Gets or sets the error information when the operation fails.
    /// </summary>
    [JsonIgnore]
    [DataMember(Order = 1)]
    public override GrpcError Error { get; set; }

    /// <summary>
    /// Gets or sets whether the operation was successful.
    /// </summary>
    [DataMember(Order = 2)]
    public bool Success { get; set; }

    /// <summary>
    /// Gets or sets the response message.
    /// </summary>
    [DataMember(Order = 3)]
    public string Message { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the CallID that was resumed.
    /// </summary>
    [DataMember(Order = 4)]
    public string CallId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the timestamp of the operation.
    /// </summary>
    [DataMember(Order = 5)]
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;
}
