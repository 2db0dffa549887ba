/*
 * Drives GoogleAnalyticsReportManagerGa through dependency injection as a host application does,
 * against a client that computes its reports from a CSV of hits. Each test writes its rows with
 * UseHits into its own temporary file and points GA_STANDIN_HITS at it. It then builds a fresh
 * manager with Manager and checks the charts that come back. xUnit creates a new instance for each
 * test, so each test gets its own file, which Dispose deletes.
 */
using System.Globalization;
using BrivonorLogger;
using Microsoft.Extensions.DependencyInjection;
using SolreBex.Extensions;
using SolreBex.Models;
using SolreBex.Services;
using Xunit;

namespace SolreBex.Tests;

/// <summary>
/// The jobs of the library, run as a caller joins it, on the stand-in client computing from a hits CSV.
/// GA_STANDIN_HITS is process-wide: the tests stay in this one class, so they never run in parallel.
/// </summary>
public class GoogleAnalyticsReportManagerGaTests : IDisposable
{
    /// <summary>
    /// The client reads the first four columns as hit data and every later column as a dimension,
    /// so the rows given to UseHits must keep this column order.
    /// </summary>
    private const string Header = "dateHour,userId,sessionId,engagementSeconds,browser,country,deviceCategory,pageTitle,pagePath,newVsReturning,sessionSourceMedium,sessionSourcePlatform";

    /// <summary>
    /// A string with no offset parses at local midnight with the local offset, so the expected X
    /// values are local times.
    /// </summary>
    private static readonly DateTimeOffset December1 = DateTimeOffset.Parse("2026-12-01");
    private static readonly DateTimeOffset December3 = DateTimeOffset.Parse("2026-12-03");

    /// <summary>
    /// GetTempFileName already creates the file empty, and every test rewrites it through UseHits.
    /// </summary>
    private readonly string _hitsFile = Path.GetTempFileName();

    public void Dispose() => File.Delete(_hitsFile);

    [Fact]
    public void AddGoogleAnalytics_RegistersManager_AndRequiresLogger()
    {
        Assert.NotNull(Manager());
        // AddGoogleAnalytics fails at registration, not at resolution, when no Logger has been
        // added first.
        Assert.Throws<InvalidOperationException>(() => new ServiceCollection().AddGoogleAnalytics(_ => { }));
    }

    [Fact]
    public void GetBetweenDates_Daily_GivesSessionsPerDay_AndZeroForDayWithoutHits()
    {
        // Dec 1 has sessions s1 and s2 and Dec 3 has s3. The Dec 4 hit falls outside the range,
        // and Dec 2 has no hits but must still appear as 0.
        UseHits(
            "2026120109,u1,s1,5,Chrome,Brazil,desktop,Home,/,new,google / organic,Manual",
            "2026120110,u2,s2,5,Chrome,Brazil,desktop,Home,/,new,google / organic,Manual",
            "2026120312,u1,s3,5,Chrome,Brazil,desktop,Home,/,new,google / organic,Manual",
            "2026120409,u1,s4,5,Chrome,Brazil,desktop,Home,/,new,google / organic,Manual");

        DateTimeChart chart = Manager().GetBetweenDates(December1, December3, Metric.Sessions, DateDimension.Daily)!;

        Assert.Equal("sessions by date", chart.Name);
        Assert.Equal(
            new[] { (December1, 2.0), (December1.AddDays(1), 0.0), (December3, 1.0) },
            chart.Points.OrderBy(p => p.X).Select(p => (p.X, p.Y)));
    }

    [Fact]
    public void GetBetweenDates_Hourly_And_Monthly_GiveTheirPoints()
    {
        // The hourly range Dec 1 00:00 to 02:00 sees only s2 and s3, both at hour 01, giving 0, 2,
        // 0. The monthly range from Nov 1 gives Nov 1 (s1) and Dec 2.
        UseHits(
            "2026113009,u1,s1,5,Chrome,Brazil,desktop,Home,/,new,google / organic,Manual",
            "2026120101,u1,s2,5,Chrome,Brazil,desktop,Home,/,new,google / organic,Manual",
            "2026120101,u2,s3,5,Chrome,Brazil,desktop,Home,/,new,google / organic,Manual");
        GoogleAnalyticsReportManagerGa manager = Manager();

        DateTimeChart hourly = manager.GetBetweenDates(December1, December1.AddHours(2), Metric.Sessions, DateDimension.Hourly)!;
        DateTimeChart monthly = manager.GetBetweenDates(December1.AddMonths(-1), December1, Metric.Sessions, DateDimension.Monthly)!;

        Assert.Equal(
            new[] { (December1, 0.0), (December1.AddHours(1), 2.0), (December1.AddHours(2), 0.0) },
            hourly.Points.OrderBy(p => p.X).Select(p => (p.X, p.Y)));
        Assert.Equal(
            new[] { (December1.AddMonths(-1), 1.0), (December1, 2.0) },
            monthly.Points.OrderBy(p => p.X).Select(p => (p.X, p.Y)));
    }

