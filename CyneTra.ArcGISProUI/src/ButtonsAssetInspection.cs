/*
 * Five ribbon buttons each forward a click to one AssetModule launcher and keep no state of their
 * own; only the inspection manager launcher takes an argument.
 */
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Editing.Events;
using ArcGIS.Desktop.Editing.Templates;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Controls;
using ArcGIS.Desktop.Layouts.Events;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Events;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Ink;


namespace CyneTra.ArcGISProUI
{
    /// <summary>
    /// the button class
    /// </summary>
    internal class ButtonsAssetInspection : Button
    {
        /// <summary>
        /// Each button in this file opens one inspection, fault, QC, defect code or rehab cost
        /// tool, then flags the project dirty. -1 is passed through unchanged.
        /// </summary>
        protected override void OnClick()
        {
            CyneTra.AssetModule.AssetModule.LuanchInspectionManager(-1);
            // SetDirty runs only after the launcher returns; if the launcher throws, the project
            // is not flagged dirty.
            Project.Current.SetDirty(true);
        }
    }

    /// <summary>
    /// Each following handler repeats the same two steps, so a change to when the project is
    /// flagged dirty has to be made in all five classes.
    /// </summary>
    internal class ButtonsAssetFaultView : Button
    {
        protected override void OnClick()
        {
            CyneTra.AssetModule.AssetModule.LuanchFaultView();
            Project.Current.SetDirty(true);
        }
    }

    internal class ButtonsAssetInspectionQC : Button
    {
        protected override void OnClick()
        {
            CyneTra.AssetModule.AssetModule.LuanchInspectionQC();
            Project.Current.SetDirty(true);
        }
    }

    internal class ButtonsAssetDefectCode : Button
    {
        protected override void OnClick()
        {
            CyneTra.AssetModule.AssetModule.LuanchDefectCode();
            Project.Current.SetDirty(true);
        }
    }

    internal class ButtonsAssetRehabCost : Button
    {
        protected override void OnClick()
        {
            // Like the other launchers here, this one is called directly from OnClick on the UI
            // thread, with no QueuedTask wrapper.
            CyneTra.AssetModule.AssetModule.LuanchRehabCost();
            Project.Current.SetDirty(true);
        }
    }
}
