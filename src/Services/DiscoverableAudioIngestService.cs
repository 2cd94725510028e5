using Microsoft.Extensions.Configuration;
using ServiceRegister;
using CYVITIX.Service.Base.Services.Discovery;

namespace CYVITIX.AudioIngest.Contract.Services;

/// <summary>
/// Represents a discoverable implementation of an Audio Ingest service that can be registered and resolved through
/// dependency injection.
/// </summary>
/// <remarks>The DiscoverableAudioIngestService provides access to an IAudioIngestService instance configured
/// according to the associated AudioIngestContract. This class is registered as a singleton and is suitable
/// for scenarios where service discovery and asynchronous retrieval of audio ingest capabilities are required.</remarks>
[SingletonService(isGlobal: false)]
public class DiscoverableAudioIngestService : DiscoverableService<IAudioIngestService>
{
    /// <summary>
    /// A fresh contract instance is used only for its fixed ServiceName; the URL defaults here are
    /// not read by this class.
    /// </summary>
    private readonly AudioIngestContract _contract = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="DiscoverableAudioIngestService"/> class.
    /// </summary>
    /// <param name="services">The service provider.</param>
    /// <param name="configuration">The configuration instance.</param>
    public DiscoverableAudioIngestService(IServiceProvider services, IConfiguration configuration)
        : base(services, configuration)
    {
    }

    /// <summary>
    /// Gets the name of the service.
    /// </summary>
    public override string ServiceName => _contract.ServiceName;

    /// <summary>
    /// Asynchronously retrieves an instance of the Audio Ingest service.
    /// </summary>
    /// <param name="cancellationToken">A token to monitor for cancellation requests.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains an instance of
    /// <see cref="IAudioIngestService"/>.</returns>
    public override Task<IAudioIngestService> GetServiceAsync(CancellationToken cancellationToken = default)
    {
        // The lookup key is the contract's service name, so the contract and this client always
        // resolve the same service; renaming ServiceName in the contract moves both at once.
        return base.GetServiceAsync(_contract.ServiceName, cancellationToken);
    }
}
