/*
 * Runs the dialogs that create, edit and clone three kinds of calibration record: subcatchment
 * calibrations, fireflow tests and water calibrations. Each Create method asks for a name through
 * frmCreateNewCal and builds an empty record with that name and comment. It then opens the
 * matching edit form and adds the name to the data tree only if that form was confirmed. Each Edit
 * method loads the named record from AssetService and opens the same edit form. When cloning, it
 * first asks for a new name and works on a JSON deep copy.
 */
using CyneTra.Application;
using CyneTra.Core.Calibration;
using CyneTra.Core.Info;
using Newtonsoft.Json;

namespace CyneTra.AssetModule
{
    public class CalibUtl
    {
        /// <summary>
        /// Opens the named subcatchment calibration for editing, or a renamed copy of it when
        /// bClone is set. It returns without doing anything if the name is unknown, or if the
        /// naming dialog fails to initialise, is cancelled, or is left without a name.
        /// </summary>
        public static void EditSubcatchCalibration(string sName, bool bClone = false)
        {
            SubcatchCalibrationInfo? editInfo = AssetService.GetInstance().GetSubcatchCalibrationInfo(sName);
            if (editInfo == null) return;

            if (bClone)
            {
                AssetNameInfo nameInfo = new AssetNameInfo();
                nameInfo.AssetNameType = AssetNameType.Calibration;
                frmCreateNewCal createNew = new frmCreateNewCal();
                if (!createNew.Init(nameInfo)) return;
                createNew.ShowDialog();
                // The dialog must be confirmed and must leave a non-empty name; the name and
                // comment are read back from nameInfo after the dialog closes.
                if (!createNew.m_bOK) return;
                if (string.IsNullOrEmpty(nameInfo.Name)) return;
                // A Json.NET round trip builds a separate object, so renaming and editing the copy
                // leave the record returned by AssetService unchanged. Only members that Json.NET
                // serialises are carried over.
                editInfo = JsonConvert.DeserializeObject<SubcatchCalibrationInfo>(JsonConvert.SerializeObject(editInfo))!;
                editInfo.Name = nameInfo.Name;
                editInfo.Description = nameInfo.Comment;
            }

            frmEditSubcatchCal showForm = new frmEditSubcatchCal();
            if (showForm.Init(editInfo))
            {
                showForm.ShowDialog();
            }

            // Only a confirmed clone adds a tree entry; a plain edit adds nothing to the tree.
            if (bClone && showForm.m_bOK)
            {
                DocWinData.Instance.AddSubcatchCalibrationToTree(editInfo.Name);
            }

        }

        /// <summary>
        /// Does nothing unless asset registration info is loaded.
        /// </summary>
        public static void CreateNewSubcatchCalibration()
        {
            AssetRegInfo? pInfo = AssetService.GetInstance().AssetRegInfo;
            if (pInfo == null) return;

            AssetNameInfo nameInfo = new AssetNameInfo();
            nameInfo.AssetNameType = AssetNameType.Calibration;

            frmCreateNewCal createNew = new frmCreateNewCal();
            if (!createNew.Init(nameInfo)) return;
            createNew.ShowDialog();
            if (!createNew.m_bOK) return;
            if (string.IsNullOrEmpty(nameInfo.Name)) return;

            // Only the name and description are set here; every other field keeps its constructor
            // default until it is edited in the form.
            SubcatchCalibrationInfo insertInfo = new SubcatchCalibrationInfo();
            insertInfo.Name = nameInfo.Name;
            insertInfo.Description = nameInfo.Comment;

            frmEditSubcatchCal showForm = new frmEditSubcatchCal();
            if (showForm.Init(insertInfo))
            {
                showForm.ShowDialog();
                // The tree entry is added only when the edit form was confirmed; a cancelled new
                // record is not added to the tree.
                if (showForm.m_bOK)
                {
                    DocWinData.Instance.AddSubcatchCalibrationToTree(insertInfo.Name);
                }
            }
        }

