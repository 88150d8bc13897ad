/*
 * Drives the user flows for creating, cloning and editing three kinds of calibration records:
 * subcatchment, fireflow test and water. Each flow fetches or builds a record, may first ask for a
 * name through frmCreateNewCal, and then opens the matching edit dialog on that record. The name
 * dialog fills in the AssetNameInfo object it is given, and the flow reads the name and comment
 * back from it afterwards. A new or cloned record's name is added to the document tree through
 * DocWinData only when its edit dialog reports OK, and plain edits leave the tree alone. Clones
 * are made by a JSON round trip, so the copy is a new object separate from the one the service
 * returned.
 */
using CyneTra.Application;
using CyneTra.Core.API;
using CyneTra.Core.Basic;
using CyneTra.Core.Calibration;
using CyneTra.Core.Info;
using Newtonsoft.Json;

namespace CyneTra.AssetModule
{
    public class CalibUtl
    {
        /// <summary>
        /// Opens the editor for the subcatchment calibration named sName and returns silently if
        /// the service finds none. With bClone true, the user first names a copy, and that copy is
        /// edited instead of the fetched record.
        /// </summary>
        public static void EditSubcatchCalibration(string sName, bool bClone = false)
        {
            SubcatchCalibrationInfo calInfo = AssetService.GetInstance().GetSubcatchCalibrationInfo(sName);
            if (calInfo == null)
                return;

            if (bClone)
            {
                AssetNameInfo assetNameInfo = new AssetNameInfo();
                assetNameInfo.AssetNameType = AssetNameType.SubcatchCalibrationName;

                frmCreateNewCal frm = new frmCreateNewCal();
                // If Init fails, or the dialog is closed without OK, the flow ends before anything
                // is copied.
                if (!frm.Init(assetNameInfo))
                    return;
                frm.ShowDialog();

                if (!frm.m_bOK)
                    return;

                // An empty name is treated like a cancel, even after OK.
                if (string.IsNullOrEmpty(assetNameInfo.Name))
                    return;

                // Serializing and deserializing builds a new object graph that holds only the
                // members Json.NET writes, so editing the clone leaves the fetched record
                // untouched. The name and description are then replaced with the user's input
                // instead of the source's.
                calInfo = JsonConvert.DeserializeObject<SubcatchCalibrationInfo>(JsonConvert.SerializeObject(calInfo));
                calInfo.Name = assetNameInfo.Name;
                calInfo.Description = assetNameInfo.Comment;
            }

            frmEditSubcatchCal frm1 = new frmEditSubcatchCal();
            // If Init fails, the editor is never shown, and the tree step below still checks
            // m_bOK.
            if (frm1.Init(calInfo))
            {
                frm1.ShowDialog();
            }

            // A plain edit keeps its existing name, so only a clone needs a new tree entry.
            if(bClone && frm1.m_bOK )
            {
                DocWinData.Instance.AddSubcatchCalibrationToTree(calInfo.Name);
            }
        }

        /// <summary>
        /// Builds a new subcatchment calibration from a name and comment chosen by the user, then
        /// opens it for editing.
        /// </summary>
        public static void CreateNewSubcatchCalibration()
        {
            AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;

            // Returns at once when no AssetRegInfo is loaded; this check is the only use of the
            // value.
            if (assetRegInfo == null)
                return;

            AssetNameInfo assetNameInfo = new AssetNameInfo();
            assetNameInfo.AssetNameType = AssetNameType.SubcatchCalibrationName;

            frmCreateNewCal frm = new frmCreateNewCal();
            if (!frm.Init(assetNameInfo))
                return;
            frm.ShowDialog();

            if (!frm.m_bOK)
                return;

            if (string.IsNullOrEmpty(assetNameInfo.Name))
                return;

            // Only Name and Description are set here, and every other member keeps the default its
            // type gives it.
            SubcatchCalibrationInfo calInfo = new SubcatchCalibrationInfo
            {
                Name = assetNameInfo.Name,
                Description = assetNameInfo.Comment,
            };


            frmEditSubcatchCal frm1 = new frmEditSubcatchCal();
            if (frm1.Init(calInfo))
            {
                frm1.ShowDialog();
                // If the user names a record but then cancels the editor, nothing is added to the
                // tree.
                if(frm1.m_bOK)
                {
                    DocWinData.Instance.AddSubcatchCalibrationToTree(calInfo.Name);
                }
            }
        }

