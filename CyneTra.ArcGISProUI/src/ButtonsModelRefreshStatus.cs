/*
 * Ribbon button that refreshes the active status of assets through GISTools and then marks the
 * current ArcGIS Pro project as modified.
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
using ArcGIS.Desktop.Framework.Threading.Tasks;

namespace CyneTra.ArcGISProUI
{
    class ButtonsModelRefreshStatus : ArcGIS.Desktop.Framework.Contracts.Button
    {
        /// <summary>
        /// Nothing is awaited in this handler, so SetDirty runs as soon as RefreshActiveStatus
        /// returns.
        /// </summary>
        protected override async void OnClick()
        {
            GISTools.RefreshActiveStatus();
            Project.Current.SetDirty(true);
        }
    }
}
