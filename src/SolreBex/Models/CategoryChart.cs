using System;
using System.Collections.Generic;
using System.Linq;

namespace SolreBex.Models;

public class CategoryChart
{
    public string? Name { get; set; }
    public List<CategoryPoint> Points { get; set; } = new List<CategoryPoint>();

    /// <summary>
    /// Renames a category.
    /// </summary>
    public CategoryChart RenameCategory(string oldName, string newName)
    {
        foreach (var cat in Points.Where(p => p.X == oldName))
            cat.X = newName;

        return this;
    }

    /// <summary>
    /// Renames the default category.
    /// </summary>
    public CategoryChart DefaultCategory(string defaultCategory)
    {
        foreach (var cat in Points.Where(p => p.IsDefault))
            cat.X = defaultCategory;

        return this;
    }

    /// <summary>
    /// Removes a category.
    /// </summary>
    public CategoryChart RemoveCategory(string name)
    {
        Points = Points.Where(p => p.X != name).ToList();

        return this;
    }

    /// <summary>
    /// Removes categories so only the max amount are left. The rest of the categories are grouped under a single category.
    /// </summary>
    public CategoryChart MaxCategories(int maxCategories, string? defaultCategory = null)
    {
        if (defaultCategory == null)
            defaultCategory = Helpers.Settings.CategoryChartDefaultCategory;

        // Clamped to at least 1, so a max of 1 keeps nothing and groups everything.
        maxCategories = Math.Max(maxCategories, 1);
        // Keeps maxCategories - 1 points so the grouped category fills the last slot; e.g. max 5
        // keeps the 4 largest. Existing default points always join the group.
        var keep = Points.Where(p => !p.IsDefault).OrderByDescending(p => p.Y).Take(maxCategories - 1).ToList();
        // CategoryPoint has no Equals override, so Contains matches by reference.
        var group = Points.Where(p => !keep.Contains(p)).ToList();

        Points = keep;

        var total = group.Sum(p => p.Y);
        // A group totalling zero or less is dropped rather than added.
        if (total > 0)
        {
            Points.Add(new CategoryPoint()
            {
                X = defaultCategory,
                Y = total,
                IsDefault = true,
            });
        }

        return this;
    }

    /// <summary>
    /// Changes the data into percentages.
    /// </summary>
    public CategoryChart AsPercentages()
    {
        // Absolute values keep negative points from cancelling positive ones.
        var sum = Points.Sum(p => Math.Abs(p.Y));
        // An all-zero chart divides by 1, so values stay 0 instead of NaN.
        sum = sum == 0 ? 1 : sum;

        foreach (var point in Points)
        {
            // Gives fractions, not 0–100: 25 out of 100 becomes 0.25.
            point.Y = Math.Round(point.Y / sum, 2);
        }

        return this;
    }
}

public class CategoryPoint
{
    public string? X { get; set; }
    public double Y { get; set; }

    /// <summary>
    /// This category is the default value (that is, value that wasn't found).
    /// </summary>
    public bool IsDefault { get; set; }
}
