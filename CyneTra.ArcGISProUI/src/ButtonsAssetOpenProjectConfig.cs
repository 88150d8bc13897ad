/*
 * Ribbon button that lets the user choose a project file and replaces the asset registration
 * settings held by AssetService with the JSON deserialized from it. If settings are already
 * loaded, the user must confirm the overwrite first. Read or parse failures are reported through
 * ServiceModule.ShowMsg. The project's modified flag is not set.
 */
using System;
using System.Windows;
using System.IO;
using Newtonsoft.Json;
using Microsoft.Win32;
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
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Core;

namespace CyneTra.ArcGISProUI
{
    class ButtonsAssetOpenProjectConfig : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override async void OnClick()
        {
            // Without a service instance there is nowhere to store the settings, so the click ends
            // before any dialog is shown.
            if (AssetService.GetInstance() == null) return;

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "AquaTwin Project File (*.atd)|*.atd|All files (*.*)|*.*";
            openFileDialog.FilterIndex = 1;
            openFileDialog.RestoreDirectory = true;
            // ShowDialog returns a nullable bool, and comparing it with true treats both false and
            // null as a cancel.
            if (openFileDialog.ShowDialog() == true)
            {
                // The confirmation is asked only when settings are already loaded; a first load
                // proceeds straight to reading the file.
                if (AssetService.GetInstance().AssetRegInfo != null)
                {
                    var pResult = MessageBox.Show("Are you sure you want to overwrite your existing project configuration with this file?", "Project", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                    // No, Cancel or closing the box all keep the current settings.
                    if (pResult != MessageBoxResult.Yes) return;
                }
                try
                {
                    string filePath = openFileDialog.FileName;
                    using (StreamReader r = new StreamReader(filePath))
                    {
                        string json = r.ReadToEnd();
                        // An empty file or the JSON literal null gives null here, and malformed
                        // JSON throws into the catch below.
                        AssetRegInfo pSettings = JsonConvert.DeserializeObject<AssetRegInfo>(json);
                        // A null result keeps the existing settings instead of clearing them.
                        if (pSettings != null)
                        {
                            AssetService.GetInstance().AssetRegInfo = pSettings;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception message is appended to a fixed prefix, so the user sees why
                    // reading failed.
                    ServiceModule.ShowMsg("Errors during reading project configuration. " + ex.Message, MessageCategory.Attention);
                }
            }
        }
    }
}
