/*
 * Fetches Google Analytics Data API reports for one configured property and turns them into date
 * and category charts, keeping raw responses in a memory cache to save API calls. Fetch first
 * hands its list of metric and dimension pairs to PreFetch, which requests every pair not yet
 * cached for the same start and end through GetReport and appends the responses to a list shared
 * with GetReport. Each GetBetweenDates overload then builds a one-report request, which GetReport
 * answers from that list when metric, dimension and dates match, and otherwise from the API in
 * chunks. Without an existing key file or a property id there is no client, and the public methods
 * return null or do nothing.
 */
using SolreBex.Extensions;
using SolreBex.Models;
using SolreBex.Options;
using BrivonorLogger;
using Google.Analytics.Data.V1Beta;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Metric = SolreBex.Models.Metric;

namespace SolreBex.Services;

public class GoogleAnalyticsReportManagerGa
{
    /// <summary>
    /// Number of report requests sent per API call; GetReport splits larger batches into chunks of
    /// this size.
    /// </summary>
    private const int MaxBatchSize = 5;

    private readonly IMemoryCache _memoryCache;
    private readonly BetaAnalyticsDataClient? _analyticsClient;
    private readonly Logger _logger;

    /// <summary>
    /// Maps the source half of a "source / medium" value to the label Fetch shows; sources not
    /// listed keep their raw text.
    /// </summary>
    private readonly Dictionary<string, string> _sourceDictionary = new()
    {
        {
            "google",
            "Google"
        },
        {
            "fb",
            "Facebook"
        },
        {
            "ig",
            "Instagram"
        },
        {
            "an",
            "Analytics"
        },
        {
            "(direct)",
            "Direta"
        }
    };
    /// <summary>
    /// Maps the medium half to its label; an empty label makes Fetch drop the medium and its
    /// separator, and both cpc and paid map to the same label.
    /// </summary>
    private readonly Dictionary<string, string> _mediumDictionary = new()
    {
        {
            "referral",
            "Encaminhamento"
        },
        {
            "paid",
            "Paga"
        },
        {
            "organic",
            "Orgânica"
        },
        {
            "cpc",
            "Paga"
        },
        {
            "(none)",
            ""
        },
        {
            "(not set)",
            ""
        },
        {
            "(data not available)",
            ""
        }
    };

    private readonly string _propertyId;
    /// <summary>
    /// Reports already fetched, keyed by start, end, metric name and dimension name. PreFetch
    /// appends to it and stores it in the memory cache, and GetReport searches it before calling
    /// the API.
    /// </summary>
    private IList<CachedReportV2> _cachedReports;

    public GoogleAnalyticsReportManagerGa(IMemoryCache memoryCache, IOptions<GoogleAnalyticsOptions> options, Logger logger)
    {
        // Without the key file the constructor stops here, so no client is created and every field
        // but the two dictionaries stays unset; GetBetweenDates and PreFetch test the client
        // before using the other fields.
        if (!File.Exists(options.Value.AuthFilePath))
        {
            return;
        }

        _memoryCache = memoryCache;
        _logger = logger;

        _propertyId = options.Value.PropertyId;

        // A blank property id also leaves the client null, though the report list is still created
        // below.
        if (!string.IsNullOrWhiteSpace(_propertyId))
        {
            _analyticsClient = GetAnalyticsClient(options.Value.AuthFilePath);
        }
        _cachedReports = [];
    }

