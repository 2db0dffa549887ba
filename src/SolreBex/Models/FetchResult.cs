/*
 * Gathers the charts from one fetch: time series charts and category charts of session breakdowns.
 */
using System.Linq.Expressions;

namespace SolreBex.Models
{
    public class FetchResult
    {
        /// <summary>
        /// Interval is the granularity of the time series charts, from Hourly to Yearly.
        /// </summary>
        public DateDimension Interval { get; set; }

        /// <summary>
        /// Every chart property is nullable and stays null until assigned, so readers must check
        /// each one before use.
        /// </summary>
        public DateTimeChart? Visits { get; set; }
        public DateTimeChart? PageViews { get; set; }
        public DateTimeChart? Sessions { get; set; }
        public DateTimeChart? UserEngagementDuration { get; set; }
        public DateTimeChart? BounceRate { get; set; }

        public CategoryChart? SessionsByType { get; set; }
        public CategoryChart? SessionsByBrowser { get; set; }
        public CategoryChart? SessionsByDevice { get; set; }
        public CategoryChart? SessionsByCountry { get; set; }
        public CategoryChart? SessionsByPlatform { get; set; }
        public CategoryChart? SessionsBySource { get; set; }
        public CategoryChart? SessionsByPageTitle { get; set; }
        public CategoryChart? SessionsByPagePath { get; set; }
    }
}
