// Stand-in for the maker's Brivonor.Logger package, which is not served here:
// only the members that SolreBex and its callers use. Messages go to standard error.
using Microsoft.Extensions.DependencyInjection;

namespace BrivonorLogger;

/// <summary>
/// Writes the messages it is given to standard error.
/// </summary>
public class Logger
{
    public void Error(string message) => Console.Error.WriteLine(message);
}

public static class LoggerServiceCollectionExtensions
{
    /// <summary>
    /// Registers the Logger as a singleton, as AddGoogleAnalytics requires.
    /// </summary>
    public static IServiceCollection AddLogger(this IServiceCollection services) => services.AddSingleton<Logger>();
}
