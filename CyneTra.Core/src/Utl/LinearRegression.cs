/*
 * Fits a straight line to paired samples by ordinary least squares and predicts y from x with that
 * line.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyneTra.Core.Utl
{
    public class LinearRegression
    {
        public double Slope { get; private set; }
        public double Intercept { get; private set; }

        public LinearRegression(List<double> xValues, List<double> yValues)
        {
            if (xValues.Count != yValues.Count)
                throw new ArgumentException("The number of x and y values must be the same.");

            // Empty lists make Average throw before any sums are taken.
            int n = xValues.Count;
            double xAvg = xValues.Average();
            double yAvg = yValues.Average();
            double num = 0, den = 0;

            for (int i = 0; i < n; i++)
            {
                num += (xValues[i] - xAvg) * (yValues[i] - yAvg);
                den += (xValues[i] - xAvg) * (xValues[i] - xAvg);
            }

            // For x {1,2,3} and y {2,4,6}, the means are 2 and 4, num is 4 and den is 2, so Slope
            // is 2 and Intercept is 0. If all x values are equal, den is 0 and Slope becomes NaN.
            Slope = num / den;
            Intercept = yAvg - Slope * xAvg;
        }

        public double Predict(double x) => Slope * x + Intercept;
    }
}
