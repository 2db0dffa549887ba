namespace SolreBex.Helpers;

/// <summary>
/// MaxCategories uses this label when no default category name is given.
/// </summary>
static class Settings
{
    /// <summary>
    /// Aka "(other)" - The default category is a category that captures values that came back without a corresponding category.
    /// For example, Google returns an unknown user country as "(not set)".
    /// </summary>
    public const string CategoryChartDefaultCategory = "(not set)";
}
