using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using CYVITIX.Service.Base.Models;
using CYVITIX.Service.Base.Models.Responses;

namespace CYVITIX.AudioIngest.Contract.Models;

/// <summary>
/// Represents a request to update the call owner information for an active WebSocket connection.
/// </summary>
[DataContract]
public class UpdateCallOwnerRequest
{
    /// <summary>
    /// Gets or sets the original call ID (used to look up the connection).
    /// </summary>
    [DataMember(Order = 1)]
    public string CallId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the new call record ID to assign for recording.
    /// </summary>
    [DataMember(Order = 2)]
    public string CallRecordId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the new user ID.
    /// </summary>
    [DataMember(Order = 3)]
    public string UserId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets whether recording is allowed.
    /// </summary>
    [DataMember(Order = 4)]
    public bool AllowedToRecord { get; set; } = true;

    /// <summary>
    /// Gets or sets the call record leg enable setting.
    /// </summary>
    [DataMember(Order = 5)]
    public string CallRecordLegEnable { get; set; } = "Both";
}

/// <summary>
/// Represents the response from updating call owner information.
/// </summary>
[DataContract]
public class UpdateCallOwnerResponse : GrpcResponse
{
    /// <summary>
    /// Gets or sets the error information when the operation fails.
    /// </summary>
    [JsonIgnore]
    [DataMember(Order = 1)]
    public override GrpcError Error { get; set; }

    /// <summary>
    /// Gets or sets whether the update was successful.
    /// </summary>
    [DataMember(Order = 2)]
    public bool Success { get; set; }

    /// <summary>
    /// Gets or sets the response message.
    /// </summary>
    [DataMember(Order = 3)]
    public string Message { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the CallID that was updated.
    /// </summary>
    [DataMember(Order = 4)]
    public string CallId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the timestamp of the operation.
    /// </summary>
    [DataMember(Order = 5)]
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;
}
