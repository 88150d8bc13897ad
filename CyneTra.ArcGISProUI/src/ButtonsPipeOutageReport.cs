/*
 * Ribbon button that produces the pipe outage report through ModelModule; unlike the criticality
 * report button, it leaves the project's modified flag untouched.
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
    class ButtonsPipeOutageReport : ArcGIS.Desktop.Framework.Contracts.Button
    {
        /// <summary>
        /// This call is the only action, and nothing is awaited after it.
        /// </summary>
        protected override async void OnClick()
        {
            ModelModule.ModelModule.RunPipeOutageReport();
        }
    }
}
