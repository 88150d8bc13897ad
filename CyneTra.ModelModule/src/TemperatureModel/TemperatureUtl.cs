/*
 * Runs the dialogs that create, edit and clone temperature models held by the asset service.
 * Editing looks a model up by name and opens the editor on it. Cloning first asks for a new name
 * and comment, copies the model through a JSON round trip, renames the copy and then opens the
 * editor on that copy. Creating builds an empty model from the entered name and comment before
 * opening the same editor. The clone and create paths add the model's name to the document tree
 * only when the editor reports OK, and a plain edit never touches the tree.
 */
using System.Windows;

using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Mapping;

using Newtonsoft.Json;

namespace CyneTra.ModelModule.TemperatureModel
{
    public class TemperatureUtl
    {
        public static void EditTemperatureModel(string sName, bool bClone = false)
        {
            Core.Info.TemperatureModelInfo info = Application.AssetService.GetInstance().GetTemperatureModelInfo(sName);
            if (info == null) return;

            if(bClone)
            {
                Core.Info.AssetNameInfo newAssetInfo = new Core.Info.AssetNameInfo();
                frmCreateNewTemperatureModel fm = new frmCreateNewTemperatureModel();
                if (!fm.Init(newAssetInfo)) return;
                fm.ShowDialog();
                
                if(!fm.m_bOK) return;
                if(string.IsNullOrEmpty(newAssetInfo.Name)) return;
                // Serialising and then deserialising yields a separate object, so the renaming
                // below leaves the stored model's name and description as they were.
                info = Newtonsoft.Json.JsonConvert.DeserializeObject<Core.Info.TemperatureModelInfo>(Newtonsoft.Json.JsonConvert.SerializeObject(info));
                info.Name = newAssetInfo.Name;
                info.Description = newAssetInfo.Comment;
            }

            frmEditTempModel frm = new frmEditTempModel();
            if(frm.Init(info, bClone))
            {
                frm.ShowDialog();
            }

            if (bClone && frm.m_bOK)
            {
                AssetModule.DocWinData.Instance.AddTempModelToTree(info.Name);
            }
        }

        public static void CreateNewTemperatureModel()
        {
            Core.Info.AssetRegInfo mdlRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            // Creation stops without any message when the asset service has no registration info.
            if (mdlRegInfo == null) return;

            Core.Info.AssetNameInfo info = new Core.Info.AssetNameInfo();
            frmCreateNewTemperatureModel fm = new frmCreateNewTemperatureModel();
            if (!fm.Init(info)) return;
            fm.ShowDialog();

            if (!fm.m_bOK) return;
            // A confirmed dialog with an empty name is handled like a cancel, and no model is
            // built.
            if (string.IsNullOrEmpty(info.Name)) return;

            Core.Info.TemperatureModelInfo sr = new Core.Info.TemperatureModelInfo();
            sr.Name = info.Name;
            sr.Description = info.Comment;

            frmEditTempModel frm = new frmEditTempModel();
            // This passes true, the same flag EditTemperatureModel passes when it clones a model.
            if(frm.Init(sr,true))
            {
                frm.ShowDialog();

                if(frm.m_bOK)
                {
                    AssetModule.DocWinData.Instance.AddTempModelToTree(sr.Name);
                }
            }
        }
    }
}
