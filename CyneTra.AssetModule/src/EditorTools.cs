/*
 * Static helpers used as editing callbacks: each takes its value as an object and reports with a
 * bool whether anything was edited or picked. The dialog editors cast the value to a SWMM or water
 * type, hand it to a form's Init, show the form modally, and return true only when the form's flag
 * is set afterwards. The pattern and curve editors do no UI work here: they send a model command
 * keyed by a string ID and then mark the digital twin dirty. The pickers show a prompt, wait for a
 * live map selection filtered by asset type, and write the chosen ID into a MapAssetPicker.
 */
using CyneTra.AssetModule.Water;
using ArcGIS.Core.Data;
using ArcGIS.Core.Events;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Editing.Events;
using ArcGIS.Desktop.KnowledgeGraph;
using ArcGIS.Desktop.Mapping;
using CsvHelper;
using DevExpress.Utils.Threading;
using DevExpress.XtraReports.UI;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Editor.SWMM;
using CyneTra.Editor.Water;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using Prism.Mvvm;
using System;
using System.Drawing.Drawing2D;
using System.Reflection.Emit;
using System.Windows;
using System.Windows.Forms;
using MessageBox = System.Windows.Forms.MessageBox;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// All members are static, so no state carries over between calls. Most methods cast their
    /// object argument directly, so a value of the wrong type throws InvalidCastException instead
    /// of returning false.
    /// </summary>
    public class EditorTools
    {

        #region Dialogs

        public static bool EditTreatment(object pValue)
        {
            CyneTra.AssetModule.SWMM.frmTreatment pfrm = new SWMM.frmTreatment();
            // A null value casts to null and is passed to Init as is. If Init returns false, the
            // method returns before the dialog is shown.
            if (pfrm.Init((CyneTra.Editor.SWMM.Treatment)pValue) == false) return false;
            pfrm.ShowDialog();
            // The flag is read after ShowDialog returns, so any way of closing the form that
            // leaves it false produces a false result.
            if (pfrm.m_bOK == false) return false;
            pValue = pfrm.m_pValue;
            return true;
        }

        public static bool EditPattern(object pValue)
        {
            // A null ID returns false before any command is sent. A non-string value throws on the
            // cast below.
            if(pValue==null) return false;
            string uid=(string)pValue;
            // The command carries only the type and the ID, so the actual editing happens inside
            // ModelService.
            CyneTra.Application.ModelService.GetInstance().RunModelCmd(new Core.Water.ModelCmdInfo() { ModelCmdType = Core.Water.ModelCmdType.EditTimePattern, ID = uid });
            // The dirty flag is set as soon as RunModelCmd returns, whether or not the edit
            // changed anything, and the method then always returns true.
            CyneTra.Application.AssetService.GetInstance().IsDigitalTwinDirty = true;
            return true;
        }
        public static bool EditCurve(object pValue)
        {
            if (pValue == null) return false;
            string uid = (string)pValue;
            // This is the same flow as EditPattern, differing only in the command type.
            CyneTra.Application.ModelService.GetInstance().RunModelCmd(new Core.Water.ModelCmdInfo() { ModelCmdType = Core.Water.ModelCmdType.EditCurve, ID = uid });
            CyneTra.Application.AssetService.GetInstance().IsDigitalTwinDirty = true;
            return true;
        }

        public static bool EditCoverage(object pValue)
        {
            CyneTra.AssetModule.SWMM.frmCoverage pfrm = new CyneTra.AssetModule.SWMM.frmCoverage();
            // This form follows the same Init, ShowDialog and m_bOK sequence as EditTreatment.
            if (pfrm.Init((CyneTra.Editor.SWMM.Coverage)pValue) == false) return false;
            pfrm.ShowDialog();
            if (pfrm.m_bOK == false) return false;
            pValue = pfrm.m_pValue;
            return true;
        }



        public static bool EditSubcatchOutlet(object pValue)
        {
            CyneTra.AssetModule.SWMM.frmSubcatchOutlet pfrm = new CyneTra.AssetModule.SWMM.frmSubcatchOutlet();
            if (pfrm.Init((CyneTra.Editor.SWMM.SubcatchOutlet)pValue) == false) return false;
            pfrm.ShowDialog();
            if (pfrm.m_bOK == false) return false;
            pValue = pfrm.m_pValue;
            return true;
        }
        public static bool EditLoading(object pValue)
        {
            CyneTra.AssetModule.SWMM.frmLoading pfrm = new CyneTra.AssetModule.SWMM.frmLoading();
            if (pfrm.Init((CyneTra.Editor.SWMM.Loading)pValue) == false) return false;
            pfrm.ShowDialog();
            if (pfrm.m_bOK == false) return false;
            pValue = pfrm.m_pValue;
            return true;
        }
        public static bool EditLIDUsage(object pValue)
        {
            CyneTra.AssetModule.SWMM.frmLIDUsage pfrm = new CyneTra.AssetModule.SWMM.frmLIDUsage();
            if (pfrm.Init((CyneTra.Editor.SWMM.LIDUsage)pValue) == false) return false;
            pfrm.ShowDialog();
            if (pfrm.m_bOK == false) return false;
            pValue = pfrm.m_pValue;
            return true;
        }


        public static bool EditPollutant(object pValue)
        {
            CyneTra.Editor.SWMM.frmPollutant pfrm = new CyneTra.Editor.SWMM.frmPollutant();
            // This form comes from the Editor namespace rather than AssetModule. It takes an extra
            // boolean in Init and reports through m_bSave instead of m_bOK.
            if (pfrm.Init((CyneTra.Editor.SWMM.Pollutant)pValue, false) == false) return false;
            pfrm.ShowDialog();
            if (pfrm.m_bSave == false) return false;
            pValue = pfrm.m_pValue;
            return true;
        }
        /// <summary>
        /// This is the only editor that takes its value by ref, so the caller receives the form's
        /// m_pValue on success.
        /// </summary>
        public static bool EditInflow(ref object pValue)
        {
            CyneTra.AssetModule.SWMM.frmInflow pfrm = new CyneTra.AssetModule.SWMM.frmInflow();
            CyneTra.Editor.SWMM.Inflow pInflow = new Editor.SWMM.Inflow();
            // Serializing and deserializing turns any value with a matching JSON shape into a new,
            // separate Inflow instance. A null value falls back to the default Inflow created
            // above.
            if(pValue!=null) pInflow = JsonConvert.DeserializeObject<CyneTra.Editor.SWMM.Inflow>(JsonConvert.SerializeObject(pValue));
            if (pfrm.Init(pInflow) == false) return false;
            pfrm.ShowDialog();
            if (pfrm.m_bOK == false) return false;
            // Because pValue is ref, this assignment replaces the caller's object. On any false
            // return, the caller's value is left untouched.
            pValue = pfrm.m_pValue;
            return true;
        }

        public static bool EditIdleFacility(object pValue)
        {
            CyneTra.AssetModule.Water.frmIdleFacility pfrm = new CyneTra.AssetModule.Water.frmIdleFacility();
            // This is the water-side counterpart of the SWMM dialog editors, using the same Init,
            // ShowDialog and m_bOK sequence.
            if (pfrm.Init((CyneTra.Editor.Water.IdleFacility)pValue) == false) return false;
            pfrm.ShowDialog();
            if (pfrm.m_bOK == false) return false;
            pValue = pfrm.m_pValue;
            return true;
        }

        public static bool EditFlowDirectionTracker(object pValue)
        {
            CyneTra.AssetModule.Water.frmFlowDirectionTracker pfrm = new frmFlowDirectionTracker();
            if (pfrm.Init((CyneTra.Editor.Water.FlowDirectionTracker)pValue) == false) return false;
            pfrm.ShowDialog();
            if (pfrm.m_bOK == false) return false;
            pValue = pfrm.m_pValue;
            return true;
        }
        #endregion

        #region Pickers

        public static bool PickOutlet(object pValue)
        {
            // The prompt is shown before the call that waits for the user's selection.
            CyneTra.Application.ServiceModule.ShowMsg("Please select a node or subcatchment.");
            // The filter admits both SWMM nodes and subcatchments. A null or empty result means
            // nothing was picked, and the picker object is not touched.
            var selectedAssets = AssetModule.GetLiveSelectAsset(null, AssetIDType.SWMMNodeAndSubcatchment);
            if (String.IsNullOrEmpty(selectedAssets) == true) return false;
            // The cast happens only after a selection is made, so a wrong type fails after the
            // user has already picked.
            CyneTra.Editor.MapAssetPicker pPicker = (CyneTra.Editor.MapAssetPicker)pValue;
            pPicker.AssetID = selectedAssets;
            CyneTra.Application.ServiceModule.ShowMsg($"Outlet {selectedAssets} has been selected.");
            return true;
        }



        public static bool PickNode(object pValue)
        {
            CyneTra.Application.ServiceModule.ShowMsg("Please select a node.");
            var selectedAssets = AssetModule.GetLiveSelectAsset(null, AssetIDType.WaterNode);
            if (String.IsNullOrEmpty(selectedAssets) == true) return false;
            CyneTra.Editor.MapAssetPicker pPicker = (CyneTra.Editor.MapAssetPicker)pValue;
            pPicker.AssetID = selectedAssets;
            CyneTra.Application.ServiceModule.ShowMsg($"Node {selectedAssets} has been selected.");
            return true;
        }
        public static bool PickJunction(object pValue)
        {
            CyneTra.Application.ServiceModule.ShowMsg("Please select a junction.");
            // The Win32 handle of the WPF main window is obtained so EnableWindow can turn its
            // input back on. This matters when a modal dialog has disabled the window while the
            // user needs to click the map.
            var wpfHandle = new System.Windows.Interop.WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
            WinAPI.EnableWindow(wpfHandle, true);
            var selectedAssets = AssetModule.GetLiveSelectAsset(null, AssetIDType.WaterJunction);
            if (String.IsNullOrEmpty(selectedAssets) == true) return false;
            CyneTra.Editor.MapAssetPicker pPicker = (CyneTra.Editor.MapAssetPicker)pValue;
            pPicker.AssetID = selectedAssets;
            CyneTra.Application.ServiceModule.ShowMsg($"Junction {selectedAssets} has been selected.");
            return true;
        }
        public static bool PickPipe(object pValue)
        {
            CyneTra.Application.ServiceModule.ShowMsg("Please select a pipe.");
            // The only differences from PickNode are the asset filter and the message text.
            var selectedAssets = AssetModule.GetLiveSelectAsset(null, AssetIDType.WaterPipe);
            if (String.IsNullOrEmpty(selectedAssets) == true) return false;
            CyneTra.Editor.MapAssetPicker pPicker = (CyneTra.Editor.MapAssetPicker)pValue;
            pPicker.AssetID = selectedAssets;
            CyneTra.Application.ServiceModule.ShowMsg($"Pipe {selectedAssets} has been selected.");
            return true;
        }
        #endregion

    }
}
