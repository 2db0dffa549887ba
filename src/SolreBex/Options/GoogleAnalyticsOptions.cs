/*
 * Required settings for the analytics client: key file path and property id.
 */
using System.ComponentModel.DataAnnotations;

namespace SolreBex.Options;

public class GoogleAnalyticsOptions
{
    [Required] public string? AuthFilePath { get; set; }
    [Required] public string? PropertyId { get; set; }
}
