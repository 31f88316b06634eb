/*
 * Registers the three localization services with TryAdd, so any registration made earlier is kept.
 * The connector table is a singleton read once per container. The per-type and flat services are
 * scoped, so their files are read again in each scope.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace lanleRa.ConnectorLib.Localization;

public static class LocalizationServiceCollectionExtensions
{
    public static IServiceCollection AddConnectorLocalization(this IServiceCollection services)
    {
        services.TryAddSingleton<IConnectorLocalizationService, ConnectorLocalizationService>();
        services.TryAddScoped(typeof(ILocalizationService<>), typeof(JsonFileLocalizationService<>));
        services.TryAddScoped<ILocalizationService, FlatFileLocalizationService>();
        return services;
    }
}
