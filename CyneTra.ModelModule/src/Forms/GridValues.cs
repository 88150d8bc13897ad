using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Common;

namespace CyneTra.ModelModule
{
    /// <summary>Reads and fills the number tables of the data editors (patterns, curves, transects).</summary>
    internal static class GridValues
    {
        /// <summary>Accepts numbers written in the user's culture or with a decimal point.</summary>
        public static bool TryParseCell(object pCell, out float rValue)
        {
            string sText = Convert.ToString(pCell, CultureInfo.CurrentCulture)?.Trim() ?? "";
            return float.TryParse(sText, NumberStyles.Float, CultureInfo.CurrentCulture, out rValue) ||
                   float.TryParse(sText, NumberStyles.Float, CultureInfo.InvariantCulture, out rValue);
        }

        public static void Fill(DataGridView pGrid, float[][] pPoints)
        {
            pGrid.Rows.Clear();
            if (pPoints == null) return;
            foreach (float[] pPoint in pPoints)
            {
                if (pPoint == null || pPoint.Length < 2) continue;
                pGrid.Rows.Add(pPoint[0].ToString(CultureInfo.CurrentCulture), pPoint[1].ToString(CultureInfo.CurrentCulture));
            }
        }

        /// <summary>
        /// Reads the (x, y) rows; a blank row is skipped. Shows which row is wrong and returns
        /// false when a cell is not a number.
        /// </summary>
        public static bool TryReadPoints(DataGridView pGrid, out float[][] pPoints)
        {
            var pList = new List<float[]>();
            pPoints = null;
            foreach (DataGridViewRow pRow in pGrid.Rows)
            {
                if (pRow.IsNewRow) continue;
                object pX = pRow.Cells[0].Value, pY = pRow.Cells[1].Value;
                if (string.IsNullOrWhiteSpace(Convert.ToString(pX)) && string.IsNullOrWhiteSpace(Convert.ToString(pY))) continue;
                if (!TryParseCell(pX, out float rX) || !TryParseCell(pY, out float rY))
                {
                    ServiceModule.ShowMsg($"Row {pRow.Index + 1} does not hold two numbers.", MessageCategory.Warning);
                    return false;
                }
                pList.Add(new[] { rX, rY });
            }
            pPoints = pList.ToArray();
            return true;
        }
    }
}
