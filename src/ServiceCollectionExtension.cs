/*
 * Registers the analytics report manager for dependency injection. It adds a memory cache only
 * when none is registered yet. It throws when no Logger is registered, so the logger must be added
 * earlier in the chain.
 */
using System;
using System.Linq;
using SolreBex.Options;
using BrivonorLogger;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Caching.Memory;
using SolreBex.Services;

namespace SolreBex.Extensions;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// The Brivonor.Logger service is required as a prerequisite.
    /// Example:
    /// services.AddLogger().AddGoogleAnalytics(options =>
    /// {
    ///     options.MetricsDimensionStorage.Add((Metric.Users | Metric.NewUsers, DateDimension.Daily, CategoricalDimension.DeviceCategory));
    /// });
    /// </summary>
    public static IServiceCollection AddGoogleAnalytics(
        this IServiceCollection services,
        Action<GoogleAnalyticsOptions> configureOptions)
    {
        if (services.All(s => s.ServiceType != typeof(IMemoryCache)))
            services.AddMemoryCache();

        // Only registrations made before this call are checked, so adding the logger later still
        // throws.
        if (services.All(s => s.ServiceType != typeof(Logger)))
            throw new InvalidOperationException("Brivonor Logger service is required");

        // The delegate is not run here; it runs when the options are first resolved.
        services.AddOptions<GoogleAnalyticsOptions>().Configure(configureOptions);
        // One manager instance is created per scope.
        services.AddScoped<GoogleAnalyticsReportManagerGa>();
        return services;
    }
}
