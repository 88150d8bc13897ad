/*
 * Two ribbon buttons export and import the asset registration settings held by the AssetService
 * singleton as a JSON file with the .atd extension. Saving serializes the current AssetRegInfo and
 * writes it to a path the user picks. Opening reads a chosen file, deserializes it and replaces
 * the singleton's settings, asking first if settings already exist. Both buttons do nothing when
 * the service has no instance. They report file and JSON errors through the service module's
 * message display rather than letting them escape.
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
using System;
using System.IO;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Ink;
using Microsoft.Win32;


namespace CyneTra.ArcGISProUI
{
    internal class ButtonsAssetSaveProjectConfig : Button
    {
        protected override async void OnClick()
        {
            // A missing service ends the click silently, with no message.
            if (AssetService.GetInstance() == null)
                return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
            {
                MessageBox.Show("The project configuration is empty.");
                return;
            }

            SaveFileDialog saveFileDialog = new SaveFileDialog();
            // The filter lists .atd files first. FilterIndex is 1-based, so 1 selects that entry.
            saveFileDialog.Filter = "AquaTwin Project File (*.atd)|*.atd|All files (*.*)|*.*";
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.RestoreDirectory = true;
            // ShowDialog returns a nullable bool, and only an explicit true goes on; false or null
            // does nothing.
            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    string filePath = saveFileDialog.FileName;
                    // Formatting.None writes the settings on one line without indentation.
                    // File.WriteAllText replaces any file already at that path.
                    string json = JsonConvert.SerializeObject(pRegInfo, Formatting.None);
                    File.WriteAllText(filePath, json);
                }
                catch (Exception Err)
                {
                    ServiceModule.ShowMsg("Errors during saving project configuration. " + Err.Message, MessageCategory.Normal);
                }
            }
        }
    }

    internal class ButtonsAssetOpenProjectConfig : Button
    {
        protected override async void OnClick()
        {
            if (AssetService.GetInstance() == null)
                return;

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "AquaTwin Project File (*.atd)|*.atd|All files (*.*)|*.*";
            openFileDialog.FilterIndex = 1;
            openFileDialog.RestoreDirectory = true;
            if (openFileDialog.ShowDialog() == true)
            {
                // The user is asked to confirm only when settings are already loaded; with none
                // loaded, the file is applied without asking.
                if (AssetService.GetInstance().AssetRegInfo != null)
                {
                    MessageBoxResult pResult = MessageBox.Show("Are you sure you want to overwrite your existing project configuration with this file?", 
                        "Project", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                    // Both No and Cancel abort the import before the file is read.
                    if (pResult != MessageBoxResult.Yes)
                        return;
                }
                
                try
                {
                    string filePath = openFileDialog.FileName;
                    using (StreamReader r = new StreamReader(filePath))
                    {
                        string json = r.ReadToEnd();
                        AssetRegInfo pSettings= JsonConvert.DeserializeObject<AssetRegInfo>(json);
                        // A file holding the JSON literal null deserializes to null and leaves the
                        // current settings untouched. Malformed JSON throws and is reported by the
                        // catch below.
                        if (pSettings != null)
                        {
                            AssetService.GetInstance().AssetRegInfo = pSettings;
                        }
                    }
                }
                catch (Exception Err)
                {
                    ServiceModule.ShowMsg("Errors during reading project configuration. " + Err.Message, MessageCategory.Normal);
                }
            }
        }
    }
}