    [Fact]
    public void GetBetweenDates_Categorical_MarksEmptyValueAsDefault()
    {
        UseHits(
            "2026120109,u1,s1,5,Chrome,Brazil,desktop,Home,/,new,google / organic,Manual",
            "2026120110,u2,s2,5,Chrome,Brazil,desktop,Home,/,new,google / organic,Manual",
            "2026120111,u3,s3,5,Chrome,,desktop,Home,/,new,google / organic,Manual");

        CategoryChart chart = Manager().GetBetweenDates(December1, December1, Metric.Sessions, CategoricalDimension.Country)!;

        // The empty country cell is read as "(not set)", which the manager marks as the default
        // point. Points are compared in the chart's own order, not sorted.
        Assert.Equal(
            new[] { ("Brazil", 2.0, false), ("(not set)", 1.0, true) },
            chart.Points.Select(p => (p.X, p.Y, p.IsDefault)));
    }

    [Fact]
    public void GetBetweenDates_ReportRefusedByApi_GivesEmptyChart()
    {
        UseHits("2026120109,u1,s1,5,Chrome,Brazil,desktop,Home,/,new,google / organic,Manual");

        // The client refuses the field that Metric.PageViews asks for. The manager returns an
        // empty chart with a null Name rather than throwing.
        DateTimeChart chart = Manager().GetBetweenDates(December1, December1, Metric.PageViews, DateDimension.Daily)!;

        Assert.Null(chart.Name);
        Assert.Empty(chart.Points);
    }

    [Fact]
    public void PreFetch_MoreThanOneBatch_ServesAllReportsFromCache()
    {
        UseHits(
            "2026120109,u1,s1,5,Chrome,Brazil,desktop,Home,/,new,google / organic,Manual",
            "2026120209,u2,s2,20,Safari,Portugal,mobile,Blog,/blog,returning,fb / referral,Manual",
            "2026120215,u2,s3,7,Safari,Portugal,mobile,Blog,/blog,returning,fb / referral,Manual");
        GoogleAnalyticsReportManagerGa manager = Manager();
        DateTimeOffset end = December1.AddDays(1);
        // Six reports exceed the five that the client takes per batch, so PreFetch must send more
        // than one batch.
        List<MetricDateDimension> dateReports =
        [
            new(Metric.Sessions, DateDimension.Daily),
            new(Metric.TotalUsers, DateDimension.Daily),
            new(Metric.UserEngagementDuration, DateDimension.Daily)
        ];
        List<MetricCategoricalDimension> categoryReports =
        [
            new(Metric.Sessions, CategoricalDimension.Browser),
            new(Metric.Sessions, CategoricalDimension.Country),
            new(Metric.ScreenPageViews, CategoricalDimension.PagePath)
        ];

        manager.PreFetch(December1, end, dateReports, categoryReports);
        // After PreFetch the hits file holds only the header, so any report asked of the client
        // now would have no rows. The expected values can only come from the cache.
        UseHits();

        // Traced: sessions give Dec 1 s1 = 1 and Dec 2 s2 and s3 = 2. Users give u1 and u2, 1
        // each. Engagement gives 5, then 20 + 7 = 27.
        Assert.Equal(
            new[] { "1 2", "1 1", "5 27", "Chrome Safari", "Brazil Portugal", "/ /blog" },
            dateReports.Select(r => string.Join(' ', manager.GetBetweenDates(December1, end, r.Metric, r.Dimension)!.Points.OrderBy(p => p.X).Select(p => p.Y)))
                .Concat(categoryReports.Select(r => string.Join(' ', manager.GetBetweenDates(December1, end, r.Metric, r.Dimension)!.Points.Select(p => p.X)))));
    }

