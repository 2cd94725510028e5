// Stand-in for the base library's service discovery. The discovery registry is a server that is
// not here: addresses are read from configuration under "Discovery:{serviceName}".
using System.Collections.Concurrent;
using Grpc.Net.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtoBuf.Grpc.Client;

namespace CYVITIX.Service.Base.Services.Discovery;

/// <summary>
/// Resolves a client of a remote service, or null when no instance is known.
/// </summary>
public interface IDiscoverableService<T> where T : class
{
    /// <summary>
    /// Gets a client of the service, or null when none is available.
    /// </summary>
    Task<T> GetServiceAsync(CancellationToken cancellationToken = default);
}

/// <summary>
/// Resolves a code-first gRPC client of T from the address configured for the service.
/// </summary>
public abstract class DiscoverableService<T> : IDiscoverableService<T> where T : class
{
    private readonly IConfiguration _configuration;
    private readonly ILoggerFactory? _loggerFactory;
    private readonly ConcurrentDictionary<string, GrpcChannel> _channels = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="DiscoverableService{T}"/> class.
    /// </summary>
    protected DiscoverableService(IServiceProvider services, IConfiguration configuration)
    {
        _configuration = configuration;
        _loggerFactory = services.GetService<ILoggerFactory>();
    }

    /// <summary>
    /// Gets the name under which the service is discovered.
    /// </summary>
    public abstract string ServiceName { get; }

    /// <inheritdoc />
    public virtual Task<T> GetServiceAsync(CancellationToken cancellationToken = default)
        => GetServiceAsync(ServiceName, cancellationToken);

    /// <summary>
    /// Gets a client of the named service, or null when no address is configured for it.
    /// </summary>
    protected Task<T> GetServiceAsync(string serviceName, CancellationToken cancellationToken)
    {
        var address = _configuration[$"Discovery:{serviceName}"];
        if (string.IsNullOrWhiteSpace(address))
        {
            return Task.FromResult<T>(null!);
        }

        var channel = _channels.GetOrAdd(address, a => GrpcChannel.ForAddress(a, new GrpcChannelOptions { LoggerFactory = _loggerFactory }));
        return Task.FromResult(channel.CreateGrpcService<T>());
    }
}