    /// <summary>
    /// Returns null when there is no client and an empty chart when the request or parsing throws,
    /// so callers can tell the two apart. The request holds one metric, one date dimension and one
    /// date range, which is the shape GetReport can answer from the cache.
    /// </summary>
    public DateTimeChart? GetBetweenDates(DateTimeOffset start, DateTimeOffset end, Metric metric, DateDimension dimension)
    {
        if (_analyticsClient == null)
        {
            return null;
        }
        try
        {
            // Only the calendar day of start and end is sent; any time of day is dropped.
            DateRange dateRange = new()
            {
                StartDate = start.ToString("yyyy-MM-dd"),
                EndDate = end.ToString("yyyy-MM-dd")
            };

            Google.Protobuf.Collections.RepeatedField<Google.Analytics.Data.V1Beta.Metric> metrics =
            [
                new Google.Analytics.Data.V1Beta.Metric
                {
                    Name = GetMetricsName(metric),
                }
            ];

            Google.Protobuf.Collections.RepeatedField<Dimension> dimensions =
            [
                new Dimension
                {
                    Name = GetDateDimensionsName(dimension)
                }
            ];

            Google.Analytics.Data.V1Beta.RunReportRequest request = new()
            {
                DateRanges = { dateRange },
                Metrics = { metrics },
                Dimensions = { dimensions }
            };

            BatchRunReportsRequest batchRequest = new()
            {
                Property = $"properties/{_propertyId}",
                Requests = { request }
            };

            BatchRunReportsResponse batchResponse = GetReport(batchRequest);

            DateTimeChart chart = new()
            {
                Name = GetMetricsName(metric) + " by " + GetDateDimensionsName(dimension)
            };

            // Only the first report is read, since the request holds exactly one. Each row's
            // dimension value is a compact date string turned into a time by StringToDateTime, and
            // the metric is parsed with the invariant culture so a dot is read as the decimal
            // separator whatever the server culture.
            foreach (Row row in batchResponse.Reports[0].Rows)
            {
                string dimensionValue = row.DimensionValues[0].Value;
                string metricValue = row.MetricValues[0].Value;
                chart.Points.Add(new DateTimePoint
                {
                    X = StringToDateTime(dimensionValue),
                    Y = double.Parse(metricValue, CultureInfo.InvariantCulture)
                });
            }

            // For hourly and daily charts, every step from start to end that has no point gets a
            // zero point, so gaps show as zero. Matching compares exact instants, and filled
            // points are appended after the returned ones rather than sorted in. Example: daily
            // over three days from a local-midnight start, where the API returned only day two,
            // gives day two first, then zeros for days one and three.
            if (dimension is DateDimension.Hourly or DateDimension.Daily)
            {
                DateTimeOffset loopDate = start;
                while (loopDate <= end)
                {
                    if (chart.Points.All(p => p.X != loopDate))
                    {
                        chart.Points.Add(new DateTimePoint
                        {
                            X = loopDate,
                            Y = 0
                        });
                    }

                    loopDate = dimension == DateDimension.Hourly ? loopDate.AddHours(1) : loopDate.AddDays(1);
                }
            }
            return chart;
        }
        catch (Exception)
        {
            return new DateTimeChart();
        }
    }

    /// <summary>
    /// Same request shape as the date overload but with a categorical dimension; rows keep their
    /// raw dimension text as the label, in the order the API returned them.
    /// </summary>
    public CategoryChart? GetBetweenDates(DateTimeOffset start, DateTimeOffset end, Metric metric, CategoricalDimension dimension)
    {
        if (_analyticsClient == null)
        {
            return null;
        }

        try
        {
            DateRange dateRange = new()
            {
                StartDate = start.ToString("yyyy-MM-dd"),
                EndDate = end.ToString("yyyy-MM-dd")
            };

            Google.Protobuf.Collections.RepeatedField<Google.Analytics.Data.V1Beta.Metric> metrics =
            [
                new Google.Analytics.Data.V1Beta.Metric
                {
                    Name = GetMetricsName(metric),
                }
            ];

            Google.Protobuf.Collections.RepeatedField<Dimension> dimensions =
            [
                new Dimension
                {
                    Name = GetCategoricalDimensionsName(dimension)
                }
            ];

            Google.Analytics.Data.V1Beta.RunReportRequest request = new()
            {
                DateRanges = { dateRange },
                Metrics = { metrics },
                Dimensions = { dimensions }
            };

            BatchRunReportsRequest batchRequest = new()
            {
                Property = $"properties/{_propertyId}",
                Requests = { request }
            };

            BatchRunReportsResponse batchResponse = GetReport(batchRequest);

            CategoryChart chart = new()
            {
                Name = GetMetricsName(metric) + " by " + GetCategoricalDimensionsName(dimension)
            };

            foreach (Row row in batchResponse.Reports[0].Rows)
            {
                string dimensionValue = row.DimensionValues[0].Value;
                string metricValue = row.MetricValues[0].Value;
                // A "(not set)" value marks the point as the default category.
                chart.Points.Add(new CategoryPoint
                {
                    X = dimensionValue,
                    Y = double.Parse(metricValue, CultureInfo.InvariantCulture),
                    IsDefault = dimensionValue == "(not set)"
                });
            }

            return chart;
        }
        catch
        {
            return new CategoryChart();
        }
    }

