using System.ServiceModel;
using ProtoBuf.Grpc;
using CYVITIX.AudioIngest.Contract.Models;

namespace CYVITIX.AudioIngest.Contract.Services
{
    /// <summary>
    /// gRPC service interface for AudioIngest operations
    /// </summary>
    [ServiceContract]
    public interface IAudioIngestService
    {
        /// <summary>
        /// Get WebSocket connection statuses with filtering options
        /// </summary>
        /// <param name="request">Request with filtering parameters</param>
        /// <param name="context">Call context with cancellation and metadata</param>
        /// <returns>WebSocket connection status information</returns>
        [OperationContract]
        Task<WebSocketStatusResponse> GetWebSocketStatusAsync(WebSocketStatusRequest request, CallContext context = default);

        /// <summary>
        /// Get comprehensive WebSocket connection statistics and performance metrics
        /// </summary>
        /// <param name="request">Request with filtering parameters</param>
        /// <param name="context">Call context with cancellation and metadata</param>
        /// <returns>WebSocket connection statistics</returns>
        [OperationContract]
        Task<WebSocketStatsResponse> GetWebSocketStatsAsync(WebSocketStatsRequest request, CallContext context = default);

        /// <summary>
        /// Get WebSocket connection health status with actionable insights
        /// </summary>
        /// <param name="request">Request with filtering parameters for health analysis</param>
        /// <param name="context">Call context with cancellation and metadata</param>
        /// <returns>WebSocket connection health status</returns>
        [OperationContract]
        Task<WebSocketHealthResponse> GetWebSocketHealthAsync(WebSocketHealthRequest request, CallContext context = default);

        /// <summary>
        /// Get comprehensive WebSocket metrics for monitoring and analysis
        /// </summary>
        /// <param name="request">Request with filtering parameters for metrics analysis</param>
        /// <param name="context">Call context with cancellation and metadata</param>
        /// <returns>WebSocket metrics including latency, performance, and reliability data</returns>
        [OperationContract]
        Task<WebSocketMetricsResponse> GetWebSocketMetricsAsync(WebSocketMetricsRequest request, CallContext context = default);

        /// <summary>
        /// Get detailed information about individual WebSocket connections with advanced filtering
        /// </summary>
        /// <param name="request">Request with advanced filtering parameters</param>
        /// <param name="context">Call context with cancellation and metadata</param>
        /// <returns>Detailed connection information</returns>
        [OperationContract]
        Task<WebSocketConnectionsResponse> GetWebSocketConnectionsAsync(WebSocketConnectionsRequest request, CallContext context = default);

        /// <summary>
        /// Pause recording for a specific stream
        /// </summary>
        /// <param name="request">Pause recording request details</param>
        /// <param name="context">Call context</param>
        /// <returns>Response indicating pause success</returns>
        [OperationContract]
        Task<PauseRecordingResponse> PauseRecordingAsync(PauseRecordingRequest request, CallContext context = default);

        /// <summary>
        /// Resume recording for a specific stream
        /// </summary>
        /// <param name="request">Resume recording request details</param>
        /// <param name="context">Call context</param>
        /// <returns>Response indicating resume success</returns>
        [OperationContract]
        Task<ResumeRecordingResponse> ResumeRecordingAsync(ResumeRecordingRequest request, CallContext context = default);

        /// <summary>
        /// Update the owner ID for WebSocket connections
        /// </summary>
        /// <param name="request">Update call owner request details</param>
        /// <param name="context">Call context</param>
        /// <returns>Response with update results</returns>
        [OperationContract]
        Task<UpdateCallOwnerResponse> UpdateCallOwnerAsync(UpdateCallOwnerRequest request, CallContext context = default);

        /// <summary>
        /// Get performance metrics for WebSocket connections
        /// </summary>
        /// <param name="request">Performance metrics request details</param>
        /// <param name="context">Call context</param>
        /// <returns>Performance metrics response</returns>
        [OperationContract]
        Task<PerformanceMetricsResponse> GetPerformanceMetricsAsync(PerformanceMetricsRequest request, CallContext context = default);

        /// <summary>
        /// Start a WebSocket connection for audio streaming
        /// </summary>
        /// <param name="request">WebSocket connection request with call content</param>
        /// <param name="context">Call context with cancellation and metadata</param>
        /// <returns>Connection response with unique connection identifier</returns>
        [OperationContract]
        Task<AudioIngestWebSocketConnectionResponse> WebSocketConnectAsync(AudioIngestWebSocketConnectRequest request, CallContext context = default);
    }
}
