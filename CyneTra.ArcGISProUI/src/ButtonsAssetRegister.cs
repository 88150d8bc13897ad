/*
 * A ribbon button that runs the asset module's data registration and then marks the current ArcGIS
 * Pro project as having unsaved changes.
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
    internal class ButtonsAssetRegister : Button
    {
        protected override void OnClick()
        {
            CyneTra.AssetModule.AssetModule.RegisterAssetData();
            // SetDirty is called once RegisterAssetData returns, whatever the registration did.
            Project.Current.SetDirty(true);
        }
    }
}