    /// <summary>
    /// Builds the full dashboard result for one range. The two lists name the pairs to warm in the
    /// cache first, so most charts below are served from a few batched calls instead of one call
    /// each: 11 pairs give three API calls of 5, 5 and 1. DeviceCategory and PagePath are not in
    /// the category list, so those two charts are requested on their own.
    /// </summary>
    public FetchResult Fetch(DateTimeOffset start, DateTimeOffset end, DateDimension interval, TimeSpan? cacheTime = null, string? defaultCategoryName = null)
    {
        // An explicit null falls back to the application setting, so callers can omit the label
        // for unnamed categories.
        defaultCategoryName ??= Helpers.Settings.CategoryChartDefaultCategory;
        // ReSharper disable once CollectionNeverUpdated.Local
        List<MetricDateDimension> metricDates = new()
        {
            new MetricDateDimension(Metric.TotalUsers, interval),
            new MetricDateDimension(Metric.ScreenPageViews, interval),
            new MetricDateDimension(Metric.Sessions, interval),
            new MetricDateDimension(Metric.UserEngagementDuration, interval),
            new MetricDateDimension(Metric.BounceRate, interval)
        };

        // ReSharper disable once CollectionNeverUpdated.Local
        List<MetricCategoricalDimension> metricCategories = new()
        {
            new MetricCategoricalDimension(Metric.Sessions, CategoricalDimension.NewVsReturning),
            new MetricCategoricalDimension(Metric.Sessions, CategoricalDimension.Browser),
            new MetricCategoricalDimension(Metric.Sessions, CategoricalDimension.Country),
            new MetricCategoricalDimension(Metric.Sessions, CategoricalDimension.SessionSourcePlatform),
            new MetricCategoricalDimension(Metric.Sessions, CategoricalDimension.SessionSourceMedium),
            new MetricCategoricalDimension(Metric.Sessions, CategoricalDimension.PageTitle)
        };


        // Must run before the chart calls; otherwise each chart below would go to the API
        // separately.
        PreFetch(start, end, metricDates, metricCategories, cacheTime);

        CategoryChart sessionsBySource = GetBetweenDates(start, end, Metric.Sessions, CategoricalDimension.SessionSourceMedium) ?? new CategoryChart();
        // Rewrites each "source / medium" label into display text. A label without the separator
        // becomes the default category name; otherwise both halves are mapped through the
        // dictionaries and any text after a second separator is ignored. Example: "fb / cpc"
        // becomes "Facebook / Paga", and "(direct) / (none)" becomes "Direta" because that medium
        // maps to empty. Labels that map to the same text stay as separate points.
        foreach (CategoryPoint point in sessionsBySource.Points)
        {
            string[] parsedString = point.X.Split(" / ");
            if (parsedString.Length == 1)
            {
                point.X = defaultCategoryName;
                continue;
            }
            string sourceString = parsedString[0];
            string mediumString = parsedString[1];

            sourceString = _sourceDictionary.GetValueOrDefault(sourceString, sourceString);
            mediumString = _mediumDictionary.GetValueOrDefault(mediumString, mediumString);

            point.X = sourceString + (string.IsNullOrEmpty(mediumString) ? "" : " / " + mediumString);
        }

        // Every chart falls back to an empty chart when its call returns null; category charts
        // other than the source chart also pass through DefaultCategory with the chosen name.
        return new FetchResult
        {
            Interval = interval,
            Visits = GetBetweenDates(start, end, Metric.TotalUsers, interval) ?? new DateTimeChart(),
            PageViews = GetBetweenDates(start, end, Metric.ScreenPageViews, interval) ?? new DateTimeChart(),
            Sessions = GetBetweenDates(start, end, Metric.Sessions, interval) ?? new DateTimeChart(),
            UserEngagementDuration = GetBetweenDates(start, end, Metric.UserEngagementDuration, interval) ?? new DateTimeChart(),
            BounceRate = GetBetweenDates(start, end, Metric.BounceRate, interval) ?? new DateTimeChart(),
            SessionsByType = GetBetweenDates(start, end, Metric.Sessions, CategoricalDimension.NewVsReturning)?.DefaultCategory(defaultCategoryName) ?? new CategoryChart(),
            SessionsByBrowser = GetBetweenDates(start, end, Metric.Sessions, CategoricalDimension.Browser)?.DefaultCategory(defaultCategoryName) ?? new CategoryChart(),
            SessionsByDevice = GetBetweenDates(start, end, Metric.Sessions, CategoricalDimension.DeviceCategory)?.DefaultCategory(defaultCategoryName) ?? new CategoryChart(),
            SessionsByCountry = GetBetweenDates(start, end, Metric.Sessions, CategoricalDimension.Country)?.DefaultCategory(defaultCategoryName) ?? new CategoryChart(),
            SessionsByPlatform = GetBetweenDates(start, end, Metric.Sessions, CategoricalDimension.SessionSourcePlatform)?.DefaultCategory(defaultCategoryName) ?? new CategoryChart(),
            SessionsBySource = sessionsBySource,
            SessionsByPageTitle = GetBetweenDates(start, end, Metric.Sessions, CategoricalDimension.PageTitle)?.DefaultCategory(defaultCategoryName) ?? new CategoryChart(),
            SessionsByPagePath = GetBetweenDates(start, end, Metric.Sessions, CategoricalDimension.PagePath)?.DefaultCategory(defaultCategoryName) ?? new CategoryChart()
        };
    }

