/*
 * Ribbon button that exports the summary to CSV through ModelModule and, unlike most buttons here,
 * leaves the project's modified flag unchanged.
 */
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Mapping;

using CyneTra.Core.Info;
using CyneTra.Core.Data;
using CyneTra.Core.Common;
using CyneTra.Core.Extensions;
using CyneTra.Core.Utility;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.ModelModule;
using CyneTra.License;
using ArcGIS.Desktop.Core;

namespace CyneTra.ArcGISProUI
{
    class ButtonsAssetExportCSV : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            // The export routine receives no arguments from this handler.
            ModelModule.ModelModule.ExportExportSummaryToCsv();
        }
    }
}
