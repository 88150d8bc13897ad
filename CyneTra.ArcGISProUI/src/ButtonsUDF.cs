/*
 * Toolbar buttons for the UDF tools: each click handler gates the action on the Water Pro license
 * and then calls into UDFUtl, UDFMapping or the ComboUDFSequence static helpers. The first five
 * buttons also need a zone selected in ComboUDFZone. They check for that before the license, so an
 * empty zone ends the click with no message. The navigation and stop buttons only need the
 * license. Every handler that gets past its checks marks the current project dirty after its
 * action, including the pure navigation and zoom actions.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Contracts;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Common;
using CyneTra.Core.UDF;

namespace CyneTra.ArcGISProUI
{
    public class ButtonsUDFZone : Button
    {
        protected override void OnClick()
        {
            // The zone text comes from the selected combo item and is empty when the zone combo
            // has no instance or no selection.
            string sType = ComboUDFZone.GetComboText();
            if (string.IsNullOrEmpty(sType)) return;
            if (!AssetModule.AssetModule.IsWaterProLicenseEligible())
            {
                ServiceModule.ShowMsg("This function requires an AquaTwin Water Pro license.", MessageCategory.Warn, null);
                return;
            }

            // The sequence text may be empty when the sequence combo holds no items, and it is
            // passed on unchecked.
            string sSeqID = ComboUDFSequence.GetComboText();

            // The false flag and the sequence name go straight to UDFUtl.EditUDFZone together with
            // the zone.
            UDFUtl.EditUDFZone(sType, false, sSeqID);

            Project.Current.SetDirty(true);
        }
    }

    public class ButtonsUDFZoom : Button
    {
        protected override void OnClick()
        {
            string sType = ComboUDFZone.GetComboText();
            if (string.IsNullOrEmpty(sType)) return;
            if (!AssetModule.AssetModule.IsWaterProLicenseEligible())
            {
                ServiceModule.ShowMsg("This function requires an AquaTwin Water Pro license.", MessageCategory.Warn, null);
                return;
            }

            // This zooms to whatever sequence map was last applied through the sequence combo's
            // selection handler.
            UDFMapping.ZoomActiveSequence();

            Project.Current.SetDirty(true);
        }
    }

    public class ButtonsUDFClearMap : Button
    {
        protected override void OnClick()
        {
            string sType = ComboUDFZone.GetComboText();
            if (string.IsNullOrEmpty(sType)) return;
            if (!AssetModule.AssetModule.IsWaterProLicenseEligible())
            {
                ServiceModule.ShowMsg("This function requires an AquaTwin Water Pro license.", MessageCategory.Warn, null);
                return;
            }

            // This clears the UDF map drawing but leaves the combos and the stored active zone and
            // sequence untouched.
            UDFMapping.ResetUDFMap();

            Project.Current.SetDirty(true);
        }

    }

    public class ButtonsUDFFlushBook : Button
    {
        protected override void OnClick()
        {
            string sType = ComboUDFZone.GetComboText();
            if (string.IsNullOrEmpty(sType)) return;
            if (!AssetModule.AssetModule.IsWaterProLicenseEligible())
            {
                ServiceModule.ShowMsg("This function requires an AquaTwin Water Pro license.", MessageCategory.Warn, null);
                return;
            }

            UDFUtl.FlushBook(sType);

            Project.Current.SetDirty(true);
        }
    }

    public class ButtonsUDFSequence : Button
    {
        protected override void OnClick()
        {
            // Only the zone is required here; the sequence read below may be empty and is passed
            // through as is.
            string sZone = ComboUDFZone.GetComboText();
            if (string.IsNullOrEmpty(sZone)) return;

            string sSeq = ComboUDFSequence.GetComboText();
            if (!AssetModule.AssetModule.IsWaterProLicenseEligible())
            {
                ServiceModule.ShowMsg("This function requires an AquaTwin Water Pro license.", MessageCategory.Warn, null);
                return;
            }

            UDFUtl.EditUDFSequence(sZone, sSeq);

            Project.Current.SetDirty(true);
        }
    }

    public class ButtonsUDFBackward : Button
    {
        protected override void OnClick()
        {
            if (!AssetModule.AssetModule.IsWaterProLicenseEligible())
            {
                ServiceModule.ShowMsg("This function requires an AquaTwin Water Pro license.", MessageCategory.Warn, null);
                return;
            }

            // Previous does nothing at the first item. Changing the index fires the sequence
            // combo's selection handler, which redraws the map for the new sequence.
            ComboUDFSequence.Previous();

            Project.Current.SetDirty(true);
        }
    }

    public class ButtonsUDFForward : Button
    {
        protected override void OnClick()
        {
            if (!AssetModule.AssetModule.IsWaterProLicenseEligible())
            {
                ServiceModule.ShowMsg("This function requires an AquaTwin Water Pro license.", MessageCategory.Warn, null);
                return;
            }

            // Next stops at the last item; for example, with 3 sequences and index 2 selected,
            // nothing happens.
            ComboUDFSequence.Next();

            Project.Current.SetDirty(true);
        }
    }

    public class ButtonsUDFAutoForward : Button
    {
        protected override void OnClick()
        {
            if (!AssetModule.AssetModule.IsWaterProLicenseEligible())
            {
                ServiceModule.ShowMsg("This function requires an AquaTwin Water Pro license.", MessageCategory.Warn, null);
                return;
            }

            // AutoNext is async void and returns at its first await, so SetDirty below runs before
            // the stepping is done.
            ComboUDFSequence.AutoNext();

            Project.Current.SetDirty(true);
        }
    }

    public class ButtonsUDFStop : Button
    {
        protected override void OnClick()
        {
            if (!AssetModule.AssetModule.IsWaterProLicenseEligible())
            {
                ServiceModule.ShowMsg("This function requires an AquaTwin Water Pro license.", MessageCategory.Warn, null);
                return;
            }

            // Stop only raises a flag that AutoNext checks after each step, so one more step can
            // still happen after this click.
            ComboUDFSequence.Stop();

            Project.Current.SetDirty(true);
        }
    }
}