    [Fact]
    public void Fetch_TranslatesSources_AndRenamesDefaultCategory()
    {
        // Reads hits.csv from the working directory instead of a file written by UseHits.
        Environment.SetEnvironmentVariable("GA_STANDIN_HITS", "hits.csv");
        CultureInfo culture = CultureInfo.CurrentCulture;
        // Under pt-BR the manager gives source labels in Portuguese. CurrentCulture is put back in
        // finally so later tests on this thread keep the old culture.
        CultureInfo.CurrentCulture = new CultureInfo("pt-BR");

        FetchResult result;
        try
        {
            result = Manager().Fetch(December1, December1.AddDays(6), DateDimension.Daily, defaultCategoryName: "Outros");
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }

        // The Dec 1 to Dec 7 range gives 7 daily points, and bounce rate is the share of sessions
        // not engaged, so it stays within 0 to 1.
        Assert.Equal(7, result.Sessions!.Points.Count);
        Assert.All(result.BounceRate!.Points, p => Assert.InRange(p.Y, 0, 1));
        Assert.Contains(result.SessionsBySource!.Points, p => p.X == "Google / Orgânica");
        Assert.Contains(result.SessionsBySource.Points, p => p.X == "Direta");
        Assert.Contains(result.SessionsBySource.Points, p => p.X == "Outros");
        Assert.Contains(result.SessionsByCountry!.Points, p => p.X == "Outros" && p.IsDefault);
    }

    [Fact]
    public void MaxCategories_GroupsTheRestIntoDefault_AndAsPercentagesGivesShares()
    {
        // Sessions by browser: Chrome 3, then Safari, Firefox and "(not set)" 1 each.
        UseHits(
            "2026120109,u1,s1,5,Chrome,Brazil,desktop,Home,/,new,google / organic,Manual",
            "2026120109,u2,s2,5,Chrome,Brazil,desktop,Home,/,new,google / organic,Manual",
            "2026120109,u3,s3,5,Chrome,Brazil,desktop,Home,/,new,google / organic,Manual",
            "2026120109,u4,s4,5,Safari,Brazil,desktop,Home,/,new,google / organic,Manual",
            "2026120109,u5,s5,5,Firefox,Brazil,desktop,Home,/,new,google / organic,Manual",
            "2026120109,u6,s6,5,,Brazil,desktop,Home,/,new,google / organic,Manual");

        CategoryChart chart = Manager().GetBetweenDates(December1, December1, Metric.Sessions, CategoricalDimension.Browser)!
            .MaxCategories(2, "Other")
            .AsPercentages();

        // MaxCategories(2, "Other") keeps Chrome and folds the other three into "Other" = 3.
        // AsPercentages then divides each value by the total of 6, giving 0.5 and 0.5.
        Assert.Equal(
            new[] { ("Chrome", 0.5, false), ("Other", 0.5, true) },
            chart.Points.Select(p => (p.X, p.Y, p.IsDefault)));
    }

    [Fact]
    public void WithoutAuthFile_HasNoClient()
    {
        // The auth path names no file. Single-chart calls then give null, while Fetch still gives
        // a result whose charts are present but empty.
        GoogleAnalyticsReportManagerGa manager = Manager("missing.json");

        Assert.Null(manager.GetBetweenDates(December1, December3, Metric.Sessions, DateDimension.Daily));
        Assert.Null(manager.GetBetweenDates(December1, December3, Metric.Sessions, CategoricalDimension.Country));
        FetchResult result = manager.Fetch(December1, December3, DateDimension.Daily);
        Assert.Empty(result.Sessions!.Points);
        Assert.Empty(result.SessionsBySource!.Points);
    }

    private void UseHits(params string[] rows)
    {
        // With no rows the file holds only the header, so every report computed from it has no
        // rows.
        File.WriteAllLines(_hitsFile, rows.Prepend(Header));
        Environment.SetEnvironmentVariable("GA_STANDIN_HITS", _hitsFile);
    }

    /// <summary>
    /// Builds a new provider on each call, so no cache carries from one manager to the next. Tests
    /// that depend on the cache keep and reuse a single manager.
    /// </summary>
    private static GoogleAnalyticsReportManagerGa Manager(string authFile = "credentials.json")
        => new ServiceCollection()
            .AddLogger()
            .AddGoogleAnalytics(options =>
            {
                options.AuthFilePath = authFile;
                options.PropertyId = "123456";
            })
            .BuildServiceProvider()
            .CreateScope()
            .ServiceProvider
            .GetRequiredService<GoogleAnalyticsReportManagerGa>();
}
