// The library's one short example: the host application's part, and no more.
// Arguments: key file, property id, start date, end date (yyyy-MM-dd).
using System.Reflection;
using BrivonorLogger;
using Microsoft.Extensions.DependencyInjection;
using SolreBex.Extensions;
using SolreBex.Models;
using SolreBex.Services;

using ServiceProvider provider = new ServiceCollection()
    .AddLogger()
    .AddGoogleAnalytics(options =>
    {
        options.AuthFilePath = args[0];
        options.PropertyId = args[1];
    })
    .BuildServiceProvider();

using IServiceScope scope = provider.CreateScope();
GoogleAnalyticsReportManagerGa manager = scope.ServiceProvider.GetRequiredService<GoogleAnalyticsReportManagerGa>();
FetchResult result = manager.Fetch(DateTimeOffset.Parse(args[2]), DateTimeOffset.Parse(args[3]), DateDimension.Daily);

// Walks FetchResult's public properties by reflection and prints each one by the runtime type of
// its value. GetProperties gives no fixed order, so the output order can vary.
foreach (PropertyInfo property in typeof(FetchResult).GetProperties())
{
    switch (property.GetValue(result))
    {
        case DateTimeChart chart:
            Console.WriteLine($"{property.Name} ({chart.Name})");
            // Date points are sorted by X first, so days print in calendar order whatever order
            // the chart holds them in.
            foreach (DateTimePoint point in chart.Points.OrderBy(p => p.X))
            {
                Console.WriteLine($"  {point.X:yyyy-MM-dd}: {point.Y}");
            }
            break;
        case CategoryChart chart:
            Print($"{property.Name} ({chart.Name})", chart);
            break;
        // Catches every other value, null included, because the type patterns above never match
        // null; interpolation prints null as an empty string.
        case var value:
            Console.WriteLine($"{property.Name}: {value}");
            break;
    }
}

// Cuts the country chart to three categories, then turns its values into shares of their total.
Print("SessionsByCountry, top 3 as shares", result.SessionsByCountry!.MaxCategories(3).AsPercentages());

// Prints category points in the chart's own order, unsorted.
static void Print(string title, CategoryChart chart)
{
    Console.WriteLine(title);
    foreach (CategoryPoint point in chart.Points)
    {
        Console.WriteLine($"  {point.X}: {point.Y}");
    }
}
