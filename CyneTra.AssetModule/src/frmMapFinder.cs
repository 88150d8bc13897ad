/*
 * Lets the user look up a node, link or subcatchment by ID, show its neighbours, and select, flash
 * or open data for the result on the active map. When a water or sewer model is loaded, the model
 * resolves the ID, its type code and its neighbours; otherwise only the map layer for junctions,
 * pipes, conduits or subcatchments is searched, and no neighbours are listed. A successful Find
 * stores the type code and ID in m_nAssetType and m_sID, which the Zoom button and clicks in the
 * ID box reuse. Choosing an item in the neighbour list flashes it on the map, and double-clicking
 * opens its data. Init must be called after construction: it sets the starting radio button, which
 * also resets the panel through SetControlStatus.
 */
#nullable disable
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// UI of Map Finder
    /// </summary>
    internal partial class frmMapFinder : System.Windows.Forms.Form
    {
        /// <summary>
        /// ID of the last asset a search found, as the model or map returned it; empty while
        /// nothing is found.
        /// </summary>
        private string m_sID = "";
        /// <summary>
        /// Type code of the last asset found; -1 means no current result, and Zoom and the ID-box
        /// click then do nothing.
        /// </summary>
        private int m_nAssetType = -1;
        public frmMapFinder()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Returns false when no asset registration info is available. Checking optNode raises its
        /// CheckedChanged handler, so the list caption and the Zoom button start out matching the
        /// Node choice.
        /// </summary>
        public bool Init()
        {
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return false;

            // Subcatchments are offered only for non-water registrations; FindSubcatchment finds
            // nothing for water.
            optSubcatchment.Enabled = !pRegInfo.IsWater();
            optNode.Checked = true;
            return true;
        }
        /// <summary>
        /// The caption names what the list will hold: links touching a node, the end nodes of a
        /// link, or a subcatchment's outlet. The list is cleared and Zoom disabled so results for
        /// the previous type can't be used under the new one.
        /// </summary>
        private void SetControlStatus()
        {
            if (optNode.Checked)
            {
                groupAdjacent.Text = "Adjacent Links";
            }
            else if (optLink.Checked)
            {
                groupAdjacent.Text = "Adjacent Nodes";
            }
            else
            {
                groupAdjacent.Text = "Outlet";
            }

            lstAdjacent.Items.Clear();

            btnZoom.Enabled = false;
        }
        /// <summary>
        /// Switching radio buttons raises CheckedChanged on both the button turned off and the one
        /// turned on, so SetControlStatus runs twice; it gives the same result each time.
        /// </summary>
        private void optNode_CheckedChanged(object sender, EventArgs e)
        {
            SetControlStatus();
        }

        private void optLink_CheckedChanged(object sender, EventArgs e)
        {
            SetControlStatus();
        }

        private void optSubcatchment_CheckedChanged(object sender, EventArgs e)
        {
            SetControlStatus();
        }

        private async void btnFind_Click(object sender, EventArgs e)
        {
            // The state is reset first, so the check after the search detects failure and Zoom
            // can't act on an older result.
            m_sID = "";
            m_nAssetType = -1;
            lstAdjacent.Items.Clear();
            string sAssetID = txtID.Text;
            if (string.IsNullOrEmpty(sAssetID))
                return;

            // Each Find method sets m_nAssetType and m_sID and fills the list only on success; on
            // failure they stay at the reset values.
            if(optNode.Checked)
            {
                await FindNode(sAssetID);
            }
            else if(optLink.Checked)
            {
                await FindLink(sAssetID);
            }
            else
            {
                await FindSubcatchment(sAssetID);
            }

            if(m_nAssetType < 0 || string.IsNullOrEmpty(m_sID))
            {
                MessageBox.Show("Could not find such asset on the map.", "Map Finder");
                return;
            }

            //Read asset property data and browse the data window
            await DocWinProperty.Instance.ReadAssetData(m_nAssetType, m_sID, false, true);

            // Zoom is enabled only after an asset was found and its data read.
            btnZoom.Enabled = true;
        }
        /// <summary>
        /// With a water model, the model's FindNode returns the type code and the stored ID, which
        /// may differ from the typed text. Without one, only the junction layer is searched, and
        /// the typed text becomes m_sID as it was entered.
        /// </summary>
        private async Task FindNode(string sAssetID)
        {
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            if (pRegInfo.IsWater())
            {
                WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                if (pModelInfo != null)
                {
                    string sID = "";
                    int nType = -1;
                    if (pModelInfo.FindNode(sAssetID, ref nType, ref sID))
                    {
                        m_nAssetType = nType;
                        m_sID = sID;
                        List<string> pList = new List<string>();
                        // Neighbour links are listed only when the lookup succeeds and returns a
                        // non-empty list.
                        if (pModelInfo.FindAdjacentLinks(sID, ref pList))
                        {
                            if(pList != null && pList.Count > 0)
                                lstAdjacent.Items.AddRange(pList.ToArray());
                        }
                    }
                }
                else
                {
                    // With no model loaded there is no connectivity to read, so the list stays
                    // empty.
                    ArcGIS.Core.Data.Feature pFeature = await AssetModule.SelectAssetByID((int)WaterAssetType.Junction, sAssetID);
                    if (pFeature != null)
                    {
                        m_nAssetType = (int)WaterAssetType.Junction;
                        m_sID = sAssetID;
                    }
                }  
            }
            else
            {
                SWMMModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                // The sewer model is used only if it holds at least one junction; an empty or
                // missing model falls back to the map search.
                if (pModelInfo != null && pModelInfo.Junctions != null && pModelInfo.Junctions.Count > 0)
                {
                    string sID = "";
                    int nType = -1;
                    if (pModelInfo.FindNode(sAssetID, ref nType, ref sID))
                    {
                        m_nAssetType = nType;
                        m_sID = sID;
                        List<string> pList = new List<string>();
                        if (pModelInfo.FindAdjacentLinks(sID, ref pList))
                        {
                            if (pList != null && pList.Count > 0)
                                lstAdjacent.Items.AddRange(pList.ToArray());
                        }
                    }
                }
                else
                {
                    ArcGIS.Core.Data.Feature pFeature = await AssetModule.SelectAssetByID((int)SewerAssetType.Junction, sAssetID);
                    if (pFeature != null)
                    {
                        m_nAssetType = (int)SewerAssetType.Junction;
                        m_sID = sAssetID;
                    }
                }
            }
        }
        /// <summary>
        /// Works like FindNode for links. The model also returns the from and to node IDs, which
        /// become the list entries; the fallback searches the pipe or conduit layer.
        /// </summary>
        private async Task FindLink(string sAssetID)
        {
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            if (pRegInfo.IsWater())
            {
                WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                if(pModelInfo != null)
                {
                    string sID = "";
                    int nType = -1;
                    string sFromID = "";
                    string sToID = "";
                    if(pModelInfo.FindLink(sAssetID, ref nType, ref sID, ref sFromID, ref sToID))
                    {
                        m_nAssetType = nType;
                        m_sID = sID;

                        // Each end is added only if non-empty, so a link with one known end lists
                        // one node.
                        if (!string.IsNullOrEmpty(sFromID))
                            lstAdjacent.Items.Add(sFromID);
                        if(!string.IsNullOrEmpty(sToID))
                            lstAdjacent.Items.Add(sToID);
                    }
                }
                else
                {
                    ArcGIS.Core.Data.Feature pFeature = await AssetModule.SelectAssetByID((int)WaterAssetType.Pipe, sAssetID);
                    if(pFeature != null)
                    {
                        m_nAssetType = (int)WaterAssetType.Pipe;
                        m_sID = sAssetID;
                    }
                }
            }
            else
            {
                SWMMModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                // The sewer model is used only when it has conduits; otherwise the conduit layer
                // is searched.
                if (pModelInfo != null && pModelInfo.Conduits != null && pModelInfo.Conduits.Count > 0)
                {
                    string sID = "";
                    int nType = -1;
                    string sFromID = "";
                    string sToID = "";
                    if (pModelInfo.FindLink(sAssetID, ref nType, ref sID, ref sFromID, ref sToID))
                    {
                        m_nAssetType = nType;
                        m_sID = sID;

                        if (!string.IsNullOrEmpty(sFromID))
                            lstAdjacent.Items.Add(sFromID);
                        if (!string.IsNullOrEmpty(sToID))
                            lstAdjacent.Items.Add(sToID);
                    }
                }
                else
                {
                    ArcGIS.Core.Data.Feature pFeature = await AssetModule.SelectAssetByID((int)SewerAssetType.Conduit, sAssetID);
                    if (pFeature != null)
                    {
                        m_nAssetType = (int)SewerAssetType.Conduit;
                        m_sID = sAssetID;
                    }
                }
            }
        }
        /// <summary>
        /// Runs only for non-water registrations; for water nothing is set and btnFind_Click
        /// reports that no asset was found.
        /// </summary>
        private async Task FindSubcatchment(string sAssetID)
        {
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            if(!pRegInfo.IsWater())
            {
                SWMMModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                if(pModelInfo != null)
                {
                    if(pModelInfo.Subcatchments != null)
                    {
                        // The match ignores case: typing "s1" finds an asset stored as "S1", and
                        // m_sID then takes the stored spelling "S1".
                        Subcatchment pAsset = pModelInfo.Subcatchments.FirstOrDefault(p => p.AssetId.ToUpper() == sAssetID.ToUpper());
                        if(pAsset != null)
                        {
                            m_nAssetType = (int)SewerAssetType.Subcatchment;
                            m_sID = pAsset.AssetId;
                            // The outlet, if any, becomes the only list entry.
                            if(!string.IsNullOrEmpty(pAsset.Outlet))
                                lstAdjacent.Items.Add(pAsset.Outlet);
                        }
                    }
                }
                else
                {
                    ArcGIS.Core.Data.Feature pFeature = await AssetModule.SelectAssetByID((int)SewerAssetType.Subcatchment, sAssetID);
                    if (pFeature != null)
                    {
                        m_nAssetType = (int)SewerAssetType.Subcatchment;
                        m_sID = sAssetID;
                    }
                }
            }

        }
        /// <summary>
        /// Makes the same call as btnFind_Click for the current result, except that the third
        /// argument is true.
        /// </summary>
        private async void btnZoom_Click(object sender, EventArgs e)
        {
            if (m_nAssetType < 0 || string.IsNullOrEmpty(m_sID))
                return;

            //Read asset property data and browse the data window
            await DocWinProperty.Instance.ReadAssetData(m_nAssetType, m_sID,true, true);

        }

        /// <summary>
        /// A single selection only selects and flashes the item on the map; a double-click opens
        /// its data instead.
        /// </summary>
        private async void lstAdjacent_SelectedIndexChanged(object sender, EventArgs e)
        {
            SelectAdjacentAsset(false);
        }

        private void lstAdjacent_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            SelectAdjacentAsset(true);
        }

        /// <summary>
        /// List items are the opposite kind of the chosen radio button: under Node they are links,
        /// so FindLink gets their type code, and under Link they are nodes. Under Subcatchment the
        /// outlet is tried as a node first, then as a subcatchment. With the water model and
        /// Subcatchment checked, no branch runs and nType stays -1.
        /// </summary>
        private async void SelectAdjacentAsset(bool bReadData)
        {
            if (lstAdjacent.Items.Count < 1)
                return;
            if (lstAdjacent.SelectedItem == null)
                return;

            string sID = lstAdjacent.SelectedItem.ToString();
            if (string.IsNullOrEmpty(sID))
                return;

            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            string sAssetID = "";
            int nType = -1;
            string sFromID = "";
            string sToID = "";
            if (pRegInfo.IsWater())
            {
                // The model is used here without a null check.
                WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                if(optNode.Checked)
                {
                    if (!pModelInfo.FindLink(sID, ref nType, ref sAssetID, ref sFromID, ref sToID))
                        return;
                }
                else if(optLink.Checked)
                {
                    if(!pModelInfo.FindNode(sID, ref nType, ref sAssetID))
                    {
                        return;
                    }
                }
            }
            else
            {
                SWMMModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                if(optNode.Checked)
                {
                    if (!pModelInfo.FindLink(sID, ref nType, ref sAssetID, ref sFromID, ref sToID))
                    {
                        return;
                    }
                }
                else if(optLink.Checked)
                {
                    if(!pModelInfo.FindNode(sID, ref nType, ref sAssetID))
                    {
                        return;
                    }
                }
                else if(optSubcatchment.Checked)
                {
                    if (!pModelInfo.FindNode(sID, ref nType, ref sAssetID))
                    {
                        nType = -1;
                        if (pModelInfo.Subcatchments == null || pModelInfo.Subcatchments.Count == 0)
                        {
                            return;
                        }

                        // Unlike FindSubcatchment, this match is case-sensitive.
                        Subcatchment pAsset = pModelInfo.Subcatchments.FirstOrDefault(p => p.AssetId == sID);
                        if (pAsset == null)
                            return;

                        // The fixed type code 9 is used when the outlet matches a subcatchment.
                        nType = 9;
                    }
                }             
            }

            // Any lookup that gives no type code ends here with no effect.
            if (nType < 0)
                return;
            
            if (bReadData)
            {
                //Read asset property data and browse the data window
                await DocWinProperty.Instance.ReadAssetData(nType, sID, true, true);
            }
            else
            {
                // The ID from the list item is used, not the sAssetID returned by the lookup.
                ArcGIS.Core.Data.Feature pFeature = await AssetModule.SelectAssetByID(nType, sID,false,true);
                if (pFeature == null)
                    return;

                FeatureLayer pFeatureLayer = AssetModule.GetAssetLayer(nType);
                if (pFeatureLayer == null)
                    return;

                // The flash runs inside QueuedTask.Run, the ArcGIS Pro worker queue that map view
                // calls such as FlashFeature use.
                await QueuedTask.Run(() =>
                {
                    MapView.Active.FlashFeature(pFeatureLayer, pFeature.GetObjectID());
                });
            }
        }

        /// <summary>
        /// Reselects the found asset on the map only while the box still holds its ID, ignoring
        /// case: "j1" matches a found "J1", but any other text does nothing.
        /// </summary>
        private async void txtID_Click(object sender, EventArgs e)
        {
            string sAssetID = txtID.Text;
            if (string.IsNullOrEmpty(sAssetID))
                return;
            if (m_nAssetType < 0 || string.IsNullOrEmpty(m_sID))
                return;

            if(sAssetID.ToUpper() != m_sID.ToUpper())
            {
                return;
            }

            ArcGIS.Core.Data.Feature pFeature = await AssetModule.SelectAssetByID(m_nAssetType, m_sID, false, true);
        }

        /// <summary>
        /// Enter runs the same search as the Find button; the null arguments are never read by that
        /// handler.
        /// </summary>
        private void txtID_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                this.btnFind_Click(null, null);
            }
        }

        /// <summary>
        /// F1 opens help, with a different topic number for water and for sewer registrations.
        /// </summary>
        private void frmMapFinder_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.KeyCode == Keys.F1)
            {
                AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
                if (pRegInfo == null)
                    return;

                if(pRegInfo.IsWater())
                    AssetModule.ShowHelp(this, 12);
                else
                    AssetModule.ShowHelp(this, 18);
            } 
        }
    }

}
