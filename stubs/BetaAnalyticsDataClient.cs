// Stand-in for Google's BetaAnalyticsDataClient and the Analytics Data API server behind it,
// which are not served or reachable here: only the members that SolreBex calls.
// Each BatchRunReports call computes its reports for real from the page views recorded in the
// CSV file named by the environment variable GA_STANDIN_HITS. Credentials are not checked:
// sign-in is not rebuilt.
using System.Globalization;
using Grpc.Core;
using Hit = System.Collections.Generic.Dictionary<string, string>;

namespace Google.Analytics.Data.V1Beta;

public class BetaAnalyticsDataClient
{
    private const int MaxRequestsPerBatch = 5;
    private const string NotSet = "(not set)";

    /// <summary>
    /// The date dimensions, each the first characters of a hit's dateHour (yyyyMMddHH).
    /// </summary>
    private static readonly Dictionary<string, int> DateDimensionLengths = new()
    {
        { "dateHour", 10 },
        { "date", 8 },
        { "yearMonth", 6 },
        { "year", 4 }
    };

    /// <summary>
    /// The metrics, each computed over a group's hits and the sessions that were engaged.
    /// </summary>
    private static readonly Dictionary<string, Func<List<Hit>, HashSet<string>, double>> Metrics = new()
    {
        { "screenPageViews", (hits, _) => hits.Count },
        { "sessions", (hits, _) => hits.Select(h => h["sessionId"]).Distinct().Count() },
        { "totalUsers", (hits, _) => hits.Select(h => h["userId"]).Distinct().Count() },
        { "userEngagementDuration", (hits, _) => hits.Sum(EngagementSeconds) },
        { "bounceRate", (hits, engaged) => hits.Select(h => h["sessionId"]).Distinct().Average(s => engaged.Contains(s) ? 0.0 : 1.0) }
    };

    public static BetaAnalyticsDataClient Create() => new();

    /// <summary>
    /// The Property of the batch and of its requests is ignored here. The real API refuses a
    /// request whose property differs from the batch's.
    /// </summary>
    public BatchRunReportsResponse BatchRunReports(BatchRunReportsRequest request)
    {
        if (request.Requests.Count > MaxRequestsPerBatch)
        {
            throw InvalidArgument($"A batch holds at most {MaxRequestsPerBatch} requests, not {request.Requests.Count}.");
        }

        string path = Environment.GetEnvironmentVariable("GA_STANDIN_HITS")
            ?? throw new InvalidOperationException("GA_STANDIN_HITS names no hits file.");
        string[][] lines = File.ReadLines(path).Where(l => l.Length > 0).Select(l => l.Split(',')).ToArray();
        string[] columns = lines[0];
        List<Hit> hits = lines.Skip(1)
            .Select(cells => columns.Select((column, i) => (column, value: i < cells.Length && cells[i] != "" ? cells[i] : NotSet))
                .ToDictionary(c => c.column, c => c.value))
            .ToList();

        // A session is engaged with 2 or more page views, or more than 10 seconds of engagement.
        HashSet<string> engaged = hits.GroupBy(h => h["sessionId"])
            .Where(session => session.Count() >= 2 || session.Sum(EngagementSeconds) > 10)
            .Select(session => session.Key)
            .ToHashSet();

        // Only columns from the fifth on count as dimensions: the first four are the fixed hit
        // fields.
        HashSet<string> dimensionColumns = columns.Skip(4).ToHashSet();
        BatchRunReportsResponse response = new();
        response.Reports.Add(request.Requests.Select(r => RunReport(r, dimensionColumns, hits, engaged)).ToList());
        return response;
    }

    private static RunReportResponse RunReport(RunReportRequest request, HashSet<string> dimensionColumns, List<Hit> hits, HashSet<string> engaged)
    {
        List<string> dimensions = request.Dimensions.Select(d => d.Name).ToList();
        List<string> metrics = request.Metrics.Select(m => m.Name).ToList();
        string? unknown = dimensions.FirstOrDefault(d => !DateDimensionLengths.ContainsKey(d) && !dimensionColumns.Contains(d))
            ?? metrics.FirstOrDefault(m => !Metrics.ContainsKey(m));
        if (unknown != null)
        {
            throw InvalidArgument($"Field {unknown} is not a valid dimension or metric.");
        }

        RunReportResponse response = new();
        IEnumerable<IGrouping<string, Hit>> groups = hits
            .Where(h => request.DateRanges.Any(range => InRange(h["dateHour"][..8], range)))
            .GroupBy(h => string.Join('\n', dimensions.Select(d => DimensionValueOf(h, d))));
        foreach (IGrouping<string, Hit> group in groups)
        {
            List<Hit> groupHits = group.ToList();
            Row row = new();
            row.DimensionValues.Add(dimensions.Select(d => new DimensionValue { Value = DimensionValueOf(groupHits[0], d) }));
            row.MetricValues.Add(metrics.Select(m => new MetricValue { Value = Metrics[m](groupHits, engaged).ToString(CultureInfo.InvariantCulture) }));
            response.Rows.Add(row);
        }
        return response;
    }

    private static bool InRange(string day, DateRange range)
        => string.CompareOrdinal(day, range.StartDate.Replace("-", "")) >= 0 && string.CompareOrdinal(day, range.EndDate.Replace("-", "")) <= 0;

    private static string DimensionValueOf(Hit hit, string dimension)
        => DateDimensionLengths.TryGetValue(dimension, out int length) ? hit["dateHour"][..length] : hit[dimension];

    private static double EngagementSeconds(Hit hit) => double.Parse(hit["engagementSeconds"], CultureInfo.InvariantCulture);

    private static RpcException InvalidArgument(string message) => new(new Status(StatusCode.InvalidArgument, message));
}
