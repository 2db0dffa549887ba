using SolreBex.Options;
using SolreBex.Services;
using Microsoft.Extensions.DependencyInjection;

namespace SolreBex.Extensions;

public static class GoogleAnalyticsReportManagerGaExtensions
{
    public static IServiceCollection AddGoogleAnalytics(this IServiceCollection services, Action<GoogleAnalyticsOptions> configureOptions)
    {
        services.AddOptions<GoogleAnalyticsOptions>().Configure(configureOptions);
        services.AddScoped<GoogleAnalyticsReportManagerGa>();
        return services;
    }
}
