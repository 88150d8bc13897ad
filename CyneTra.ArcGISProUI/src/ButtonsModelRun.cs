/*
 * Ribbon button that runs the model through ModelModule and then marks the current ArcGIS Pro
 * project as modified.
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
    class ButtonsModelRun : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            ModelModule.ModelModule.RunModel();
            // Called after RunModel returns, whether or not the run succeeded.
            Project.Current.SetDirty(true);
        }
    }
}
