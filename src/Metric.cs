using System.ComponentModel.DataAnnotations;

namespace SolreBex.Models
{
    /// <summary>
    /// For more metrics, see:
    /// https://www.shopify.com/partners/blog/google-analytics-4-official-metrics-list
    /// </summary>
    public enum Metric
    {
        // Documentation about the BounceRate metric:
        // "Bounces" metric shows the number of sessions that consisted of a single hit.
        // Google Analytics defines "bounce rate" is a percentage of users who only viewed your home page and did nothing else, meaning they did not go to any other pages or events during their visit.
        [Display(Name = "ga:users")]
        Users,

        [Display(Name = "ga:newUsers")]
        NewUsers,

        [Display(Name = "ga:bounces")]
        Bounces,

        [Display(Name = "ga:bounceRate")]
        BounceRate,

        [Display(Name = "ga:sessions")]
        Sessions,

        /// <summary>
        /// This member name differs from its Display name. Only the Display name matters for the
        /// metric string.
        /// </summary>
        [Display(Name = "ga:sessionsPerUser")]
        SessionsDividedByUsers,

        [Display(Name = "ga:pageviews")]
        PageViews,

        [Display(Name = "ga:uniquePageviews")]
        UniquePageViews,

        [Display(Name = "ga:avgTimeOnPage")]
        AvgTimeOnPage,

        [Display(Name = "ga:organicSearches")]
        OrganicSearches,

        [Display(Name = "ga:avgPageLoadTime")]
        AvgPageLoadTime,

        [Display(Name = "ga:avgPageDownloadTime")]
        AvgPageDownloadTime,

        [Display(Name = "ga:avgServerResponseTime")]
        AvgServerResponseTime,

        [Display(Name = "ga:avgDomContentLoadedTime")]
        AvgDomContentLoadedTime,


        [Display(Name = "ga:screenPageViews")]
        ScreenPageViews,

        [Display(Name = "ga:userEngagementDuration")]
        UserEngagementDuration,

        /// <summary>
        /// Values are implicit and sequential, so inserting a member renumbers every later one. Add
        /// new members at the end if numeric values are stored.
        /// </summary>
        [Display(Name = "ga:totalUsers")]
        TotalUsers,
    }
}