        /// <summary>
        /// The same clone-or-edit sequence as EditSubcatchCalibration, for fireflow test records.
        /// </summary>
        public static void EditFireflowTest(string sName, bool bClone = false)
        {
            FireflowTestCalInfo? editInfo = AssetService.GetInstance().GetFireflowTestInfo(sName);
            if (editInfo == null) return;

            if (bClone)
            {
                AssetNameInfo nameInfo = new AssetNameInfo();
                // Fireflow test clones are also named through the Calibration name type.
                nameInfo.AssetNameType = AssetNameType.Calibration;
                frmCreateNewCal createNew = new frmCreateNewCal();
                if (!createNew.Init(nameInfo)) return;
                createNew.ShowDialog();
                if (!createNew.m_bOK) return;
                if (string.IsNullOrEmpty(nameInfo.Name)) return;
                // Deep copy by a JSON round trip, as for subcatchment calibrations, so the loaded
                // fireflow test stays untouched.
                editInfo = JsonConvert.DeserializeObject<FireflowTestCalInfo>(JsonConvert.SerializeObject(editInfo))!;
                editInfo.Name = nameInfo.Name;
                editInfo.Description = nameInfo.Comment;
            }

            frmEditFireflowTestCal showForm = new frmEditFireflowTestCal();
            if (showForm.Init(editInfo))
            {
                showForm.ShowDialog();
            }

            // A confirmed clone is added under the fireflow tests in the tree; editing an existing
            // test adds nothing.
            if (bClone && showForm.m_bOK)
            {
                DocWinData.Instance.AddFireflowTestToTree(editInfo.Name);
            }

        }

        /// <summary>
        /// The same create sequence as CreateNewSubcatchCalibration, adding the confirmed record to
        /// the tree's fireflow tests.
        /// </summary>
        public static void CreateNewFireflowTest()
        {
            AssetRegInfo? pInfo = AssetService.GetInstance().AssetRegInfo;
            if (pInfo == null) return;

            AssetNameInfo nameInfo = new AssetNameInfo();
            nameInfo.AssetNameType = AssetNameType.Calibration;

            frmCreateNewCal createNew = new frmCreateNewCal();
            if (!createNew.Init(nameInfo)) return;
            createNew.ShowDialog();
            if (!createNew.m_bOK) return;
            if (string.IsNullOrEmpty(nameInfo.Name)) return;

            FireflowTestCalInfo insertInfo = new FireflowTestCalInfo();
            insertInfo.Name = nameInfo.Name;
            insertInfo.Description = nameInfo.Comment;

            frmEditFireflowTestCal showForm = new frmEditFireflowTestCal();
            if (showForm.Init(insertInfo))
            {
                showForm.ShowDialog();
                if (showForm.m_bOK)
                {
                    DocWinData.Instance.AddFireflowTestToTree(insertInfo.Name);
                }
            }
        }

        /// <summary>
        /// The same clone-or-edit sequence as EditSubcatchCalibration, for water calibration
        /// records.
        /// </summary>
        public static void EditWaterCalibration(string sName, bool bClone = false)
        {
            WaterCalibrationInfo? editInfo = AssetService.GetInstance().GetWaterCalibrationInfo(sName);
            if (editInfo == null) return;

            if (bClone)
            {
                AssetNameInfo nameInfo = new AssetNameInfo();
                nameInfo.AssetNameType = AssetNameType.Calibration;
                frmCreateNewCal createNew = new frmCreateNewCal();
                if (!createNew.Init(nameInfo)) return;
                createNew.ShowDialog();
                if (!createNew.m_bOK) return;
                if (string.IsNullOrEmpty(nameInfo.Name)) return;
                // Deep copy by a JSON round trip, so the water calibration loaded from
                // AssetService is not renamed.
                editInfo = JsonConvert.DeserializeObject<WaterCalibrationInfo>(JsonConvert.SerializeObject(editInfo))!;
                editInfo.Name = nameInfo.Name;
                editInfo.Description = nameInfo.Comment;
            }

            frmEditWaterCal showForm = new frmEditWaterCal();
            if (showForm.Init(editInfo))
            {
                showForm.ShowDialog();
            }

            if (bClone && showForm.m_bOK)
            {
                DocWinData.Instance.AddWaterCalibrationToTree(editInfo.Name);
            }

        }

        /// <summary>
        /// The same create sequence as CreateNewSubcatchCalibration, for water calibrations;
        /// nothing happens without registration info.
        /// </summary>
        public static void CreateNewWaterCalibration()
        {
            AssetRegInfo? pInfo = AssetService.GetInstance().AssetRegInfo;
            if (pInfo == null) return;

            AssetNameInfo nameInfo = new AssetNameInfo();
            nameInfo.AssetNameType = AssetNameType.Calibration;

            frmCreateNewCal createNew = new frmCreateNewCal();
            if (!createNew.Init(nameInfo)) return;
            createNew.ShowDialog();
            if (!createNew.m_bOK) return;
            if (string.IsNullOrEmpty(nameInfo.Name)) return;

            WaterCalibrationInfo insertInfo = new WaterCalibrationInfo();
            insertInfo.Name = nameInfo.Name;
            insertInfo.Description = nameInfo.Comment;

            frmEditWaterCal showForm = new frmEditWaterCal();
            if (showForm.Init(insertInfo))
            {
                showForm.ShowDialog();
                if (showForm.m_bOK)
                {
                    DocWinData.Instance.AddWaterCalibrationToTree(insertInfo.Name);
                }
            }
        }
    }
}
