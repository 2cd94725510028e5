// Stand-in for the audio-ingest server: serves IAudioIngestService over code-first gRPC on the
// contract's ServiceUrl (HTTP/2 only) and the audio WebSocket on its WebSocketUrl (HTTP/1.1).
using CYVITIX.AudioIngest.Contract;
using CYVITIX.AudioIngest.Contract.Models;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using ProtoBuf.Grpc.Server;

namespace AudioIngestService;

/// <summary>
/// Starts the stand-in server.
/// </summary>
public static class Program
{
    /// <summary>
    /// Runs the server until it is stopped.
    /// </summary>
    public static Task Main(string[] args) => Build(args).RunAsync();

    /// <summary>
    /// Builds the server from its settings and the given arguments.
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var contract = builder.Configuration.GetSection("AudioIngestContract").Get<AudioIngestContract>() ?? new AudioIngestContract();
        var webSocketUri = new Uri(contract.WebSocketUrl);
        builder.WebHost.ConfigureKestrel(kestrel =>
        {
            kestrel.ListenLocalhost(new Uri(contract.ServiceUrl).Port, listen => listen.Protocols = HttpProtocols.Http2);
            kestrel.ListenLocalhost(webSocketUri.Port, listen => listen.Protocols = HttpProtocols.Http1);
        });
        builder.Services.AddSingleton(contract);
        builder.Services.AddSingleton(builder.Configuration.GetSection("AudioDefaults").Get<AudioDefaultsInfo>() ?? new AudioDefaultsInfo());
        builder.Services.AddSingleton<ConnectionRegistry>();
        builder.Services.AddCodeFirstGrpc();

        var app = builder.Build();
        app.UseWebSockets();
        app.MapGrpcService<AudioIngestGrpcService>();
        app.Map(webSocketUri.AbsolutePath, (HttpContext http, ConnectionRegistry registry) => registry.ServeAsync(http));
        return app;
    }
}
