/*
 * Holds a named time series whose points pair an offset-aware timestamp with a value.
 */
using System;
using System.Collections.Generic;

namespace SolreBex.Models;

public class DateTimeChart
{
    public string? Name { get; set; }
    public IList<DateTimePoint> Points { get; set; } = new List<DateTimePoint>();
}

public class DateTimePoint
{
    public DateTimeOffset X { get; set; }
    public double Y { get; set; }
}