    /// <summary>
    /// Fetches every metric and dimension pair not yet cached for exactly this start and end, and
    /// adds the responses to the shared list. Errors are logged, not thrown, so a failed warm-up
    /// only means later calls go to the API.
    /// </summary>
    public void PreFetch(DateTimeOffset start, DateTimeOffset end, List<MetricDateDimension>? metricDateDimension, List<MetricCategoricalDimension>? metricCategoricalDimension, TimeSpan? cacheTime = null)
    {
        if (_analyticsClient == null)
        {
            return;
        }
        // Cached reports live 30 minutes unless the caller sets a time; null lists count as empty.
        cacheTime ??= TimeSpan.FromMinutes(30);
        metricDateDimension ??= [];
        metricCategoricalDimension ??= [];

        // Pairs are compared by the names sent to the API, the same strings CachedReportV2 stores.
        List<Tuple<string, string>> report = metricDateDimension.Select(m => new Tuple<string, string>(m.Metric.NameForGoogle(), m.Dimension.NameForGoogle()))
            .ToList();
        report.AddRange(metricCategoricalDimension.Select(m => new Tuple<string, string>(m.Metric.NameForGoogle(), m.Dimension.NameForGoogle())).ToList());

        // The memory cache is read only while the local list is empty; when the key is missing the
        // out value is null, hence the fallback to a new list.
        if (_cachedReports.Count == 0)
        {
            _memoryCache.TryGetValue("_GoogleAnalyticsCachedReports", out _cachedReports!);
            _cachedReports ??= [];
        }

        // Drops each pair already cached for the same start and end, one cached report at a time.
        // Example: asking for metric M by dimensions A and B when only M by A is cached for that
        // range leaves just M by B. Different ranges never match, even if they overlap.
        report = _cachedReports.Where(cr => cr.StartDate == start && cr.EndDate == end).Aggregate(report, (current, cr) => current.Where(md => md.Item1 != cr.Metric || md.Item2 != cr.Dimension).ToList());

        // Nothing left to fetch means no API call and no cache write.
        if (!report.Any())
        {
            return;
        }

        try
        {
            BatchRunReportsRequest request = new()
            {
                Property = $"properties/{_propertyId}"
            };

            foreach ((string metric, string dimension) in report)
            {
                // One sub-request per pair, in the order of the pair list, which the index mapping
                // below depends on.
                Google.Analytics.Data.V1Beta.RunReportRequest r = new()
                {
                    Property = $"properties/{_propertyId}",
                    DateRanges =
                    {
                        new DateRange
                        {
                            StartDate = start.ToString("yyyy-MM-dd"),
                            EndDate = end.ToString("yyyy-MM-dd"),
                        },
                    },
                    Dimensions =
                    {
                        new Dimension
                        {
                            Name = dimension
                        }
                    },
                    Metrics =
                    {
                        new Google.Analytics.Data.V1Beta.Metric
                        {
                            Name = metric
                        }
                    }
                };
                request.Requests.Add(r);
            }

            // GetReport splits this into chunks and returns the responses in request order; with a
            // single remaining pair it first checks the list, which the filter above has already
            // ruled out.
            BatchRunReportsResponse response = GetReport(request);


            List<string> metricsList = report.Select(e => e.Item1).ToList();
            List<string> dimensionsList = report.Select(e => e.Item2).ToList();

            // The i-th response belongs to the i-th pair, so metric and dimension names are taken
            // by position.
            foreach ((RunReportResponse reportResponse, int i) in response.Reports.WithIndex())
            {
                _cachedReports.Add(new CachedReportV2
                {
                    StartDate = start,
                    EndDate = end,
                    Dimension = dimensionsList[i],
                    Metric = metricsList[i],
                    Report = reportResponse
                });
            }

            // The whole list is written back under one key, so each write restarts the expiry for
            // every entry in it.
            MemoryCacheEntryOptions cacheEntryOptions = new MemoryCacheEntryOptions().SetAbsoluteExpiration(cacheTime.Value);
            _memoryCache.Set("_GoogleAnalyticsCachedReports", _cachedReports, cacheEntryOptions);
        }
        catch (Exception ex)
        {
            _logger.Error("Google Analytics: Erro PreFetch\n" + ex);
        }
    }

