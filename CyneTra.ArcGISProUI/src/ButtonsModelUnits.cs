/*
 * Ribbon button that opens the custom unit manager through ModelModule and then marks the current
 * ArcGIS Pro project as modified.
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
using ArcGIS.Core.CIM;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Core;
using System.Windows;

namespace CyneTra.ArcGISProUI
{
    class ButtonsModelUnits : ArcGIS.Desktop.Framework.Contracts.Button
    {
        /// <summary>
        /// Nothing is awaited in this handler, so SetDirty runs as soon as LuanchCustomUnitManager
        /// returns.
        /// </summary>
        protected override async void OnClick()
        {
            ModelModule.ModelModule.LuanchCustomUnitManager();
            Project.Current.SetDirty(true);
        }
    }
}
