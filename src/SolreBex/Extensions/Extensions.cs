/*
 * Turns an enum member into its Google name by reading the Display name and stripping "ga:".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace SolreBex.Extensions;

static class Extensions
{
    public static string NameForGoogle(this Enum enumValue) => enumValue.NameForHumans("ga:");

    /// <summary>
    /// Falls back to the member's own name when it has no Display attribute.
    /// </summary>
    static string NameForHumans(this Enum enumValue)
        => enumValue.GetType().GetMember(enumValue.ToString()).First().GetCustomAttribute<DisplayAttribute>()?.GetName()
            ?? enumValue.ToString();

    /// <summary>
    /// Replace removes every occurrence, not only a leading one.
    /// </summary>
    static string NameForHumans(this Enum enumValue, string toRemove) => enumValue.NameForHumans().Replace(toRemove, "");

    /// <summary>
    /// A null sequence gives an empty list; ["a","b"] gives ("a",0),("b",1).
    /// </summary>
    public static IEnumerable<(T, int)> WithIndex<T>(this IEnumerable<T>? self) => self?.Select((item, index) => (item, index)) ?? new List<(T, int)>();
}
