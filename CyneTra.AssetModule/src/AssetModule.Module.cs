using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ArcGIS.Desktop.Framework;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using Unity;

namespace CyneTra.AssetModule
{
    /// <summary>The module side of AssetModule: what the bootstrapper calls when it loads the module.</summary>
    public partial class AssetModule : IModule
    {
        private IUnityContainer m_pContainer;

        /// <summary>
        /// Registers the asset service with the container the bootstrapper hands in, and resolves
        /// it once so that AssetService.GetInstance answers from then on.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            m_pContainer = containerRegistry.GetContainer();

            containerRegistry.Register<IAssetService, AssetService>();
            BaseService.Container = m_pContainer;
            AssetService pAssetService = (AssetService)m_pContainer.Resolve(typeof(AssetService), "AssetService");
        }

        /// <summary>The property grid's editors hand their edits to this module's editor tools.</summary>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            CyneTra.Editor.EditorCallback.GetInstance().Handler = EditValue;
        }

        private static bool EditValue(CyneTra.Editor.EditorCmdInfo info)
        {
            object pValue = info.DataObject;
            bool bOK = info.EditorCmdType switch
            {
                CyneTra.Editor.EditorCmdType.Coverage => EditorTools.EditCoverage(pValue),
                CyneTra.Editor.EditorCmdType.FlowDirectionTracker => EditorTools.EditFlowDirectionTracker(pValue),
                CyneTra.Editor.EditorCmdType.IdleFacility => EditorTools.EditIdleFacility(pValue),
                CyneTra.Editor.EditorCmdType.Inflow => EditorTools.EditInflow(ref pValue),
                CyneTra.Editor.EditorCmdType.LIDUsage => EditorTools.EditLIDUsage(pValue),
                CyneTra.Editor.EditorCmdType.Loading => EditorTools.EditLoading(pValue),
                CyneTra.Editor.EditorCmdType.Pollutant => EditorTools.EditPollutant(pValue),
                CyneTra.Editor.EditorCmdType.JunctionPicker => EditorTools.PickJunction(pValue),
                CyneTra.Editor.EditorCmdType.SubcatchOutlet => EditorTools.PickOutlet(pValue),
                _ => EditorTools.PickNode(pValue),
            };
            info.DataObject = pValue;
            return bOK;
        }

        /// <summary>
        /// Runs the ML program (CyneTra.AI.exe, beside this assembly) on the project's asset data
        /// folder: arguments are the model type number, the mode (Auto, Continue, Predict or PFI)
        /// and the folder. Waits for it to end, since callers read its result files next.
        /// </summary>
        public static void LaunchCommandLineApp(MLAppType nAppType, string sMode)
        {
            string sExe = Path.Combine(Path.GetDirectoryName(typeof(AssetModule).Assembly.Location), "CyneTra.AI.exe");
            if (!File.Exists(sExe))
            {
                ServiceModule.ShowMsg("Could not find " + sExe + ".", MessageCategory.Error);
                return;
            }
            string sModelFolder = AssetService.GetInstance().GetAssetDataPath(true);
            using Process pProcess = Process.Start(new ProcessStartInfo(sExe, GetCommandLineArguments(nAppType, sMode, sModelFolder)) { UseShellExecute = false });
            pProcess?.WaitForExit();
        }

        /// <summary>
        /// Starts the Design Storm Wizard, an outside program (DStorm.exe beside this assembly),
        /// and does not wait for it.
        /// </summary>
        public static void LaunchDStorm()
        {
            string sExe = Path.Combine(Path.GetDirectoryName(typeof(AssetModule).Assembly.Location), "DStorm.exe");
            if (!File.Exists(sExe))
            {
                ServiceModule.ShowMsg("Could not find " + sExe + ".", MessageCategory.Error);
                return;
            }
            Process.Start(new ProcessStartInfo(sExe) { UseShellExecute = false })?.Dispose();
        }

        internal static string GetCommandLineArguments(MLAppType nAppType, string sMode, string sModelFolder)
        {
            return ((int)nAppType).ToString() + " " + sMode + " \"" + sModelFolder + "\"";
        }

        #region Modeless forms
        /// <summary>Shows a modeless form owned by the host's main window (unowned when there is none).</summary>
        private static void ShowModelessOwned(Form frm)
        {
            IWin32Window pOwner = WinControl.GetMainWindow();
            if (pOwner == null) frm.Show();
            else frm.Show(pOwner);
        }

        /// <summary>Brings a form that is already open back to the front, restoring it when minimised.</summary>
        private static void ActivateOpenForm(Form frm)
        {
            if (frm.WindowState == FormWindowState.Minimized) frm.WindowState = FormWindowState.Normal;
            if (!frm.Visible) frm.Show();
            frm.BringToFront();
            frm.Activate();
        }
        #endregion

        #region Live selection on the map
        private const string LiveSelectToolID = "CyneTra_ArcGISProUI_ToolsAssetLiveSelect";
        private static string m_sToolBeforeLiveSelect = null;

        /// <summary>Picks one asset of the given ID type on the map; its ID, or "" when cancelled.</summary>
        public static string GetLiveSelectAsset(Form pOwner, AssetIDType nAssetIDType)
        {
            object pResult = RunLiveSelect(pOwner, new LiveSelectInfo(LiveSelectType.LST_POINT, nAssetIDType));
            return pResult?.ToString() ?? "";
        }

        /// <summary>Picks one hydrant or valve of the flushing (UDF) layers on the map; its ID, or "" when cancelled.</summary>
        public static string GetLiveSelectUDFAsset(Form pOwner, AssetIDType nAssetIDType)
        {
            return GetLiveSelectAsset(pOwner, nAssetIDType);
        }

        /// <summary>
        /// Picks assets of the given ID type on the map one after another, handing each picked ID
        /// to pAfterSelected, until the selection is cancelled.
        /// </summary>
        public static async void ContinueSelectAsset(AssetIDType nAssetIDType, Action<int, string> pAfterSelected)
        {
            string sToolBefore = FrameworkApplication.CurrentTool;
            while (TryBeginWorkspaceLiveSelect(new LiveSelectInfo(LiveSelectType.LST_POINT, nAssetIDType), out _))
            {
                m_sToolBeforeLiveSelect = sToolBefore;
                object pResult = await WaitForWorkspaceLiveSelectionAsync();
                if (pResult == null) return;
                pAfterSelected?.Invoke((int)nAssetIDType, pResult.ToString());
            }
        }

        /// <summary>A line drawn on the map (its geometry), or null when cancelled.</summary>
        public static object GetLiveSelectLine(Form pOwner)
        {
            return RunLiveSelect(pOwner, new LiveSelectInfo(LiveSelectType.LST_LINE, AssetIDType.Node));
        }

        /// <summary>A polygon drawn on the map, or null when cancelled.</summary>
        public static object GetLiveSelectPolygon(Form pOwner)
        {
            return RunLiveSelect(pOwner, new LiveSelectInfo(LiveSelectType.PickPolygon, AssetIDType.Node));
        }

        /// <summary>Picks a feature of the given background layer on the map; its shape, or null when cancelled.</summary>
        public static ArcGIS.Core.Geometry.Geometry GetLiveSelectBackgroundFeatureGeomtry(Form pOwner, ArcGIS.Desktop.Mapping.FeatureLayer pLayer)
        {
            LiveSelectInfo pInfo = new LiveSelectInfo(LiveSelectType.Feature, AssetIDType.Node) { TargetLayer = pLayer };
            return RunLiveSelect(pOwner, pInfo) == null ? null : pInfo.Geometry as ArcGIS.Core.Geometry.Geometry;
        }

        /// <summary>A location clicked on the map, or null when cancelled.</summary>
        public static object GetLiveSelectLocation(Form pOwner)
        {
            return RunLiveSelect(pOwner, new LiveSelectInfo(LiveSelectType.PickLocation, AssetIDType.Node));
        }

        /// <summary>
        /// Hands the live select info to the live select map tool and waits, keeping the forms
        /// responsive, until the tool reports a pick or the selection is cancelled.
        /// </summary>
        private static object RunLiveSelect(Form pOwner, LiveSelectInfo pInfo)
        {
            AssetService pService = AssetService.GetInstance();
            if (pService == null)
                return null;
            pService.LiveSelectInfo = pInfo;
            m_sToolBeforeLiveSelect = FrameworkApplication.CurrentTool;
            FrameworkApplication.SetCurrentToolAsync(LiveSelectToolID);
            while (!pInfo.Succeeded && !pInfo.Canceled)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(20);
            }
            return pInfo.Succeeded ? pInfo.ReturnObject : null;
        }

        /// <summary>Ends a live selection in progress and gives the map back its previous tool.</summary>
        public static void CancelLiveSelect()
        {
            LiveSelectInfo pInfo = AssetService.GetInstance()?.LiveSelectInfo;
            if (pInfo != null && !pInfo.Succeeded)
                pInfo.Canceled = true;
            if (FrameworkApplication.CurrentTool == LiveSelectToolID)
                FrameworkApplication.SetCurrentToolAsync(string.IsNullOrEmpty(m_sToolBeforeLiveSelect) ? "esri_mapping_exploreTool" : m_sToolBeforeLiveSelect);
        }

        /// <summary>
        /// Starts the live select tool for one asset of the given ID type on behalf of the graph
        /// workspace, giving back the tool that was current so EndWorkspaceLiveSelection can
        /// restore it. False when there is no asset service.
        /// </summary>
        public static bool TryBeginWorkspaceLiveSelectAsset(AssetIDType nAssetIDType, out string previousToolId)
            => TryBeginWorkspaceLiveSelect(new LiveSelectInfo(LiveSelectType.LST_POINT, nAssetIDType), out previousToolId);

        /// <summary>Starts the live select tool for a line (a pipe or link path).</summary>
        public static bool TryBeginWorkspaceLiveSelectLine(out string previousToolId)
            => TryBeginWorkspaceLiveSelect(new LiveSelectInfo(LiveSelectType.LST_LINE, AssetIDType.Node), out previousToolId);

        private static bool TryBeginWorkspaceLiveSelect(LiveSelectInfo pInfo, out string previousToolId)
        {
            previousToolId = FrameworkApplication.CurrentTool;
            AssetService pService = AssetService.GetInstance();
            if (pService == null) return false;
            pService.LiveSelectInfo = pInfo;
            FrameworkApplication.SetCurrentToolAsync(LiveSelectToolID);
            return true;
        }

        /// <summary>Waits, keeping the forms responsive, for the pick; null when cancelled.</summary>
        public static object WaitForWorkspaceLiveSelection()
        {
            LiveSelectInfo pInfo = AssetService.GetInstance()?.LiveSelectInfo;
            if (pInfo == null) return null;
            while (!pInfo.Succeeded && !pInfo.Canceled)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(20);
            }
            return pInfo.Succeeded ? pInfo.ReturnObject : null;
        }

        /// <summary>Awaits the pick without blocking the UI thread; null when cancelled.</summary>
        public static async System.Threading.Tasks.Task<object> WaitForWorkspaceLiveSelectionAsync()
        {
            LiveSelectInfo pInfo = AssetService.GetInstance()?.LiveSelectInfo;
            if (pInfo == null) return null;
            while (!pInfo.Succeeded && !pInfo.Canceled)
                await System.Threading.Tasks.Task.Delay(20);
            return pInfo.Succeeded ? pInfo.ReturnObject : null;
        }

        /// <summary>The asset type of the last live pick, or -1 when nothing was picked.</summary>
        public static int GetSelectedAssetType()
        {
            LiveSelectInfo pInfo = AssetService.GetInstance()?.LiveSelectInfo;
            return pInfo != null && pInfo.Succeeded ? pInfo.ReturnType : -1;
        }

        /// <summary>Clears the last pick so the live select tool, still active, waits for the next one.</summary>
        public static void ResetWorkspaceLiveAssetSelection()
        {
            LiveSelectInfo pInfo = AssetService.GetInstance()?.LiveSelectInfo;
            if (pInfo == null) return;
            pInfo.Succeeded = false;
            pInfo.ReturnObject = null;
        }

        /// <summary>Ends the workspace's live selection and restores the tool that was current before it.</summary>
        public static void EndWorkspaceLiveSelection(string previousToolId)
        {
            LiveSelectInfo pInfo = AssetService.GetInstance()?.LiveSelectInfo;
            if (pInfo != null && !pInfo.Succeeded)
                pInfo.Canceled = true;
            if (FrameworkApplication.CurrentTool == LiveSelectToolID)
                FrameworkApplication.SetCurrentToolAsync(string.IsNullOrEmpty(previousToolId) ? "esri_mapping_exploreTool" : previousToolId);
        }
        #endregion

        /// <summary>Shows the About box with the licence state; nothing without licence information.</summary>
        public static void LuanchAboutAquaTwin()
        {
            using (frmAboutAquaTwin frm = new frmAboutAquaTwin())
            {
                if (!frm.Init(AppService.GetInstance()?.AppInfo))
                    return;
                IWin32Window pOwner = WinControl.GetMainWindow();
                if (pOwner == null) frm.ShowDialog();
                else frm.ShowDialog(pOwner);
            }
        }

        #region Help
        /// <summary>Opens the project's help file (water or sewer) at the given topic.</summary>
        public static void ShowHelp(Control pParent, int nTopicID)
        {
            OpenHelp(pParent, AssetService.GetInstance()?.GetHelpFile(), nTopicID);
        }

        /// <summary>Opens the asset management help file at the given topic.</summary>
        public static void ShowAssetHelp(Control pParent, int nTopicID)
        {
            OpenHelp(pParent, AssetService.GetInstance()?.GetAssetHelpFile(), nTopicID);
        }

        public static void LuanchHelpFile()
        {
            OpenHelp(null, AssetService.GetInstance()?.GetHelpFile(), 0);
        }

        private static void OpenHelp(Control pParent, string sHelpFile, int nTopicID)
        {
            if (string.IsNullOrEmpty(sHelpFile) || !File.Exists(sHelpFile))
            {
                ServiceModule.ShowMsg("Could not find the help file " + sHelpFile + ".", MessageCategory.Warning);
                return;
            }
            if (nTopicID > 0)
                Help.ShowHelp(pParent, sHelpFile, HelpNavigator.TopicId, nTopicID.ToString());
            else
                Help.ShowHelp(pParent, sHelpFile);
        }
        #endregion

        /// <summary>
        /// Closes this module's open forms before the project closes. False when one of them
        /// stays open (its closing was cancelled), so the project close is cancelled.
        /// </summary>
        public static bool CloseProjectBoundForms()
        {
            var pForms = System.Windows.Forms.Application.OpenForms.Cast<Form>()
                .Where(p => p.GetType().Assembly == typeof(AssetModule).Assembly).ToList();
            foreach (Form pForm in pForms)
            {
                pForm.Close();
                if (!pForm.IsDisposed && pForm.Visible)
                    return false;
            }
            return true;
        }
    }
}
