// Stand-in for the request and response messages of Google's Google.Analytics.Data.V1Beta client,
// which is not served here: only the members that SolreBex uses.
using Google.Protobuf.Collections;

namespace Google.Analytics.Data.V1Beta;

public class BatchRunReportsRequest
{
    /// <summary>
    /// This stub accepts null here, unlike a generated protobuf message, whose string setters throw
    /// ArgumentNullException.
    /// </summary>
    public string Property { get; set; } = "";
    public RepeatedField<RunReportRequest> Requests { get; } = new();
}

public class BatchRunReportsResponse
{
    public RepeatedField<RunReportResponse> Reports { get; } = new();
}

public class RunReportRequest
{
    public string Property { get; set; } = "";
    public RepeatedField<DateRange> DateRanges { get; } = new();
    public RepeatedField<Dimension> Dimensions { get; } = new();
    public RepeatedField<Metric> Metrics { get; } = new();
}

public class RunReportResponse
{
    public RepeatedField<Row> Rows { get; } = new();
}

public class Row
{
    public RepeatedField<DimensionValue> DimensionValues { get; } = new();
    public RepeatedField<MetricValue> MetricValues { get; } = new();
}

public class DimensionValue
{
    public string Value { get; set; } = "";
}

public class MetricValue
{
    public string Value { get; set; } = "";
}

public class DateRange
{
    public string StartDate { get; set; } = "";
    public string EndDate { get; set; } = "";
}

public class Dimension
{
    public string Name { get; set; } = "";
}

public class Metric
{
    public string Name { get; set; } = "";
}
