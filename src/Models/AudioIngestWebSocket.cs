using System.Runtime.Serialization;
using CYVITIX.Service.Base.Models;
using CYVITIX.Service.Base.Models.Responses;
using System.Text.Json.Serialization;

namespace CYVITIX.AudioIngest.Contract.Models;

/// <summary>
/// Represents a request to establish a WebSocket connection for real-time audio streaming in the AudioIngest service.
/// </summary>
/// <remarks>This request is typically used to initiate a WebSocket connection for real-time communication,
/// such as audio streaming, in the AudioIngest microservice.</remarks>
[DataContract]
public class AudioIngestWebSocketConnectRequest
{
}

/// <summary>
/// Represents the response containing WebSocket connection details for real-time audio streaming.
/// </summary>
[DataContract]
public class AudioIngestWebSocketConnectionResponse : GrpcResponse
{
    /// <summary>
    /// Gets or sets the error information when the operation fails.
    /// </summary>
    [JsonIgnore]
    [DataMember(Order = 1)]
    public override GrpcError Error { get; set; }

    /// <summary>
    /// Gets or sets the URL used to connect to the remote service or resource.
    /// </summary>
    [DataMember(Order = 2)]
    public string ConnectionUrl { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the access token used for authenticating the connection.
    /// </summary>
    [DataMember(Order = 3)]
    public string AccessToken { get; set; } = string.Empty;

    /// <summary>
    /// Initializes a new instance of the <see cref="AudioIngestWebSocketConnectionResponse"/> class representing an
    /// unsuccessful connection attempt with the specified error.
    /// </summary>
    public AudioIngestWebSocketConnectionResponse(GrpcError error)
    {
        // Only Error is set, so ConnectionUrl and AccessToken stay empty strings rather than null
        // for callers that skip the error check.
        Error = error;
    }

    /// <summary>
    /// Initializes a new instance of the AudioIngestWebSocketConnectionResponse class with the specified
    /// connection URL and access token.
    /// </summary>
    /// <param name="connectionUrl">The URL to use for establishing the AudioIngest WebSocket connection.</param>
    /// <param name="accessToken">The access token required to authenticate the WebSocket connection.</param>
    public AudioIngestWebSocketConnectionResponse(string connectionUrl, string accessToken)
    {
        // Error is left unset on this path, and the base response decides from that whether the
        // call counts as failed; assign no error here.
        ConnectionUrl = connectionUrl;
        // The token travels as a plain field numbered 3, while Error is excluded from JSON but
        // still carried over gRPC by its order number 1; keep these numbers fixed, since clients
        // match fields by number, not by name.
        AccessToken = accessToken;
    }

    /// <summary>
    /// Initializes a new instance of the AudioIngestWebSocketConnectionResponse class. This constructor is used for deserialization purposes.
    /// </summary>
    protected AudioIngestWebSocketConnectionResponse()
    { }
}
