/*
 * Two linked combos drive the UDF views. ComboUDFZone lists the UDF folders from AssetService, and
 * ComboUDFSequence lists the sequences of the zone chosen there. Choosing a zone stores it as the
 * registry's active zone and rebuilds the sequence list. Choosing a sequence draws its map through
 * UDFMapping and then stores it as the active sequence. Both classes hold their latest instance in
 * a static field, so the buttons can read and step the selections without a reference to the
 * combo. Previous, Next and AutoNext move the index, and AutoNext runs as a timed loop that the
 * shared m_bStop flag ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using ArcGIS.Desktop.Core.Events;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using CyneTra.AssetModule;
using CyneTra.Application;
using System.Windows;

namespace CyneTra.ArcGISProUI
{
    internal class ComboUDFSequence : ComboBox
    {
        private bool _isInitialized = false;

        private static ComboUDFSequence? _instance;

        /// <summary>
        /// This is a static flag shared by AutoNext and Stop. AutoNext clears it at the start of
        /// each run, so an earlier Stop does not cancel a new run.
        /// </summary>
        private static bool m_bStop = false;
        public ComboUDFSequence()
        {
            // The instance is stored before filling, because the static UpdateCombo returns at
            // once while _instance is null.
            _instance = this;

            UpdateCombo();
        }

        public static string GetComboText()
        {
            string sType = "";

            if (_instance != null)
            {
                sType = _instance.Text;
            }

            return sType;
        }

        /// <summary>
        /// The list is cleared first, so any failed check below leaves the combo empty. Enabled is
        /// only ever set to true here, never back to false.
        /// </summary>
        public static void UpdateCombo()
        {
            if (_instance == null) return;
            _instance.Clear();

            string sZone = ComboUDFZone.GetComboText();
            if (string.IsNullOrEmpty(sZone)) return;

            if (AssetService.GetInstance() == null) return;

            Core.Info.AssetRegInfo? pRegInfo = AssetService.GetInstance().AssetRegInfo;
            // Sequences are listed only for water registrations.
            if (pRegInfo == null ||
                pRegInfo.IsWater() == false) return;

            Core.UDF.UDFZoneInfo? pZoneInfo = AssetService.GetInstance().GetUDFZoneInfo(sZone);
            if (pZoneInfo == null ||
                pZoneInfo.Sequences == null ||
                pZoneInfo.Sequences.Count < 1) return;

            ComboBoxItem? pCboItem = null;
            foreach (Core.UDF.UDFSequenceInfo pSeqInfo in pZoneInfo.Sequences)
            {
                string sSeqID = pSeqInfo.Name;
                if (string.IsNullOrEmpty(sSeqID))
                    continue;

                ComboBoxItem pTempCboItem = new ComboBoxItem(sSeqID);

                _instance.Add(pTempCboItem);

                // The registry's active sequence is reselected if it is still in the list;
                // otherwise the code below falls back to the first item.
                if (!string.IsNullOrEmpty(pRegInfo.UDFActiveSeq) &&
                    sSeqID == pRegInfo.UDFActiveSeq)
                {
                    pCboItem = pTempCboItem;
                }
            }

            if (pCboItem == null &&
                _instance.ItemCollection != null &&
                _instance.ItemCollection.FirstOrDefault() != null)
                pCboItem = (ComboBoxItem)_instance.ItemCollection.FirstOrDefault()!;

            if (pCboItem != null)
            {
                _instance.SelectedItem = pCboItem;
                _instance.Enabled = true;
            }
        }

        /// <summary>
        /// This works like the parameterless UpdateCombo, but it takes the zone info and the
        /// sequence to select from the caller. It skips the zone, service and water checks, and a
        /// null zone info simply leaves the combo empty.
        /// </summary>
        public static void UpdateCombo(Core.UDF.UDFZoneInfo? pZoneInfo, string sSeqID)
        {
            if (_instance == null) return;
            _instance.Clear();

            ComboBoxItem? pCboItem = null;
            if (pZoneInfo != null && 
                pZoneInfo.Sequences != null)
            {
                foreach (Core.UDF.UDFSequenceInfo pSeqInfo in pZoneInfo.Sequences)
                {
                    string sSeqName = pSeqInfo.Name;
                    if (string.IsNullOrEmpty(sSeqName))
                        continue;

                    ComboBoxItem pTempCboItem = new ComboBoxItem(sSeqName);

                    _instance.Add(pTempCboItem);

                    if (!string.IsNullOrEmpty(sSeqID) &&
                        sSeqName == sSeqID)
                    {
                        pCboItem = pTempCboItem;
                    }
                }
            }

            if (pCboItem == null &&
                _instance.ItemCollection != null &&
                _instance.ItemCollection.FirstOrDefault() != null)
            {
                pCboItem = (ComboBoxItem)_instance.ItemCollection.FirstOrDefault()!;
            }

            if (pCboItem != null)
            {
                _instance.SelectedItem = pCboItem;
                _instance.Enabled = true;
            }
        }

        public static void Previous()
        {
            if (_instance == null ||
                _instance.ItemCollection == null) return;

            int nCount = _instance.ItemCollection.Count;
            if (nCount < 1) return;

            // At index 0, or with no selection (index -1), the index stays as it is.
            if (_instance.SelectedIndex <= 0) return;
            _instance.SelectedIndex--;
        }

        public static void Next()
        {
            if (_instance == null ||
                _instance.ItemCollection == null) return;

            int nCount = _instance.ItemCollection.Count;
            if (nCount < 1) return;

            if (_instance.SelectedIndex >= nCount - 1) return;
            _instance.SelectedIndex++;
        }

        /// <summary>
        /// Example: with 4 items and index 1 selected, the loop steps to 2 and then 3, waiting 500
        /// ms before each step, and ends when the last index is reached. nCount is read once before
        /// the loop.
        /// </summary>
        public static async void AutoNext()
        {
            m_bStop = false;
            if (_instance == null || 
                _instance.ItemCollection == null) return;

            int nCount = _instance.ItemCollection.Count;
            if (nCount < 1) return;

            while (_instance.SelectedIndex < nCount - 1)
            {
                await Task.Delay(500);

                // The increment is marshalled to the WPF dispatcher so that the selection change,
                // and the map redraw it triggers, run on the UI thread.
                await System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => 
                {
                    _instance.SelectedIndex++;
                }));

                // The flag is checked only after an increment, so a Stop during the delay still
                // allows one more step.
                if (m_bStop) return;
            }
        }

        public static void Stop()
        {
            m_bStop = true;
        }

        /// <summary>
        /// This is async void. Any exception thrown before or during the map apply ends the handler
        /// without updating UDFActiveSeq.
        /// </summary>
        protected override async void OnSelectionChange(ComboBoxItem item)
        {
            try
            {
                if (item == null) return;
                string sSeq = item.Text;
                if (string.IsNullOrEmpty(sSeq)) return;
                if (_instance == null) return;

                string sZone = ComboUDFZone.GetComboText();
                if (string.IsNullOrEmpty(sZone)) return;

                if (AssetService.GetInstance() == null) return;

                Core.Info.AssetRegInfo? pRegInfo = AssetService.GetInstance().AssetRegInfo;
                if (pRegInfo == null ||
                    pRegInfo.IsWater() == false) return;

                Core.UDF.UDFZoneInfo? pZoneInfo = AssetService.GetInstance().GetUDFZoneInfo(sZone);
                if (pZoneInfo == null ||
                    pZoneInfo.Sequences == null ||
                    pZoneInfo.Sequences.Count < 1) return;

                // The match is by name. Order is the sequence's own Order value, not its index in
                // the combo.
                Core.UDF.UDFSequenceInfo? pSeqInfo = pZoneInfo.Sequences.FirstOrDefault(p => p.Name == sSeq);
                if (pSeqInfo == null) return;

                await UDFMapping.ApplyUDFSequenceMap(sZone, sSeq, pSeqInfo.Order);
                // The active sequence is recorded only after the map has been applied, so the
                // parameterless UpdateCombo later reselects it.
                pRegInfo.UDFActiveSeq = sSeq;
            }
            catch (Exception)
            {

            }
        }
    }

    internal class ComboUDFZone : ComboBox
    {
        private bool _isInitialized = false;

        private static ComboUDFZone? _instance;
        public ComboUDFZone()
        {
            // The instance is stored before filling, because the static UpdateCombo returns while
            // _instance is null.
            _instance = this;
            UpdateCombo();
        }

        public static string GetComboText()
        {
            string sType = "";

            // The text comes from the selected item, not Text, and it is empty when nothing is
            // selected.
            if (_instance != null && _instance.SelectedItem != null)
            {
                sType = _instance.SelectedItem.ToString()!;
            }

            return sType;
        }

        /// <summary>
        /// The zone list is rebuilt from AssetService.GetUDFFolders. The registry's active zone is
        /// selected if present, else the first folder. As in the sequence combo, the list is
        /// cleared first, so an early return leaves it empty.
        /// </summary>
        public static void UpdateCombo()
        {
            if (_instance == null) return;
            _instance.Clear();

            if (AssetService.GetInstance() == null) return;

            Core.Info.AssetRegInfo? pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            string sActiveFolder = pRegInfo.UDFActiveZone;

            List<string>? aFolders = AssetService.GetInstance().GetUDFFolders();

            ComboBoxItem? pCboItem = null;
            if (aFolders != null &&
                aFolders.Count > 0)
            {
                foreach (string sFolder in aFolders)
                {
                    string item = sFolder;
                    if (string.IsNullOrEmpty(item))
                        continue;

                    ComboBoxItem pTempCboItem = new ComboBoxItem(item);

                    _instance.Add(pTempCboItem);

                    if (item == sActiveFolder)
                        pCboItem = pTempCboItem;
                }
            }

            if (pCboItem == null &&
                _instance.ItemCollection != null &&
                _instance.ItemCollection.FirstOrDefault() != null)
                pCboItem = (ComboBoxItem)_instance.ItemCollection.FirstOrDefault()!;

            if (pCboItem != null)
            {
                _instance.SelectedItem = pCboItem;
                _instance.Enabled = true;
            }
        }

        protected override void OnSelectionChange(ComboBoxItem item)
        {
            if (item == null) return;
            if (string.IsNullOrEmpty(item.Text)) return;

            if (item == null) return;
            if (string.IsNullOrEmpty(item.Text)) return;

            if (AssetService.GetInstance() == null) return;

            Core.Info.AssetRegInfo? pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            // The sequence combo is rebuilt only when the zone actually changes. UDFActiveZone is
            // set first, and the sequence rebuild then reads this combo's selected zone.
            if (pRegInfo.UDFActiveZone != item.Text)
            {
                pRegInfo.UDFActiveZone = item.Text;

                ComboUDFSequence.UpdateCombo();
            }
        }
    }
}
