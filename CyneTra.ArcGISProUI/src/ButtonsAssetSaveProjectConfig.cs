/*
 * Ribbon button that serializes the asset registration settings held by AssetService to JSON and
 * writes them to a file the user chooses. Empty settings are refused with a message, and write
 * failures are reported through ServiceModule.ShowMsg. The project's modified flag is not set.
 */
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
    class ButtonsAssetSaveProjectConfig : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override async void OnClick()
        {
            // Without a service instance there are no settings to read, so the click ends
            // silently.
            if (AssetService.GetInstance() == null) return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            // Null settings end the click before any dialog opens, so no empty file is ever
            // written.
            if (pRegInfo == null)
            {
                MessageBox.Show("The project configuration is empty.");
                return;
            }

            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "AquaTwin Project File (*.atd)|*.atd|All files (*.*)|*.*";
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.RestoreDirectory = true;
            // A false or null dialog result counts as a cancel and nothing is written.
            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    string filePath = saveFileDialog.FileName;
                    // Formatting.None writes compact single-line JSON, which the open-config
                    // button reads back with JsonConvert.
                    string json = JsonConvert.SerializeObject(pRegInfo, Newtonsoft.Json.Formatting.None);
                    // WriteAllText creates the file or replaces its whole content.
                    System.IO.File.WriteAllText(filePath, json);
                }
                catch (Exception ex)
                {
                    // IO and serialization errors end here, and the exception message is appended
                    // for the user.
                    ServiceModule.ShowMsg("Errors during saving project configuration. " + ex.Message, MessageCategory.Attention);
                }
            }
        }
    }
}
