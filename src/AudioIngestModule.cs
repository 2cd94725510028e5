using ServiceRegister;

namespace CYVITIX.AudioIngest.Contract;

/// <summary>
/// Marks the Audio Ingest contract assembly as a module for service registration.
/// </summary>
public class AudioIngestModule : IModule
{
}
