using Microsoft.Extensions.DependencyInjection;

namespace Softphone.Shared.Services.Codecs;

/// <summary>
/// DI registration for the codec registry.
/// </summary>
public static class CodecRegistryServiceCollectionExtensions
{
    public static IServiceCollection AddCodecRegistry(this IServiceCollection services)
    {
        // Singleton: the codec list is built and logged once per container.
        services.AddSingleton<ICodecRegistry, CodecRegistry>();
        return services;
    }
}
