// Stand-in for the audio-ingest server: the audio WebSocket endpoint, the access tokens it
// accepts, and the connections and counts that the service calls answer from.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.WebSockets;
using CYVITIX.AudioIngest.Contract.Models;
using ConnectionInfo = CYVITIX.AudioIngest.Contract.Models.ConnectionInfo;

namespace AudioIngestService;

/// <summary>
/// One audio WebSocket, its counts and the call-owner values kept beside it.
/// </summary>
public sealed class TrackedConnection
{
    /// <summary>
    /// Gets the connection as the service reports it.
    /// </summary>
    public required ConnectionInfo Info { get; init; }

    /// <summary>
    /// Gets the component that opened the socket.
    /// </summary>
    public required string Source { get; init; }

    /// <summary>
    /// Gets when the socket was opened.
    /// </summary>
    public DateTime Created { get; } = DateTime.UtcNow;

    /// <summary>
    /// Gets or sets when the last frame arrived.
    /// </summary>
    public DateTime LastActivity { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Gets or sets whether the socket is still open.
    /// </summary>
    public bool Active { get; set; } = true;

    /// <summary>
    /// Gets or sets whether the socket broke.
    /// </summary>
    public bool Failed { get; set; }

    /// <summary>
    /// Gets or sets whether recording is paused, so that frames are received but not processed.
    /// </summary>
    public bool Paused { get; set; }

    /// <summary>
    /// Gets or sets the bytes processed.
    /// </summary>
    public long Bytes { get; set; }

    /// <summary>
    /// Gets or sets the audio chunks processed.
    /// </summary>
    public int Chunks { get; set; }

    /// <summary>
    /// Gets or sets the time spent on the processed chunks.
    /// </summary>
    public double ProcessingMs { get; set; }

    /// <summary>
    /// Gets or sets the owner's user id.
    /// </summary>
    public string UserId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets whether recording is allowed.
    /// </summary>
    public bool AllowedToRecord { get; set; } = true;

    /// <summary>
    /// Gets or sets which legs of the call are recorded.
    /// </summary>
    public string CallRecordLegEnable { get; set; } = "Both";
}

/// <summary>
/// Serves the audio WebSocket and keeps every connection it has seen.
/// </summary>
public sealed class ConnectionRegistry(AudioDefaultsInfo audioDefaults, ILogger<ConnectionRegistry> logger)
{
    private readonly ConcurrentDictionary<string, (string UserId, string TenantCode)> _tokens = new();
    private readonly List<TrackedConnection> _connections = new();

    /// <summary>
    /// Issues an access token for the audio WebSocket, bound to the caller's user and tenant.
    /// </summary>
    public string IssueToken(string userId, string tenantCode)
    {
        var token = Guid.NewGuid().ToString("N");
        _tokens[token] = (userId, tenantCode);
        return token;
    }

    /// <summary>
    /// Runs one audio WebSocket: refuses an unknown token, then counts each binary frame as an audio chunk.
    /// </summary>
    public async Task ServeAsync(HttpContext http)
    {
        var query = http.Request.Query;
        if (!_tokens.TryGetValue(query["token"].ToString(), out var owner))
        {
            http.Response.StatusCode = StatusCodes.Status401Unauthorized;
            return;
        }

        if (!http.WebSockets.IsWebSocketRequest)
        {
            http.Response.StatusCode = StatusCodes.Status400BadRequest;
            return;
        }

        var now = DateTime.UtcNow.ToString("O");
        var connection = new TrackedConnection
        {
            Source = query["source"].ToString(),
            UserId = owner.UserId,
            Info = new ConnectionInfo
            {
                ConnectionId = Guid.NewGuid().ToString(),
                CallId = query["callId"].ToString(),
                From = query["streamType"].ToString(),
                TenantCode = owner.TenantCode,
                CreatedAt = now,
                LastActivity = now,
                SampleRate = audioDefaults.SampleRate,
                Channels = audioDefaults.Channels,
                Codec = audioDefaults.Codec
            }
        };
        // Registered before the handshake completes, so a client that is connected is already listed.
        lock (_connections)
        {
            _connections.Add(connection);
        }

        try
        {
            using var socket = await http.WebSockets.AcceptWebSocketAsync();
            var buffer = new byte[64 * 1024];
            while (true)
            {
                var frame = await socket.ReceiveAsync(buffer, http.RequestAborted);
                if (frame.MessageType == WebSocketMessageType.Close)
                {
                    End(connection, failed: false);
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, http.RequestAborted);
                    return;
                }

                var watch = Stopwatch.StartNew();
                var size = frame.Count;
                while (!frame.EndOfMessage)
                {
                    frame = await socket.ReceiveAsync(buffer, http.RequestAborted);
                    size += frame.Count;
                }

                if (frame.MessageType == WebSocketMessageType.Binary)
                {
                    Count(connection, size, watch.Elapsed.TotalMilliseconds);
                }
            }
        }
        catch (Exception exception) when (exception is WebSocketException or OperationCanceledException or IOException)
        {
            logger.LogWarning("Audio connection {ConnectionId} broke: {Message}", connection.Info.ConnectionId, exception.Message);
            End(connection, failed: true);
        }
    }

    /// <summary>
    /// Runs a query over every connection seen, open or closed, while no frame changes them.
    /// </summary>
    public T Query<T>(Func<IEnumerable<TrackedConnection>, T> query)
    {
        lock (_connections)
        {
            return query(_connections);
        }
    }

    /// <summary>
    /// Applies a change to each open connection of a call; answers how many there are and how many changed.
    /// </summary>
    public (int Matched, int Changed) ChangeCall(string callId, Func<TrackedConnection, bool> change)
    {
        lock (_connections)
        {
            var matched = _connections.Where(c => c.Active && c.Info.CallId == callId).ToList();
            return (matched.Count, matched.Count(change));
        }
    }

    private void Count(TrackedConnection connection, int size, double milliseconds)
    {
        lock (_connections)
        {
            connection.LastActivity = DateTime.UtcNow;
            connection.Info.LastActivity = connection.LastActivity.ToString("O");
            connection.Info.BufferSize = size;
            if (!connection.Paused)
            {
                connection.Bytes += size;
                connection.Chunks++;
                connection.ProcessingMs += milliseconds;
            }
        }
    }

    private void End(TrackedConnection connection, bool failed)
    {
        lock (_connections)
        {
            connection.Active = false;
            connection.Failed = failed;
        }
    }
}
