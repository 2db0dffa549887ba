/*
 * Lists the time granularities for a report, each carrying the "ga:" time dimension in its Display
 * name.
 */
using System.ComponentModel.DataAnnotations;

namespace SolreBex.Models
{
    public enum DateDimension
    {
        // Time
        [Display(Name = "ga:dateHour")]
        Hourly,

        [Display(Name = "ga:date")]
        Daily,

        [Display(Name = "ga:yearMonth")]
        Monthly,

        [Display(Name = "ga:year")]
        Yearly,
    }
}
