/*
 * Settings objects for scatter plots. SWMMScatterInfo carries two kinds of bounds with their
 * defaults, a PercentBound flag, a label flag and named event windows. ScatterPlotInfo carries N1
 * and N2 defaults, a flow and a Froude limit, and flags for showing the model and the curves.
 */
using System;
using System.Collections.Generic;

namespace CyneTra.Core.Calibration
{
    public class SWMMScatterInfo
    {
        public bool PercentBound { get; set; } = true;
        public double UpperValue { get; set; } = 0.1;
        public double LowerValue { get; set; } = -0.1;
        public double UpperPercent { get; set; } = 1.2;
        public double LowerPercent { get; set; } = 0.8;
        public List<EventWindow> EventWindows { get; set; } = new List<EventWindow>();
        public bool Label { get; set; } = false;
    }
    public class EventWindow
    {
        public string ID { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
    }
    public class ScatterPlotInfo
    {
        public double N1 { get; set; } = 0.01;
        public double N2 { get; set; } = 0.015;

        /// <summary>
        /// MaxFlow and Froude are public fields, not properties, so a PropertyGrid does not list
        /// them, while Json.NET still serializes them.
        /// </summary>
        public double MaxFlow = 0.5;

        public double Froude = 0.7;

        public bool ShowModel { get; set; } = false;
        public bool ShowFlowCurve { get; set; } = false;

        public bool ShowFroudeCurve { get; set; } = false;
    }
}
