/*
 * Pairs one metric with one categorical dimension, to break that metric down by category.
 */
namespace SolreBex.Models
{
    public class MetricCategoricalDimension
    {
        public Metric Metric { get; set; }
        public CategoricalDimension Dimension { get; set; }

        /// <summary>
        /// Leaves both properties at their zero members, Users and UserType.
        /// </summary>
        public MetricCategoricalDimension()
        {
        }

        public MetricCategoricalDimension(Metric metric, CategoricalDimension dimension)
        {
            this.Metric = metric;
            this.Dimension = dimension;
        }
    }
}