    /// <summary>
    /// Turns a compact API date value into a time by inserting separators from right to left, so
    /// earlier insert positions are not shifted. By length: 4 "YYYY" gives January 1, 6 "YYYYMM"
    /// the first of the month, 8 "YYYYMMDD" that day, and 10 "YYYYMMDDHH" becomes "YYYY-MM-DD
    /// HH:00:00". Any other length gives today's local midnight. Parsing uses the current culture
    /// and the result takes the local offset.
    /// </summary>
    private static DateTimeOffset StringToDateTime([NotNull] string dateString)
    {
        return dateString.Length switch
        {
            4 => new DateTimeOffset(DateTime.Parse(dateString + "-01-01")),
            6 => new DateTimeOffset(DateTime.Parse(dateString.Insert(4, "-") + "-01")),
            8 => new DateTimeOffset(DateTime.Parse(dateString.Insert(6, "-").Insert(4, "-"))),
            10 => new DateTimeOffset(DateTime.Parse((dateString + ":00:00").Insert(8, " ").Insert(6, "-").Insert(4, "-"))),
            _ => DateTimeOffset.Now.Date
        };
    }

    /// <summary>
    /// Returns the cached report for a single one-metric, one-dimension request when one matches;
    /// otherwise sends every sub-request to the API and concatenates the responses in request
    /// order.
    /// </summary>
    private BatchRunReportsResponse? GetReport(BatchRunReportsRequest getReportsRequest)
    {
        if (_analyticsClient == null)
        {
            return null;
        }
        // First, try to get the report from cache
        if (getReportsRequest.Requests.Count == 1 && getReportsRequest.Requests[0].Dimensions.Count == 1 && getReportsRequest.Requests[0].Metrics.Count == 1 && getReportsRequest.Requests[0].DateRanges.Count <= 1)
        {
            RunReportRequest request = getReportsRequest.Requests[0];
            foreach (CachedReportV2 cachedReport in _cachedReports)
            {
                // Request dates are day strings, so they are parsed back to local midnight and
                // compared as instants with the cached start and end; a request with no date range
                // matches any cached dates.
                bool dateRangeEquals = request.DateRanges.Count == 0 || cachedReport.StartDate == DateTime.Parse(request.DateRanges[0].StartDate) && cachedReport.EndDate == DateTime.Parse(request.DateRanges[0].EndDate);
                bool dimensionEquals = request.Dimensions[0].Name == cachedReport.Dimension;
                bool metricEquals = request.Metrics[0].Name == cachedReport.Metric;

                if (dateRangeEquals && dimensionEquals && metricEquals)
                {
                    // The first matching entry wins.
                    return new BatchRunReportsResponse
                    {
                        Reports = { cachedReport.Report }
                    };
                }
            }
        }
        // If it fails, get the report from the server
        Google.Protobuf.Collections.RepeatedField<RunReportResponse> batchList = [];

        // Looping in batches of 5 as we can't send all reports
        // together in one request due to API limits
        for (int i = 0; i < getReportsRequest.Requests.Count; i += MaxBatchSize)
        {
            // Example: 11 requests give chunks of 5, 5 and 1, so three API calls.
            RunReportRequest[] currentBatch = getReportsRequest.Requests.Skip(i).Take(MaxBatchSize).ToArray();

            // Each chunk is sent under the configured property, whatever property the incoming
            // request names.
            BatchRunReportsRequest batchRunReportsRequest = new()
            {
                Property = $"properties/{_propertyId}",
                Requests = { currentBatch }
            };

            BatchRunReportsResponse response = _analyticsClient.BatchRunReports(batchRunReportsRequest);
            batchList.AddRange(response.Reports);
        }

        return new BatchRunReportsResponse
        {
            Reports = { batchList }
        };
    }

