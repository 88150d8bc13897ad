/*
 * Ribbon button that opens the twin editor through ModelModule with no report attached, then marks
 * the current ArcGIS Pro project as modified.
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
using System.Windows;

namespace CyneTra.ArcGISProUI
{
    class ButtonsModelTwinEditor : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            // The cast gives the null argument a type, so the compiler picks the TwinEditor
            // overload that takes a ReportInfo.
            ModelModule.ModelModule.TwinEditor(0, (ReportInfo)null);
            Project.Current.SetDirty(true);
        }
    }
}
