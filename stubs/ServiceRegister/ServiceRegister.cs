// Stand-in for the service registration library: module marker, [SingletonService], and the call
// a host makes to load a module's services.
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;

namespace ServiceRegister;

/// <summary>
/// Marks an assembly as a module whose services a host loads.
/// </summary>
public interface IModule
{
}

/// <summary>
/// Registers the class as a singleton for the interfaces it implements when its module is loaded.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class SingletonServiceAttribute : Attribute
{
    /// <summary>
    /// Initializes the attribute; the stand-in loads every module into the host's one container,
    /// so whether the service is shared beyond its module changes nothing here.
    /// </summary>
    public SingletonServiceAttribute(bool isGlobal)
    {
    }
}

/// <summary>
/// Loads modules into a host's services.
/// </summary>
public static class ModuleServiceCollectionExtensions
{
    /// <summary>
    /// Registers every [SingletonService] class of the module's assembly as one singleton that
    /// answers for the class and for each interface it implements.
    /// </summary>
    public static IServiceCollection AddModule<TModule>(this IServiceCollection services) where TModule : IModule
    {
        foreach (var type in typeof(TModule).Assembly.GetTypes()
                     .Where(t => t is { IsClass: true, IsAbstract: false } && t.IsDefined(typeof(SingletonServiceAttribute))))
        {
            services.AddSingleton(type);
            foreach (var contract in type.GetInterfaces())
            {
                services.AddSingleton(contract, provider => provider.GetRequiredService(type));
            }
        }

        return services;
    }
}
