/*
 * Starts the audio-ingest service in-process on a free loopback port and then builds the example
 * host with discovery pointing at it. xUnit calls InitializeAsync once per test class and
 * DisposeAsync at the end. The WebSocket URL is fixed at construction, so it can be passed to the
 * service and compared by tests. CreateHost derives further hosts from the same factory with
 * another discovery address.
 */
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;

namespace CYVITIX.AudioIngest.Tests;

/// <summary>
/// Starts the audio-ingest stand-in on free loopback ports and the example host pointed at it.
/// </summary>
public sealed class ExampleHostFixture : IAsyncLifetime
{
    private readonly WebApplicationFactory<Program> _factory = new();
    private WebApplication _service = null!;

    public WebApplicationFactory<Program> Host { get; private set; } = null!;

    /// <summary>
    /// The port is picked when the fixture is constructed, so the service and the tests use the
    /// same URL before the service starts.
    /// </summary>
    public string WebSocketUrl { get; } = $"ws://localhost:{FreePort()}/ws/audioingest/AudioStream";

    public async Task InitializeAsync()
    {
        var serviceUrl = $"http://localhost:{FreePort()}";
        var standInFolder = Path.Combine(RepositoryRoot(), "stubs", "AudioIngestService");
        // The content root is the service's folder in the repository; the command-line settings
        // give it its HTTP and WebSocket addresses and raise the log level to Warning.
        _service = AudioIngestService.Program.Build([
            "--contentRoot", standInFolder,
            $"--AudioIngestContract:ServiceUrl={serviceUrl}",
            $"--AudioIngestContract:WebSocketUrl={WebSocketUrl}",
            "--Logging:LogLevel:Default=Warning"]);
        await _service.StartAsync();
        // The host is built only after the service has started, so discovery points at an address
        // that is already listening.
        Host = CreateHost(serviceUrl);
    }

    /// <summary>
    /// The example host, with discovery answering the given address for the audio-ingest service.
    /// </summary>
    public WebApplicationFactory<Program> CreateHost(string discoveryAddress) =>
        _factory.WithWebHostBuilder(host => host.ConfigureAppConfiguration((_, configuration) =>
            configuration.AddInMemoryCollection(new Dictionary<string, string?> { ["Discovery:CYVITIX.AudioIngest"] = discoveryAddress })));

    public async Task DisposeAsync()
    {
        // The example host is disposed before the service it calls.
        await _factory.DisposeAsync();
        await _service.DisposeAsync();
    }

    private static int FreePort()
    {
        // Port 0 makes the OS choose a free loopback port; the listener is stopped at once so the
        // port can be bound again.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static string RepositoryRoot()
    {
        var folder = new DirectoryInfo(AppContext.BaseDirectory);
        // Walks up from the test output folder until it reaches the folder that holds the solution
        // file.
        while (!File.Exists(Path.Combine(folder.FullName, "CYVITIX.AudioIngest.slnx")))
        {
            folder = folder.Parent!;
        }

        return folder.FullName;
    }
}