        /// <summary>
        /// Follows the same steps as EditSubcatchCalibration for fireflow test records, with the
        /// fireflow editor and its tree call.
        /// </summary>
        public static void EditFireflowTest(string sName, bool bClone = false)
        {
            FireflowTestCalInfo calInfo = AssetService.GetInstance().GetFireflowTestInfo(sName);
            if (calInfo == null)
                return;

            if (bClone)
            {
                AssetNameInfo assetNameInfo = new AssetNameInfo();
                assetNameInfo.AssetNameType = AssetNameType.SubcatchCalibrationName;

                frmCreateNewCal frm = new frmCreateNewCal();
                if (!frm.Init(assetNameInfo))
                    return;
                frm.ShowDialog();

                if (!frm.m_bOK)
                    return;

                if (string.IsNullOrEmpty(assetNameInfo.Name))
                    return;

                // Makes the clone by the same JSON round trip, so the edited copy is a separate
                // FireflowTestCalInfo object.
                calInfo = JsonConvert.DeserializeObject<FireflowTestCalInfo>(JsonConvert.SerializeObject(calInfo));
                calInfo.Name = assetNameInfo.Name;
                calInfo.Description = assetNameInfo.Comment;
            }

            frmEditFireflowTestCal frm1 = new frmEditFireflowTestCal ();
            if (frm1.Init(calInfo))
            {
                frm1.ShowDialog();
            }

            // Only a confirmed clone is added to the tree, under the new name.
            if (bClone && frm1.m_bOK)
            {
                DocWinData.Instance.AddFireflowTestToTree(calInfo.Name);
            }
        }

        /// <summary>
        /// Follows the same steps as CreateNewSubcatchCalibration, but builds and registers a
        /// FireflowTestCalInfo.
        /// </summary>
        public static void CreateNewFireflowTest()
        {
            AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;

            if (assetRegInfo == null)
                return;

            AssetNameInfo assetNameInfo = new AssetNameInfo();
            assetNameInfo.AssetNameType = AssetNameType.SubcatchCalibrationName;

            frmCreateNewCal frm = new frmCreateNewCal();
            if (!frm.Init(assetNameInfo))
                return;
            frm.ShowDialog();

            if (!frm.m_bOK)
                return;

            if (string.IsNullOrEmpty(assetNameInfo.Name))
                return;

            FireflowTestCalInfo calInfo = new FireflowTestCalInfo
            {
                Name = assetNameInfo.Name,
                Description = assetNameInfo.Comment,
            };


            frmEditFireflowTestCal frm1 = new frmEditFireflowTestCal();
            if (frm1.Init(calInfo))
            {
                frm1.ShowDialog();
                if (frm1.m_bOK)
                {
                    // The tree entry is added only after the user confirms the new record in its
                    // editor.
                    DocWinData.Instance.AddFireflowTestToTree(calInfo.Name);
                }
            }
        }

        /// <summary>
        /// Follows the same steps as EditSubcatchCalibration for water calibration records, with
        /// frmEditWaterCal and the water tree call.
        /// </summary>
        public static void EditWaterCalibration(string sName, bool bClone = false)
        {
            WaterCalibrationInfo calInfo = AssetService.GetInstance().GetWaterCalibrationInfo(sName);
            if (calInfo == null)
                return;

            if (bClone)
            {
                AssetNameInfo assetNameInfo = new AssetNameInfo();
                assetNameInfo.AssetNameType = AssetNameType.SubcatchCalibrationName;

                frmCreateNewCal frm = new frmCreateNewCal();
                if (!frm.Init(assetNameInfo))
                    return;
                frm.ShowDialog();

                if (!frm.m_bOK)
                    return;

                if (string.IsNullOrEmpty(assetNameInfo.Name))
                    return;

                // The JSON round trip gives a separate WaterCalibrationInfo, so changes made in
                // the editor do not reach the fetched record.
                calInfo = JsonConvert.DeserializeObject<WaterCalibrationInfo>(JsonConvert.SerializeObject(calInfo));
                calInfo.Name = assetNameInfo.Name;
                calInfo.Description = assetNameInfo.Comment;
            }

            frmEditWaterCal frm1 = new frmEditWaterCal();
            if (frm1.Init(calInfo))
            {
                frm1.ShowDialog();
            }

            // A plain edit never changes the tree, even when it is confirmed.
            if (bClone && frm1.m_bOK)
            {
                DocWinData.Instance.AddWaterCalibrationToTree(calInfo.Name);
            }
        }

        /// <summary>
        /// Follows the same steps as CreateNewSubcatchCalibration, but builds a
        /// WaterCalibrationInfo.
        /// </summary>
        public static void CreateNewWaterCalibration()
        {
            AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;

            if (assetRegInfo == null)
                return;

            AssetNameInfo assetNameInfo = new AssetNameInfo();
            assetNameInfo.AssetNameType = AssetNameType.SubcatchCalibrationName;

            frmCreateNewCal frm = new frmCreateNewCal();
            if (!frm.Init(assetNameInfo))
                return;
            frm.ShowDialog();

            if (!frm.m_bOK)
                return;

            if (string.IsNullOrEmpty(assetNameInfo.Name))
                return;

            WaterCalibrationInfo calInfo = new WaterCalibrationInfo
            {
                Name = assetNameInfo.Name,
                Description = assetNameInfo.Comment,
            };


            frmEditWaterCal frm1 = new frmEditWaterCal();
            if (frm1.Init(calInfo))
            {
                frm1.ShowDialog();
                // Cancelling the water editor drops the new record without adding a tree entry.
                if (frm1.m_bOK)
                {
                    DocWinData.Instance.AddWaterCalibrationToTree(calInfo.Name);
                }
            }
        }
    }
}
