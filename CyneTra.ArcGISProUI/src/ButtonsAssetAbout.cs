/*
 * Ribbon buttons for the about box, license management and help pages, each passing its click to
 * the asset module, the main module or a URL opener.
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
using Newtonsoft.Json;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Ink;


namespace CyneTra.ArcGISProUI
{
    internal class ButtonsAssetAbout : Button
    {
        protected override void OnClick()
        {
            CyneTra.AssetModule.AssetModule.LuanchAboutAquaTwin();
            // License-dependent interface state is refreshed after LuanchAboutAquaTwin returns,
            // and then the project is marked dirty.
            MainModule.RefreshLicenseInterfaceStatus();
            Project.Current.SetDirty(true);
        }
    }

    internal class ButtonsAssetLicenseMaster : Button
    {
        protected override void OnClick()
        {
            // Unlike the about button, the two license buttons leave the project's dirty flag
            // alone.
            MainModule.OpenLicenseManager();
        }
    }

    internal class ButtonsAssetLicenseLogout : Button
    {
        protected override void OnClick()
        {
            MainModule.LogoutLicenseManager();
        }
    }

    internal class ButtonsAssetHelp : Button
    {
        protected override void OnClick()
        {
            CyneTra.AssetModule.AssetModule.LuanchHelpFile();
        }
    }

    internal class ButtonsAssetAssetHelp : Button
    {
        protected override void OnClick()
        {
            // Opens a fixed help page through the asset module's URL helper; the surge button
            // below does the same for another page.
            CyneTra.AssetModule.ToolUtl.OpenUrl("https://help.example/aquatwinhelp/asset");
        }
    }

    internal class ButtonsAssetSurgeHelp : Button
    {
        protected override void OnClick()
        {
            CyneTra.AssetModule.ToolUtl.OpenUrl("https://help.example/aquatwinhelp/surge");
        }
    }
}
