using CYVITIX.Service.Base.Models.Discovery;

namespace CYVITIX.AudioIngest.Contract;

/// <summary>
/// Defines the service contract for the CYVITIX Audio Ingest service, providing metadata required for service discovery
/// and connection.
/// </summary>
/// <remarks>This contract exposes identifying information and network endpoints for integrating with the Audio
/// Ingest service. It is typically used during service registration and discovery processes to facilitate
/// interoperability between service consumers and the Audio Ingest service.</remarks>
public class AudioIngestContract : IServiceContract
{
    /// <summary>
    /// Gets the name of the service.
    /// </summary>
    public string ServiceName => "CYVITIX.AudioIngest";

    /// <summary>
    /// Gets the version of the service.
    /// </summary>
    public string ServiceVersion { get; } = $"{typeof(AudioIngestContract).Assembly.GetName().Version}";

    /// <summary>
    /// Gets or sets the URL of the service.
    /// </summary>
    public string ServiceUrl { get; set; } = "https://localhost:5088";

    /// <summary>
    /// Gets or sets the WebSocket URL for real-time audio streaming.
    /// </summary>
    public string WebSocketUrl { get; set; } = "wss://localhost:8443/ws/audioingest/AudioStream";
}
