using DevExpress.XtraCharts;
using CyneTra.Core.Info;
using System;
using System.Windows.Forms;

namespace CyneTra.AssetModule;

public static class GraphOptionPersistence
{
    /// <summary>Returns the option row saved on the graph, or one built from the project's defaults.</summary>
    public static GraphOptionInfo Restore(GraphInfo? graphInfo, AssetRegInfo projectDefaults) =>
        GraphOptionInfo.FromSavedOrDefaults(graphInfo?.Options, projectDefaults);

    /// <summary>
    /// Returns a copy of <paramref name="current"/> with the chart's actual axis ranges written in and <paramref name="absoluteValues"/> set, ready to save with the
    /// graph. Null <paramref name="current"/> starts from a new option row. The option row keeps
    /// no titles, label positions or series data, so <paramref name="includeTitles"/>,
    /// <paramref name="allowLabelPositionCapture"/> and <paramref name="captureData"/> change nothing.
    /// </summary>
    public static GraphOptionInfo Capture(ChartControl? chart, bool absoluteValues, GraphOptionInfo? current, bool includeXRange = true,
        bool includeTitles = true, bool allowLabelPositionCapture = false, bool captureData = false)
    {
        var options = current?.Copy() ?? new GraphOptionInfo();
        options.AbsoluteValues = absoluteValues;

        // With no chart or a non-XY diagram, only the absolute-values flag changes and the other
        // values stay as copied from current.
        if (chart?.Diagram is not XYDiagram diagram)
        {
            return options;
        }

        options.Max = Convert.ToDouble(diagram.AxisY.WholeRange.MaxValue);
        options.Min = Convert.ToDouble(diagram.AxisY.WholeRange.MinValue);

        // Interval is only read for a manual grid. With an automatic grid, zero is stored so
        // restoring keeps the grid automatic.
        if (!diagram.AxisY.NumericScaleOptions.AutoGrid)
        {
            options.Interval = diagram.AxisY.NumericScaleOptions.GridSpacing;
        }
        else
        {
            options.Interval = 0;
        }

        if (includeXRange)
        {
            options.MinX = Convert.ToDouble(diagram.AxisX.WholeRange.MinValue);
            options.MaxX = Convert.ToDouble(diagram.AxisX.WholeRange.MaxValue);
        }

        return options;
    }

    /// <summary>Applies a restored range onto a chart's diagram. <paramref name="includeXRange"/> controls whether the X axis range is applied too.</summary>
    public static void ApplyRanges(ChartControl? chart, GraphOptionInfo? options, bool includeXRange = true)
    {
        if (options == null || chart?.Diagram is not XYDiagram diagram)
        {
            return;
        }

        // A range where Max is not above Min, such as 0 and 0 on a new row, counts as unset, so
        // the chart keeps its own Y range.
        if (options.Max > options.Min)
        {
            diagram.AxisY.WholeRange.MaxValue = options.Max;
            diagram.AxisY.WholeRange.MinValue = options.Min;
        }

        diagram.AxisY.NumericScaleOptions.AutoGrid = options.Interval <= 0;

        if (options.Interval > 0)
        {
            diagram.AxisY.NumericScaleOptions.GridSpacing = options.Interval;
        }

        if (includeXRange && options.MaxX > options.MinX)
        {
            diagram.AxisX.WholeRange.MaxValue = options.MaxX;
            diagram.AxisX.WholeRange.MinValue = options.MinX;
        }
    }

    public static void ApplyRanges(Control? root, GraphOptionInfo? options, bool includeXRange = true)
    {
        if (root == null || options == null)
        {
            return;
        }

        var chart = FindChart(root);
        ApplyRanges(chart, options, includeXRange);
    }

    /// <summary>
    /// Depth-first search that checks root itself first and returns the first chart found, or null
    /// if there is none.
    /// </summary>
    private static ChartControl? FindChart(Control root)
    {
        if (root is ChartControl chart)
        {
            return chart;
        }

        foreach (Control child in root.Controls)
        {
            var found = FindChart(child);
            if (found != null)
            {
                return found;
            }
        }

        return null;
    }
}
