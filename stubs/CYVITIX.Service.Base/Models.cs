// Stand-in for the base library's models: the response base, the error that travels inside every
// response, and the REST bodies that ApiController.FormatResponse writes.
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace CYVITIX.Service.Base.Models
{
    /// <summary>
    /// Base of every gRPC response; a response whose Error is set failed.
    /// </summary>
    public abstract class GrpcResponse
    {
        /// <summary>
        /// Gets or sets the error; each response carries it as its member 1.
        /// </summary>
        public abstract GrpcError Error { get; set; }

        /// <summary>
        /// Gets whether the call failed, that is whether Error is set.
        /// </summary>
        [JsonIgnore]
        public bool Failed => Error is not null;
    }

    /// <summary>
    /// An error returned by a service, with an HTTP-style status code.
    /// </summary>
    [DataContract]
    public class GrpcError
    {
        /// <summary>
        /// Gets or sets the HTTP-style status code.
        /// </summary>
        [DataMember(Order = 1)]
        public int StatusCode { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        [DataMember(Order = 2)]
        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// Initializes an empty error for deserialization.
        /// </summary>
        public GrpcError()
        { }

        /// <summary>
        /// Initializes an error with its status code and message.
        /// </summary>
        public GrpcError(int statusCode, string message)
        {
            StatusCode = statusCode;
            Message = message;
        }
    }
}

namespace CYVITIX.Service.Base.Models.Responses
{
    /// <summary>
    /// The 200 body that holds an action's result.
    /// </summary>
    public class ObjectResponse<T>(T result)
    {
        /// <summary>
        /// Gets the result.
        /// </summary>
        public T Result { get; } = result;
    }

    /// <summary>
    /// The 503 body returned when discovery finds no instance of a service.
    /// </summary>
    public class ServiceNotAvaliableResponse(string serviceName)
    {
        /// <summary>
        /// Gets the name of the missing service.
        /// </summary>
        public string ServiceName { get; } = serviceName;

        /// <summary>
        /// Gets the message.
        /// </summary>
        public string Message => $"Service {ServiceName} is not available";
    }
}

namespace CYVITIX.Service.Base.Models.Discovery
{
    /// <summary>
    /// Marks a class that describes a discoverable service.
    /// </summary>
    public interface IServiceContract
    {
    }
}
