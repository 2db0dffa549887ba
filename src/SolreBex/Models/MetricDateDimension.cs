/*
 * Pairs one metric with a time granularity for a time series.
 */
namespace SolreBex.Models
{
    public class MetricDateDimension
    {
        public Metric Metric { get; set; }
        public DateDimension Dimension { get; set; }

        /// <summary>
        /// Leaves Metric as Users and Dimension as Hourly, the zero members.
        /// </summary>
        public MetricDateDimension()
        {
        }

        public MetricDateDimension(Metric metric, DateDimension dimension)
        {
            this.Metric = metric;
            this.Dimension = dimension;
        }
    }
}
