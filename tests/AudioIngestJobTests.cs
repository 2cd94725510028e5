/*
 * Runs each audio-ingest REST endpoint and the discovery client end to end through the example
 * host, with tests streaming binary frames over a real WebSocket under their own call id. All
 * tests share one HttpClient signed in with a fixed bearer token. GetAsync and PostAsync prefix
 * the api/AudioIngest route, assert 200 and unwrap the "result" property. StreamAsync posts to
 * connect for a URL and an access token, OpenAsync dials that URL with the token, call id, stream
 * type and source in the query, and SendAsync pushes zero-filled frames. Tests that read frame
 * counts close the socket first, so the counts are complete.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using CYVITIX.AudioIngest.Contract.Models;
using CYVITIX.AudioIngest.Contract.Services;
using CYVITIX.Service.Base.Services.Discovery;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace CYVITIX.AudioIngest.Tests;

/// <summary>
/// Each job of the REST API and of the discovery client, run through the example host against the
/// audio-ingest stand-in; connections are made the way an audio client makes them.
/// </summary>
public class AudioIngestJobTests(ExampleHostFixture fixture) : IClassFixture<ExampleHostFixture>
{
    /// <summary>
    /// Length in bytes of every frame sent; byte totals are asserted as frame count times this, so
    /// 3 frames give 960 bytes.
    /// </summary>
    private const int FrameSize = 320;
    private readonly HttpClient _client = SignedIn(fixture.Host);
    /// <summary>
    /// xUnit builds a new class instance for each test, so each test gets its own call id and its
    /// connections and metrics stay apart from other tests on the shared host.
    /// </summary>
    private readonly string _callId = Guid.NewGuid().ToString();

    [Fact]
    public async Task WebSocketStatus_lists_a_streaming_client_with_the_callers_tenant()
    {
        // The socket stays open until the test ends, so the status query still lists it as one
        // active connection.
        using var socket = await StreamAsync(frames: 1);

        var status = await GetAsync($"websocket-status?callId={_callId}&streamType=FromAgent");

        Assert.Equal(1, status.GetProperty("activeConnections").GetInt32());
        Assert.Equal("tenant-a", status.GetProperty("connections")[0].GetProperty("tenantCode").GetString());
    }

    [Fact]
    public async Task Stats_count_the_active_connections_of_a_call()
    {
        // Both sockets stay open through the stats call, so the count for this call is 2; no
        // frames are needed because only connections are counted.
        using var first = await StreamAsync(frames: 0);
        using var second = await StreamAsync(frames: 0);

        var stats = await GetAsync("stats");

        Assert.Equal(2, stats.GetProperty("totalConnectionsByCall").GetProperty(_callId).GetInt32());
    }

    [Fact]
    public async Task Health_reports_the_call_memory_and_audio_defaults()
    {
        using var socket = await StreamAsync(frames: 0);

        var health = await GetAsync($"health?callId={_callId}&includePerformanceMetrics=true");

        Assert.Equal(1, health.GetProperty("stats").GetProperty("activeConnections").GetInt32());
        // This only checks that a memory figure is reported; sampleRate is compared as a string
        // because the response carries it as one.
        Assert.True(health.GetProperty("health").GetProperty("memoryUsageMB").GetInt64() > 0);
        Assert.Equal("16000", health.GetProperty("audioDefaults").GetProperty("sampleRate").GetString());
    }

    [Fact]
    public async Task Metrics_sum_the_frames_of_the_time_window()
    {
        // Closing before the query makes the server finish counting, so the window holds 3 chunks,
        // 3 × 320 = 960 bytes and one connection.
        await CloseAsync(await StreamAsync(frames: 3));

        var metrics = (await GetAsync($"metrics?hours=1&callId={_callId}")).GetProperty("metrics");

        Assert.Equal(3, metrics.GetProperty("totalAudioChunksProcessed").GetInt32());
        Assert.Equal(3 * FrameSize, metrics.GetProperty("totalBytesProcessed").GetInt64());
        Assert.Equal(1, metrics.GetProperty("totalConnections").GetInt32());
    }

    [Fact]
    public async Task Connections_are_filtered_by_source()
    {
        using var socket = await StreamAsync(frames: 0, source: "Copilot");

        // The socket was opened with source Copilot, so only this filter matches it and the
        // Browser filter returns 0.
        var copilot = await GetAsync($"connections?callId={_callId}&source=Copilot");
        var browser = await GetAsync($"connections?callId={_callId}&source=Browser");

        Assert.Equal(1, copilot.GetProperty("totalConnections").GetInt32());
        Assert.Equal(0, browser.GetProperty("totalConnections").GetInt32());
    }

    [Fact]
    public async Task Pause_stops_counting_the_frames_of_the_call()
    {
        // Not wrapped in using because CloseAsync disposes it; frames are sent only after the
        // pause, so none of them should be counted.
        var socket = await StreamAsync(frames: 0);

        var pause = await PostAsync("call-record/pause", new { callId = _callId });
        await SendAsync(socket, frames: 2);
        await CloseAsync(socket);

        Assert.True(pause.GetProperty("success").GetBoolean());
        // Zero chunks after the close shows that both frames sent while paused were dropped.
        Assert.Equal(0, await ChunksProcessedAsync());
    }

    [Fact]
    public async Task Resume_counts_the_frames_of_a_paused_call_again()
    {
        var socket = await StreamAsync(frames: 0);
        await PostAsync("call-record/pause", new { callId = _callId });

        // Resume follows the pause directly, so both frames sent afterwards are expected in the
        // count of 2.
        var resume = await PostAsync("call-record/resume", new { callId = _callId });
        await SendAsync(socket, frames: 2);
        await CloseAsync(socket);

        Assert.True(resume.GetProperty("success").GetBoolean());
        Assert.Equal(2, await ChunksProcessedAsync());
    }

    [Fact]
    public async Task Performance_reports_bytes_and_connections_of_a_call()
    {
        // After the close the call still reports 2 × 320 = 640 bytes, while its active connections
        // drop to 0.
        await CloseAsync(await StreamAsync(frames: 2));

        var metrics = (await GetAsync($"performance?callId={_callId}")).GetProperty("metrics");

        Assert.Equal(2 * FrameSize, metrics.GetProperty("totalBytesProcessed").GetInt64());
        Assert.Equal(0, metrics.GetProperty("activeConnections").GetInt32());
        Assert.Equal(0, metrics.GetProperty("failedConnections").GetInt32());
    }

    [Fact]
    public async Task Connect_returns_the_websocket_url_and_a_token_to_stream_with()
    {
        // Connect needs no fields, so an empty object is posted; the reply supplies the URL and
        // token that OpenAsync uses.
        var connect = await PostAsync("connect", new { });

        using var socket = await OpenAsync(connect, "FromAgent", "Browser");

        // The returned URL must be the one the fixture configured for the service.
        Assert.Equal(fixture.WebSocketUrl, connect.GetProperty("connectionUrl").GetString());
        Assert.Equal(WebSocketState.Open, socket.State);
    }

    [Fact]
    public async Task Discovery_client_updates_the_call_owner_and_carries_service_errors()
    {
        // The discovery client comes from the host's container; GetServiceAsync resolves the
        // audio-ingest service client through the configured discovery address.
        var discovery = fixture.Host.Services.GetRequiredService<IDiscoverableService<IAudioIngestService>>();
        var service = await discovery.GetServiceAsync();
        using var socket = await StreamAsync(frames: 0);

        var update = await service.UpdateCallOwnerAsync(new UpdateCallOwnerRequest { CallId = _callId, CallRecordId = "record-1", UserId = "bob" });
        var connections = await service.GetWebSocketConnectionsAsync(new WebSocketConnectionsRequest { CallId = _callId });
        // A connect request without a token does not throw here; the failure comes back in Error
        // with status 401.
        var withoutToken = await service.WebSocketConnectAsync(new AudioIngestWebSocketConnectRequest());

        Assert.True(update.Success);
        // The single connection is the socket opened above, and its CallRecordId shows the owner
        // update took effect.
        Assert.Equal("record-1", Assert.Single(connections.Connections).CallRecordId);
        Assert.Equal(401, withoutToken.Error.StatusCode);
    }

    [Fact]
    public async Task Without_a_known_token_the_api_answers_401()
    {
        // One client sends no Authorization header and the other sends a token the host does not
        // know; both must get 401.
        using var anonymous = fixture.Host.CreateClient();
        using var unknown = fixture.Host.CreateClient();
        unknown.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", "unknown-token");

        Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.GetAsync("api/AudioIngest/stats")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await unknown.GetAsync("api/AudioIngest/stats")).StatusCode);
    }

    [Fact]
    public async Task A_missing_body_or_a_malformed_query_value_answers_400()
    {
        // An empty JSON body and a non-numeric hours value must each be rejected with 400 before
        // reaching the service.
        var missingBody = await _client.PostAsync("api/AudioIngest/call-record/pause", new StringContent("", Encoding.UTF8, "application/json"));
        var malformedHours = await _client.GetAsync("api/AudioIngest/metrics?hours=abc");

        Assert.Equal(HttpStatusCode.BadRequest, missingBody.StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, malformedHours.StatusCode);
    }

    [Fact]
    public async Task Without_a_discovery_address_the_api_answers_503()
    {
        // An empty discovery address leaves the host unable to locate the service, so it answers
        // 503 and names the service interface in serviceName.
        using var client = SignedIn(fixture.CreateHost(discoveryAddress: ""));

        var response = await client.GetAsync("api/AudioIngest/stats");

        Assert.Equal(HttpStatusCode.ServiceUnavailable, response.StatusCode);
        Assert.Equal("IAudioIngestService", (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("serviceName").GetString());
    }

    [Fact]
    public async Task Pausing_a_call_without_connections_is_unsuccessful()
    {
        var pause = await PostAsync("call-record/pause", new { callId = _callId });

        Assert.False(pause.GetProperty("success").GetBoolean());
    }

    /// <summary>
    /// Attaches the bearer token the host accepts; used for the shared client and for hosts built
    /// with another discovery address.
    /// </summary>
    private static HttpClient SignedIn(WebApplicationFactory<Program> host)
    {
        var client = host.CreateClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", "alice-token");
        return client;
    }

    private async Task<JsonElement> GetAsync(string path) => await ResultAsync(await _client.GetAsync($"api/AudioIngest/{path}"));

    private async Task<JsonElement> PostAsync(string path, object body) => await ResultAsync(await _client.PostAsJsonAsync($"api/AudioIngest/{path}", body));

    /// <summary>
    /// Every wrapped call must succeed with 200; the endpoint payload sits under the result
    /// property.
    /// </summary>
    private static async Task<JsonElement> ResultAsync(HttpResponseMessage response)
    {
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("result");
    }

    /// <summary>
    /// Reads the chunk count from the performance endpoint, which pause and resume tests check
    /// after closing the socket.
    /// </summary>
    private async Task<int> ChunksProcessedAsync() =>
        (await GetAsync($"performance?callId={_callId}")).GetProperty("metrics").GetProperty("totalAudioChunksProcessed").GetInt32();

    /// <summary>
    /// Returns the socket still open, so the caller owns it and must dispose or close it.
    /// </summary>
    private async Task<ClientWebSocket> StreamAsync(int frames, string source = "Browser")
    {
        var socket = await OpenAsync(await PostAsync("connect", new { }), "FromAgent", source);
        await SendAsync(socket, frames);
        return socket;
    }

    private async Task<ClientWebSocket> OpenAsync(JsonElement connect, string streamType, string source)
    {
        var socket = new ClientWebSocket();
        // The WebSocket endpoint receives its token, call id, stream type and source only through
        // this query string.
        var query = $"token={connect.GetProperty("accessToken").GetString()}&callId={_callId}&streamType={streamType}&source={source}";
        await socket.ConnectAsync(new Uri($"{connect.GetProperty("connectionUrl").GetString()}?{query}"), CancellationToken.None);
        return socket;
    }

    private static async Task SendAsync(ClientWebSocket socket, int frames)
    {
        for (var i = 0; i < frames; i++)
        {
            // Each send is one complete binary message of FrameSize zero bytes, which the metrics
            // tests count as one chunk.
            await socket.SendAsync(new byte[FrameSize], WebSocketMessageType.Binary, true, CancellationToken.None);
        }
    }

    /// <summary>
    /// Closes the socket; the server answers the close only after it has counted every earlier frame.
    /// </summary>
    private static async Task CloseAsync(ClientWebSocket socket)
    {
        // Dispose runs only after the close handshake has completed, so callers must not touch the
        // socket afterwards.
        await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
        socket.Dispose();
    }
}
