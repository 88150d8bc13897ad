/*
 * Ribbon button handlers for an ArcGIS Pro add-in: each class overrides the framework Button's
 * OnClick and forwards to a static operation in the asset, model, 2D, UDF or viewer modules, and
 * most then mark the current project dirty so ArcGIS Pro treats it as having unsaved changes. Two
 * handlers read the application-type combo's text and turn it into an MLAppType before calling
 * into the asset module. The UDF buttons first check Water Pro license eligibility and stop with
 * an error message when it fails. Importing dashboard edits works in two phases: it prepares a
 * plan, shows a summary and asks for confirmation, and only then applies the plan and refreshes
 * the UDF combos.
 */
using ArcGIS.Desktop.Framework.Contracts;
using CyneTra.AssetModule;
using CyneTra.Application;
using ArcGIS.Desktop.Core;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using System.Windows;
using System.IO;
using System.Text;
using ArcGIS.Desktop.Mapping.Events;
using static CyneTra.ModelModule.TwoDModelUtl;

namespace CyneTra.ArcGISProUI
{
    /// <summary>
    /// Starts continuous learning for the machine-learning application type currently picked in the
    /// application-type combo.
    /// </summary>
    class ButtonsAssetContinousLeaning : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            // The default is only a starting value. Every path through the switch overwrites it.
            MLAppType mlApp = default;
            // Matching is an exact, case-sensitive string comparison against the combo's display
            // text, so "demand forecast" in lower case does not match the first case and ends up
            // in the default branch.
            switch (ComboAppType.GetComboText())
            {
                case "Demand Forecast": mlApp = MLAppType.DemandForcast; break;
                case "Anomaly Detection": mlApp = MLAppType.AnormalyDetection; break;
                case "TS Pattern Prediction": mlApp = MLAppType.TimeseriesForecast; break;
                // Any text not listed above, including "Failure Prediction" and an empty combo,
                // falls through to FailurePrediction.
                default: mlApp = MLAppType.FailurePrediction; break;
            }

            AssetModule.AssetModule.ContinousLeaning(mlApp);

