/*
 * Ribbon button that opens the scenario manager held by the shared DocWinData instance and then
 * marks the current ArcGIS Pro project as modified.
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
    class ButtonsModelScenarioManager : ArcGIS.Desktop.Framework.Contracts.Button
    {
        /// <summary>
        /// The manager is reached through the shared instance, so this button relies on DocWinData
        /// having been set up first.
        /// </summary>
        protected override void OnClick()
        {
            DocWinData pDocData = DocWinData.Instance;
            // With no DocWinData instance the click ends silently, and the project is not marked
            // dirty.
            if (pDocData == null) return;
            pDocData.LuanchScenarioManager();

            Project.Current.SetDirty(true);
        }
    }
}