    /// <summary>
    /// A null metric or dimension yields a null name; these three wrappers only forward to
    /// NameForGoogle.
    /// </summary>
    private static string? GetMetricsName(Metric? metric)
    {
        return metric?.NameForGoogle();
    }

    private static string? GetDateDimensionsName(DateDimension? dimension)
    {
        return dimension?.NameForGoogle();
    }

    private static string? GetCategoricalDimensionsName(CategoricalDimension? dimension)
    {
        return dimension?.NameForGoogle();
    }

    /**
     * Create analytics service object.
     * @return analytics service object.
     */
    private static BetaAnalyticsDataClient GetAnalyticsClient(string keyFileName)
    {
        // An existing GOOGLE_APPLICATION_CREDENTIALS value wins over the configured path. The
        // variable is set for the whole process, and Create reads it through application default
        // credentials.
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GOOGLE_APPLICATION_CREDENTIALS")))
        {
            Environment.SetEnvironmentVariable("GOOGLE_APPLICATION_CREDENTIALS", keyFileName);
        }

        return BetaAnalyticsDataClient.Create();
    }
}

/// <summary>
/// One cached API response, matched by exact start and end instants and by the metric and dimension
/// names sent to the API.
/// </summary>
internal class CachedReportV2
{
    public DateTimeOffset StartDate { get; set; }
    public DateTimeOffset EndDate { get; set; }
    public string Dimension { get; set; } = null!;
    public string Metric { get; set; } = null!;
    public RunReportResponse Report { get; set; } = null!;
}