            // Marking the project dirty after the operation makes ArcGIS Pro see unsaved changes;
            // most handlers below repeat this call right after their module call, whatever that
            // call did.
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }

    class ButtonsAssetFailurePrediction : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            AssetModule.AssetModule.FailurePrediction();
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }

    /// <summary>
    /// Launches PFI for the application type selected in the combo.
    /// </summary>
    class ButtonsAssetPFI : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            MLAppType mlApp = default;
            // This mapping copies the one in ButtonsAssetContinousLeaning case for case, so a new
            // application type has to be added to both switches or the two buttons will disagree
            // about the same combo text.
            switch (ComboAppType.GetComboText())
            {
                case "Demand Forecast": mlApp = MLAppType.DemandForcast; break;
                case "Anomaly Detection": mlApp = MLAppType.AnormalyDetection; break;
                case "TS Pattern Prediction": mlApp = MLAppType.TimeseriesForecast; break;
                default: mlApp = MLAppType.FailurePrediction; break;
            }

            // The mapped type is the only input; everything else about the PFI run is decided
            // inside LaunchPFI.
            AssetModule.AssetModule.LaunchPFI(mlApp);
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }
    class ButtonsAssetReport : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            // Passes the default summary report type; other SummaryReportType values are not
            // reachable from this button.
            AssetModule.AssetModule.LaunchReport(SummaryReportType.Default);
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }
    class ButtonsAssetMap : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            ModelModule.ModelModule.LuanchMapDisplay();
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }
    class ButtonsAssetRefreshMap : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            // RefreshColorMap is called with false here, and this button does nothing else apart
            // from setting the dirty flag.
            ModelModule.ModelModule.RefreshColorMap(false);
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }
    class ButtonsAssetAssetMap : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            AssetModule.AssetModule.LuanchAssetMapDisplay();
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }
    class ButtonsAssetRefreshAssetMap : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            AssetModule.AssetModule.RefreshAssetColorMap();
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }
    class ButtonsAssetConsequence : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }
    class ButtonsAssetRisk : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
           AssetModule.AssetModule.LaunchRiskDialog();
           ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }
    class ButtonsAssetRehab : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            AssetModule.AssetModule.LaunchRehabDecisionTree();
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }
    class ButtonsAssetLCCA : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            AssetModule.AssetModule.LuanchLCCA();
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }

    class ButtonsAssetExportCSV : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            // This handler does not mark the project dirty, unlike most of the buttons around it.
            ModelModule.ModelModule.ExportExportSummaryToCsv();
        }
    }

    class ButtonsAssetImportQuery : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            ModelModule.ArcMapWaterImport.ImportArcMapWaterQuery();
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }

    class ButtonsAssetTopology : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
        }
    }

    class ButtonsAssetResetMap : ArcGIS.Desktop.Framework.Contracts.Button
    {
        /// <summary>
        /// OnClick is async void, so the framework does not wait for the reset to finish, and any
        /// exception thrown after the await has no caller to return to.
        /// </summary>
        protected override async void OnClick()
        {
            // Only the digital-twin hide is awaited. The remaining hide, reset and clear calls run
            // one after another once it completes, on the context the click resumed on.
            await ModelModule.ModelModule.HideDigitalTwinMapDisplay();
            AssetModule.AssetModule.HideAssetMapDisplay();
            AssetModule.AssetModule.HidePressureZoneDisplay();
            AssetModule.AssetModule.HideMeterDisplay();
            // The project is not marked dirty after a reset, so clearing the map layers and
            // graphics by itself does not prompt a save.
            MappingTool.ResetMapAsync(-1);
            MappingTool.ResetContour();
            AssetModule.AssetModule.ClearGraphics();
            AssetModule.AssetModule.ClearSWMMLinkages();
            AssetModule.AssetModule.ClearMapLocation();
        }
    }

    /// <summary>
    /// Holds a single settable product-key string; no logic is attached to it.
    /// </summary>
    public class AquaTwinLicense
    {
        public string FaultViewProductKey { get; set; }
    }

    class ButtonsModelRedrawNetwork : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            ModelModule.ModelModule.RedrawMapFromTwin(true, -1, false);
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }

    class ButtonsModelTwinBuilder : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            ArcGisTwinBuilderDialogLauncher.Open(null);
        }
    }

    class ButtonsModelImportGISNetwork : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            ModelModule.ModelModule.ImportGISNetwork();
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }

    class ButtonsModelTwinEditor : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            ArcGisModelAttributesDialogLauncher.OpenFromRibbon(0);
        }
    }

    class ButtonsModelScenarioManager : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            // Both scenario buttons need the shared document-window data. When no instance exists,
            // the click returns before anything runs and the project is left as it was.
            DocWinData data = DocWinData.Instance;
            if (data == null) return;

            data.LuanchScenarioManager();
            
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }

    class ButtonsModelCompareScenario : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            AssetModule.AssetModule.CompareScenario();
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }
    
    class ButtonsModelTwinSets : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            // Same guard as the scenario manager: with no DocWinData instance, twin sets are not
            // opened and the dirty flag is not set.
            DocWinData data = DocWinData.Instance;
            if (data == null) return;

            data.LuanchTwinSets();
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }

    class ButtonsModelRun : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            ModelModule.ModelModule.RunModel();
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }
   
    class ButtonsAssetWildfire : ArcGIS.Desktop.Framework.Contracts.Button
    {
        /// <summary>
        /// This handler is marked async but contains no await, so RunGroupFF and SetDirty run
        /// synchronously on the click's thread, as in the similar run handlers that follow.
        /// </summary>
        protected override async void OnClick()
        {
             ModelModule.ModelModule.RunGroupFF();
             ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }       
    }

    class ButtonsAssetIRP : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override async void OnClick()
        {
            ModelModule.ModelModule.RunResilence();
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }

    class ButtonsPipeCriticalityReport : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override async void OnClick()
        {
            ModelModule.ModelModule.RunPipeCriticalityReport();
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }

    class ButtonsValveCriticality : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override async void OnClick()
        {
            ModelModule.ModelModule.RunValveCriticality();
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }

    class ButtonsValveCriticalityReport : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override async void OnClick()
        {
           ModelModule.ModelModule.RunValveCriticalityReport();
           ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }

    class ButtonsAssetOutage : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override async void OnClick()
        {
            ModelModule.ModelModule.RunOutage();
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }

    class ButtonsAssetPipeOutage : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override async void OnClick()
        {
            ModelModule.ModelModule.RunPipeOutage();
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }


    class ButtonsPipeOutageReport : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override async void OnClick()
        {
            // Generating the pipe outage report leaves the project's dirty flag alone, unlike the
            // RunPipeOutage button above it.
            ModelModule.ModelModule.RunPipeOutageReport();
        }
    }

    class ButtonsAssetEarthquake : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override async void OnClick()
        {
            ModelModule.ModelModule.RunEarthquake();
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }

    class ButtonsModelBatchRun : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override async void OnClick()
        {
            ModelModule.ModelModule.BatchRun();
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }

    class ButtonsModelProfile : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override async void OnClick()
        {
            AssetModule.ModelWrapper.LuanchProfile();
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }

    class ButtonsModelDeleteSelection : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override async void OnClick()
        {
            ModelModule.ModelModule.DeleteModelFromSelection();
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }

    class ButtonsModelRefreshStatus : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override async void OnClick()
        {
             AssetModule.GISTools.RefreshActiveStatus();
             ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }

    class ButtonsModelActivateAll : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override async void OnClick()
        {
            AssetModule.GISTools.ActivateAll();
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }

    class ButtonsModelActivateSelection : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override async void OnClick()
        {            
            // The second argument is true here and false in ButtonsModelDeactivateSelection; that
            // is the only difference in the ActivateAssets call between the two buttons.
            var bOK = await AssetModule.GISTools.ActivateAssets(null, true, true);
           
            // The dirty flag is set whether or not ActivateAssets reported success. Only the
            // redraw depends on bOK.
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
            
            if (bOK && MapView.Active != null)
            {
                // QueuedTask.Run moves the redraw onto ArcGIS Pro's main CIM thread, and the
                // redraw happens only when activation succeeded and a map view is active.
                await QueuedTask.Run(async () =>                
                {
                    MapView.Active.Redraw(false);

                });
            }
        }
    }

    class ButtonsModelDeactivateSelection : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override async void OnClick()
        {
            

            // Passing false as the second argument gives the deactivate counterpart of the
            // activation call; the dirty flag and the redraw follow the same rules as in
            // ButtonsModelActivateSelection.
            var bOK = await AssetModule.GISTools.ActivateAssets(null, false, true);
            
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);

            if (bOK && MapView.Active != null)
            {
                await QueuedTask.Run(async () =>
                {
                    MapView.Active.Redraw(false);

                });
            }

        }
    }

    class ButtonsModelUnits : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override async void OnClick()
        {
            ModelModule.ModelModule.LuanchCustomUnitManager();
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }

    class ButtonsModelDigitalTwinOptions : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override async void OnClick()
        {
            ModelModule.ModelModule.LuanchRunOptions();
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }

    class ButtonsModel2D : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override async void OnClick()
        {
             // Launches the 2D model with an empty string and two false flags. None of the 2D
             // buttons that follow mark the project dirty.
             ModelModule.TwoDModelUtl.Launch2DModel("",false, false);
             
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }

    class ButtonsModel2DRefreshCurrentStep : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override async void OnClick()
        {
             // This button and ButtonsModel2DRefreshWorstCase differ only in the flag passed to
             // CreateFloodMap: false here, true there.
             ModelModule.TwoDModelUtl.CreateFloodMap(false);
        }
    }

    class ButtonsModel2DRefreshWorstCase : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override async void OnClick()
        {
            ModelModule.TwoDModelUtl.CreateFloodMap(true);
        }
    }

    class ButtonsModel2DRedrawMesh : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override async void OnClick()
        {
            ModelModule.TwoDModelUtl.RedrawMesh();
        }
    }

    class ButtonsModel2DResetMap : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override async void OnClick()
        {
            // Reset2DMapAsync's result is not awaited, so the click handler returns as soon as the
            // call returns.
            ModelModule.TwoDMapping.Reset2DMapAsync(true);
        }
    }

    class ButtonsModel2DMeshAttributes : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override async void OnClick()
        {
            ModelModule.TwoDModelUtl.MeshAttributes();
        }
    }

    class ButtonsModel2DFloodViewer : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override async void OnClick()
        {
            AquaViewHost.ArcGisAquaViewLauncher.LaunchFloodViewer();
        }
    }

    class ButtonsMapDisplayDashboard : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override async void OnClick()
        {
            // Unlike the other viewer launches here, this one is awaited, so exceptions from the
            // dashboard launch surface inside this async void handler.
            await AquaViewHost.ArcGisAquaViewLauncher.LaunchMapDisplayDashboardAsync();
        }
    }

    class ButtonsDashboard : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            // Opens the dashboard with false and no extra argument.
            AquaViewHost.ArcGisAquaViewLauncher.LaunchDashboard(false, null);
        }
    }

    class ButtonsModel2DGraph : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override async void OnClick()
        {
            ModelModule.TwoDModelUtl.Launch2DGraph(null);
        }
    }

    class ButtonsModel2DProfile : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override async void OnClick()
        {
            ModelModule.TwoDModelUtl.Launch2DProfile(null);
        }
    }

    class ButtonsModelImportArcMapSewer : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override async void OnClick()
        {
            ModelModule.SWMM.ArcMapSewerImport.ImportArcMapSewerProject();
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }

    class ButtonsModelImportArcMapSWMM : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override async void OnClick()
        {            
            ModelModule.SWMM.ArcMapSWMMImport.ImportArcMapSWMMProject();
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }

    class ButtonsModelImportArcMapWater : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override async void OnClick()
        {
            ModelModule.ArcMapWaterImport.ImportArcMapWaterProject();
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }

   
    public class ButtonsUDFOptions : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            // Each UDF button starts with this same eligibility check. On failure it shows the
            // error message and returns before the UDF call and before the dirty flag is set.
            if (!AssetModule.AssetModule.IsWaterProLicenseEligible())
            {
                ServiceModule.ShowMsg(
                    "This function requires an AquaTwin Water Pro license.",
                    Core.Common.MessageCategory.Error);

                return;
            }

            AssetModule.UDFUtl.LuanchUDFOptons();
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);            
        }
    }

    public class ButtonsUDFImportDBF : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            if (!AssetModule.AssetModule.IsWaterProLicenseEligible())
            {
                ServiceModule.ShowMsg(
                    "This function requires an AquaTwin Water Pro license.",
                    Core.Common.MessageCategory.Error);

                return;
            }

            AssetModule.UDFUtl.ImportDBFZones();
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);            
        }
    }

    /// <summary>
    /// Brings field-measurement and comment edits made in a UDF dashboard back into the project's
    /// UDF data, after showing the user what would change.
    /// </summary>
    public class ButtonsUDFImportDashboardEdits : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            if (!AssetModule.AssetModule.IsWaterProLicenseEligible())
            {
                ServiceModule.ShowMsg(
                    "This function requires an AquaTwin Water Pro license.",
                    Core.Common.MessageCategory.Error);

                return;
            }

            // When the asset service is missing, or returns no path, udfFolder becomes empty and
            // the next check rejects it with the same message as a folder that does not exist.
            var assetService = Application.AssetService.GetInstance();
            var udfFolder = assetService?.GetUDFDataPath(false) ?? string.Empty;
            
            // The import needs an existing UDF folder, because the plan is prepared against that
            // folder's contents.
            if (string.IsNullOrWhiteSpace(udfFolder) || !Directory.Exists(udfFolder)) {
                ServiceModule.ShowMsg(
                    "The current project does not contain UDF data.",
                    Core.Common.MessageCategory.Error);

                return;
            }

            // Only one file can be picked, and it must exist. The filter shows JSON files first
            // and offers all files as a fallback.
            var dialog = new Microsoft.Win32.OpenFileDialog()
            {
                Title = "Import UDF Dashboard Field Data",
                Filter = "UDF Dashboard Field Data (*.json)|*.json|All files (*.*)|*.*",
                CheckFileExists = true,
                Multiselect = false,
                InitialDirectory = GetInitialDashboardFieldDataFolder()
            };

            // ShowDialog returns a nullable bool. GetValueOrDefault treats both null and false as
            // a cancel, and a blank file name is treated the same way.
            if (!dialog.ShowDialog().GetValueOrDefault() ||
                string.IsNullOrWhiteSpace(dialog.FileName)) {
                return;
            }

            // The try covers preparing, confirming, applying and refreshing. Any exception there
            // is reported as a warning with its message and nothing further runs, while the
            // license and folder checks above sit outside it.
            try
            {
                var importService = new AquaTwinAPI.Clients.AquaView.UdfDashboardEditsImportService();
                // The plan is computed from the chosen JSON file and the UDF folder, and it is
                // handed to Apply only after the user confirms below.
                var plan = importService.Prepare(dialog.FileName, udfFolder);

                var summary = BuildImportSummary(plan);

                // When the plan has nothing to change, the summary (including any conflicts or
                // skipped items) is shown for information only and Apply is never called.
                if (!plan.HasChanges)
                {
                    MessageBox.Show(
                        summary,
                        "Import UDF Dashboard Field Data",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);

                    return;
                }

                // Any answer other than Yes returns without applying the plan, refreshing the
                // combos or marking the project dirty.
                var answer = MessageBox.Show(
                    summary + Environment.NewLine + Environment.NewLine +
                    "Import these changes?",
                    "Import UDF Dashboard Field Data",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);

                if (answer != MessageBoxResult.Yes) {
                    return;
                }

                var result = importService.Apply(plan);

                // The zone and sequence combos are rebuilt after Apply so their entries reflect
                // the imported data.
                ComboUDFZone.UpdateCombo();
                ComboUDFSequence.UpdateCombo();
                ArcGIS.Desktop.Core.Project.Current.SetDirty(true);

                // The measurement and comment counts come from the plan, while the zone count
                // comes from Apply's result, so this figure is not necessarily the "Zones to
                // update" value shown in the summary.
                MessageBox.Show(
                    $"Imported {plan.FieldMeasurementChanges} field measurement change(s) " +
                    $"and {plan.CommentChanges} comment change(s) across " +
                    $"{result.ChangedZoneCount} zone(s).",
                    "Import UDF Dashboard Field Data",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
            catch (Exception exception)
            {
                // Only the exception's message reaches the user; the exception type and stack are
                // not shown.
                MessageBox.Show(
                    "UDF dashboard field data could not be imported: " + exception.Message,
                    "Import UDF Dashboard Field Data",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Picks the dialog's starting folder in this order: the user's Downloads folder if it
        /// exists, otherwise the parent of the project folder, otherwise the project folder itself,
        /// otherwise an empty string, which leaves the start location to the dialog.
        /// </summary>
        private static string GetInitialDashboardFieldDataFolder()
        {
            var downloads = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                "Downloads");

            if (Directory.Exists(downloads)) {
                return downloads;
            }

            var projectFolder = ProjectService.GetInstance()?.GetProjectFolder(false) ?? 
                string.Empty;

            if (string.IsNullOrWhiteSpace(projectFolder)) {
                return string.Empty;
            }

            // Trailing separators are trimmed first because Directory.GetParent on "C:\Work\Proj\"
            // yields "C:\Work\Proj"; after trimming, "C:\Work\Proj" yields "C:\Work". When there
            // is no parent, the null falls through to the project folder.
            var parentFolder = Directory.GetParent(
                projectFolder.TrimEnd(
                    Path.DirectorySeparatorChar,
                    Path.AltDirectorySeparatorChar))?.FullName;

            return string.IsNullOrWhiteSpace(parentFolder) ? projectFolder : parentFolder;
        }

        /// <summary>
        /// Builds the text shown before and after confirmation: five count lines, an optional
        /// warning when the export came from another project folder, and up to eight conflict or
        /// skipped entries with a count of the rest.
        /// </summary>
        private static string BuildImportSummary(
            AquaTwinAPI.Clients.AquaView.UdfDashboardEditsImportPlan plan)
        {
            // The last count line uses Append with no line break, so each optional section below
            // begins with AppendLine to end that line before adding its own blank line.
            var builder = new StringBuilder()
                .AppendLine($"Field measurement changes: {plan.FieldMeasurementChanges}")
                .AppendLine($"Comment changes: {plan.CommentChanges}")
                .AppendLine($"Zones to update: {plan.ChangedZoneCount}")
                .AppendLine($"Conflicts left unchanged: {plan.Conflicts.Count}")
                .Append(
                    $"Missing or incompatible items skipped: {plan.Skipped.Count}");

            // The first AppendLine ends the previous line and the second leaves a blank line
            // before the warning. The current-project line is appended without a break, for the
            // same reason as above.
            if (plan.SourceProjectDiffers) {
                builder
                    .AppendLine()
                    .AppendLine()
                    .AppendLine(
                        "Warning: the dashboard was exported from a different " +
                        "project folder.")
                    .AppendLine($"Export source: {plan.SourceProjectFolder}")
                    .Append($"Current project: {plan.CurrentProjectFolder}");
            }

            // Conflicts are listed before skipped items, and at most eight entries are shown in
            // total; with 5 conflicts and 6 skipped items, all 5 conflicts and the first 3 skipped
            // items appear.
            var issueDetails = plan.Conflicts
                .Concat(plan.Skipped)
                .Take(8)
                .ToArray();

            if (issueDetails.Length > 0) {
                builder.AppendLine().AppendLine().AppendLine("Details:");

                foreach (var detail in issueDetails) {
                    builder.AppendLine("• " + detail);
                }

                // Continuing that example, 5 + 6 − 8 gives 3, so the list ends with "3 additional
                // item(s)"; when every issue fits, no remainder line is written.
                var remainingIssues = plan.Conflicts.Count + plan.Skipped.Count -
                    issueDetails.Length;

                if (remainingIssues > 0) {
                    builder.Append(
                        $"• {remainingIssues} additional item(s)");
                }
            }

            // TrimEnd removes the line break left by the last detail line when no remainder line
            // follows, so the dialog text does not end in an empty line.
            return builder.ToString().TrimEnd();
        }
    }

    /// <summary>
    /// Selects flushing hydrants without regard to catch basins; the WithCatchBasin and
    /// WithoutCatchBasin buttons below call the matching variants after the same license check.
    /// </summary>
    public class ButtonsUDFSelectFlushingHydrant : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            if (!AssetModule.AssetModule.IsWaterProLicenseEligible())
            {
                ServiceModule.ShowMsg(
                    "This function requires an AquaTwin Water Pro license.",
                    Core.Common.MessageCategory.Error);

                return;
            }

            AssetModule.UDFUtl.SelectFlushingHydrants();
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }

    public class ButtonsUDFSelectFlushingHydrantWithCatchBasin : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            if (!AssetModule.AssetModule.IsWaterProLicenseEligible())
            {
                ServiceModule.ShowMsg(
                    "This function requires an AquaTwin Water Pro license.",
                    Core.Common.MessageCategory.Error);

                return;
            }

            AssetModule.UDFUtl.SelectFlushingHydrantsWithCatchBasin();
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }

    public class ButtonsUDFSelectFlushingHydrantWithoutCatchBasin : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            if (!AssetModule.AssetModule.IsWaterProLicenseEligible())
            {
                ServiceModule.ShowMsg(
                    "This function requires an AquaTwin Water Pro license.",
                    Core.Common.MessageCategory.Error);

                return;
            }

            AssetModule.UDFUtl.SelectFlushingHydrantsWithoutCatchBasin();
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }

    public class ButtonsUDFHydrantAttribute : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            if (!AssetModule.AssetModule.IsWaterProLicenseEligible())
            {
                ServiceModule.ShowMsg(
                    "This function requires an AquaTwin Water Pro license.",
                    Core.Common.MessageCategory.Error);

                return;
            }

            // Opens the UDF hydrant attribute editor, and ButtonsUDFPipeAttribute opens the pipe
            // editor the same way; both mark the project dirty as soon as the editor call returns.
            AssetModule.UDFUtl.UDFHydrantEditor();
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }

    public class ButtonsUDFPipeAttribute : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            if (!AssetModule.AssetModule.IsWaterProLicenseEligible())
            {
                ServiceModule.ShowMsg(
                    "This function requires an AquaTwin Water Pro license.",
                    Core.Common.MessageCategory.Error);

                return;
            }

            AssetModule.UDFUtl.UDFPipeEditor();
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }
}
