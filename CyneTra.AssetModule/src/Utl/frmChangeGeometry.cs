/*
 * Lets the user edit where one network asset sits: for node assets the two text boxes hold X/Y
 * coordinates, and for link assets they hold the IDs of the from and to nodes. Init stores the
 * asset type, ID and object, then ReadData relabels the controls and fills the boxes by casting
 * the object to its water or SWMM class. For links, ReadData also records the original endpoint
 * IDs. btnOK_Click checks the entries and then moves the node, reverses the link, or snaps the
 * link's ends to newly chosen nodes and saves the geometry. The picker buttons fill the boxes from
 * a live map selection, so Init must run before the form is used.
 */
using System;
using System.Windows.Forms;
using ArcGIS.Core.Geometry;

using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;

namespace CyneTra.AssetModule.Utl
{
    internal partial class frmChangeGeometry : Form
    {
        /// <summary>
        /// Stays -1 until Init runs. It is read as a WaterAssetType or a SewerAssetType, depending
        /// on AssetRegInfo.IsWater.
        /// </summary>
        private int m_nAssetType = -1;
        private string m_sAssetID = "";
        /// <summary>
        /// The link's original endpoint IDs, captured in ReadData; they stay empty for node assets.
        /// btnOK_Click compares the edited IDs with them to tell no change, a reversal or a
        /// reconnection apart.
        /// </summary>
        private string m_sFromID = "";
        private string m_sToID = "";
        /// <summary>
        /// Held as object and cast to a concrete asset class in ReadData. For reversal, btnOK_Click
        /// casts it to ILink (water) or IAsset (sewer).
        /// </summary>
        private object m_pAsset = null;

        public frmChangeGeometry()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns ReadData's result. False means the asset is null, no asset registry is loaded,
        /// or reading the asset threw, for example because the object does not match the given
        /// type.
        /// </summary>
        public bool Init(int nAssetType, string sID, object pAsset)
        {
            this.m_nAssetType = nAssetType;
            this.m_pAsset = pAsset;
            this.m_sAssetID = sID;

            return ReadData();
        }

        /// <summary>
        /// Node assets show X/Y with the location picker; link assets show from/to IDs with the
        /// node pickers. A type that no switch case handles leaves both boxes empty and still
        /// returns true.
        /// </summary>
        private bool ReadData()
        {
            if (this.m_pAsset == null)
            {
                return false;
            }
            AssetRegInfo assetReg = AssetService.GetInstance().AssetRegInfo;
            if (assetReg == null)
            {
                return false;
            }

            try
            {
                // Hidden first so that only the node branch below makes the location picker
                // visible; link assets keep it hidden.
                this.btnLocation.Visible = false;

                // For nodes the node-picker buttons make no sense, so they are hidden and the
                // labels change to X and Y.
                if (assetReg.IsNode(m_nAssetType, false))
                {
                    this.btnStartNode.Visible = false;
                    this.btnEndNode.Visible = false;
                    this.btnLocation.Visible = true;

                    this.lblFrom.Text = "X:";
                    this.lblTo.Text = "Y:";
                }

                // Picks the water classes and enum; any other registry is treated as sewer and
                // uses the SWMM classes.
                if (assetReg.IsWater())
                {
                    switch (m_nAssetType)
                    {
                        case (int)WaterAssetType.Junction:
                            // If m_pAsset is not this class, the cast throws and the catch below
                            // makes ReadData return false.
                            CyneTra.Core.Water.Junction junction = (CyneTra.Core.Water.Junction)m_pAsset;

                            // The coordinates become plain text here and are parsed back in
                            // btnOK_Click.
                            this.txtFrom.Text = junction.X.ToString();
                            this.txtTo.Text = junction.Y.ToString();

                            break;

                        case (int)WaterAssetType.Tank:
                            CyneTra.Core.Water.Tank tank = (CyneTra.Core.Water.Tank)m_pAsset;

                            this.txtFrom.Text = tank.X.ToString();
                            this.txtTo.Text = tank.Y.ToString();

                            break;

                        case (int)WaterAssetType.Reservoir:
                            CyneTra.Core.Water.Reservoir reservoir = (CyneTra.Core.Water.Reservoir)m_pAsset;

                            this.txtFrom.Text = reservoir.X.ToString();
                            this.txtTo.Text = reservoir.Y.ToString();

                            break;

                        case (int)WaterAssetType.Pump:
                            {
                                CyneTra.Core.Water.Pump pump = (CyneTra.Core.Water.Pump)m_pAsset;

                                this.txtFrom.Text = pump.FromNodeId;
                                this.txtTo.Text = pump.ToNodeId;

                                // Copied from the text boxes after filling them, so the stored
                                // originals match the displayed text exactly; btnOK_Click relies
                                // on this match to detect "unchanged".
                                this.m_sFromID = this.txtFrom.Text;
                                this.m_sToID = this.txtTo.Text;
                            }
                            break;

                        case (int)WaterAssetType.Valve:
                            {
                                CyneTra.Core.Water.Valve valve = (CyneTra.Core.Water.Valve)m_pAsset;

                                this.txtFrom.Text = valve.FromNodeId;
                                this.txtTo.Text = valve.ToNodeId;

                                this.m_sFromID = this.txtFrom.Text;
                                this.m_sToID = this.txtTo.Text;
                            }
                            break;

                        case (int)WaterAssetType.Pipe:
                            {
                                CyneTra.Core.Water.Pipe pipe = (CyneTra.Core.Water.Pipe)m_pAsset;

                                this.txtFrom.Text = pipe.FromNodeId;
                                this.txtTo.Text = pipe.ToNodeId;

                                this.m_sFromID = this.txtFrom.Text;
                                this.m_sToID = this.txtTo.Text;
                            }
                            break;

                        default:
                            break;
                    }
                }
                else
                {
                    switch (m_nAssetType)
                    {
                        case (int)SewerAssetType.Junction:
                            CyneTra.Core.SWMM.Junction junction = (CyneTra.Core.SWMM.Junction)m_pAsset;

                            this.txtFrom.Text = junction.X.ToString();
                            this.txtTo.Text = junction.Y.ToString();

                            break;

                        case (int)SewerAssetType.Outfall:
                            CyneTra.Core.SWMM.Outfall outfall = (CyneTra.Core.SWMM.Outfall)m_pAsset;

                            this.txtFrom.Text = outfall.X.ToString();
                            this.txtTo.Text = outfall.Y.ToString();

                            break;

                        case (int)SewerAssetType.Divider:
                            CyneTra.Core.SWMM.Divider divider = (CyneTra.Core.SWMM.Divider)m_pAsset;

                            this.txtFrom.Text = divider.X.ToString();
                            this.txtTo.Text = divider.Y.ToString();

                            break;

                        case (int)SewerAssetType.Storage:
                            CyneTra.Core.SWMM.Storage storage = (CyneTra.Core.SWMM.Storage)m_pAsset;

                            this.txtFrom.Text = storage.X.ToString();
                            this.txtTo.Text = storage.Y.ToString();

                            break;

                        case (int)SewerAssetType.Pump:
                            {
                                CyneTra.Core.SWMM.Pump pump = (CyneTra.Core.SWMM.Pump)m_pAsset;

                                this.txtFrom.Text = pump.FromNodeId;
                                this.txtTo.Text = pump.ToNodeId;

                                this.m_sFromID = this.txtFrom.Text;
                                this.m_sToID = this.txtTo.Text;
                            }
                            break;

                        case (int)SewerAssetType.Orifice:
                            {
                                CyneTra.Core.SWMM.Orifice orifice = (CyneTra.Core.SWMM.Orifice)m_pAsset;

                                this.txtFrom.Text = orifice.FromNodeId;
                                this.txtTo.Text = orifice.ToNodeId;

                                this.m_sFromID = this.txtFrom.Text;
                                this.m_sToID = this.txtTo.Text;
                            }
                            break;

                        case (int)SewerAssetType.Weir:
                            {
                                CyneTra.Core.SWMM.Weir weir = (CyneTra.Core.SWMM.Weir)m_pAsset;

                                this.txtFrom.Text = weir.FromNodeId;
                                this.txtTo.Text = weir.ToNodeId;

                                this.m_sFromID = this.txtFrom.Text;
                                this.m_sToID = this.txtTo.Text;
                            }
                            break;

                        case (int)SewerAssetType.Outlet:
                            {
                                CyneTra.Core.SWMM.Outlet outlet = (CyneTra.Core.SWMM.Outlet)m_pAsset;

                                this.txtFrom.Text = outlet.FromNodeId;
                                this.txtTo.Text = outlet.ToNodeId;

                                this.m_sFromID = this.txtFrom.Text;
                                this.m_sToID = this.txtTo.Text;
                            }
                            break;

                        case (int)SewerAssetType.Conduit:
                            {
                                CyneTra.Core.SWMM.Conduit conduit = (CyneTra.Core.SWMM.Conduit)m_pAsset;

                                this.txtFrom.Text = conduit.FromNodeId;
                                this.txtTo.Text = conduit.ToNodeId;

                                this.m_sFromID = this.txtFrom.Text;
                                this.m_sToID = this.txtTo.Text;
                            }
                            break;

                        default:
                            break;
                    }
                }
                
            }
            catch (Exception)
            {
                // Any failure while casting or reading is reported only as false, with no message.
                return false;
            }

            return true;
        }

        private void txtID_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
            }
        }

        /// <summary>
        /// Checks the entries and applies the change for node or link assets. It closes the form
        /// only on success or when there is nothing to change; a failed check shows a warning and
        /// leaves the form open.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (this.m_pAsset == null)
            {
                return;
            }
            AssetRegInfo assetReg = AssetService.GetInstance().AssetRegInfo;
            if (assetReg == null)
            {
                return;
            }

            try
            {
                double dX = 0;
                double dY = 0;
                string sFrom = "";
                string sTo = "";

                // Node branch: both coordinates must be present, numeric and not both zero.
                if (assetReg.IsNode(this.m_nAssetType, false))
                {
                    if (string.IsNullOrWhiteSpace(this.txtFrom.Text))
                    {
                        ServiceModule.ShowMsg("X coordinate is empty.", MessageCategory.Warning);
                        return;
                    }
                    if (string.IsNullOrWhiteSpace(this.txtTo.Text))
                    {
                        ServiceModule.ShowMsg("Y coordinate is empty.", MessageCategory.Warning);
                        return;
                    }
                    // NaN is the fallback so that unparsable text can be detected; for example,
                    // "12a" gives NaN and triggers the "Invalid coordinates" warning.
                    dX = StringHandling.Str2Dbl(this.txtFrom.Text.Trim(), double.NaN);
                    dY = StringHandling.Str2Dbl(this.txtTo.Text.Trim(), double.NaN);
                    if (double.IsNaN(dX) || double.IsNaN(dY))
                    {
                        ServiceModule.ShowMsg("Invalid coordinates.", MessageCategory.Warning);
                        return;
                    }

                    // The point (0,0) is rejected just like unparsable input, while (0,5) is
                    // accepted.
                    if (dX == 0 && dY == 0)
                    {
                        ServiceModule.ShowMsg("Invalid coordinates.", MessageCategory.Warning);
                        return;
                    }

                    // A fresh AssetInfo carries only the ID, type and new point. MoveNode receives
                    // that same point back through GetGeometry.
                    AssetInfo asset = new AssetInfo();
                    asset.AssetID = this.m_sAssetID;
                    asset.AssetType = this.m_nAssetType;
                    asset.SetGeometry(MapPointBuilderEx.CreateMapPoint(dX, dY));

                    GISTools.MoveNode(asset, (Geometry)asset.GetGeometry());
                }
                else
                {
                    // Link branch: the result depends on how the trimmed IDs compare with the
                    // originals stored by ReadData.
                    if (string.IsNullOrWhiteSpace(this.txtFrom.Text))
                    {
                        ServiceModule.ShowMsg("From ID is empty.", MessageCategory.Warning);
                        return;
                    }
                    if (string.IsNullOrWhiteSpace(this.txtTo.Text))
                    {
                        ServiceModule.ShowMsg("To ID is empty.", MessageCategory.Warning);
                        return;
                    }
                    sFrom = this.txtFrom.Text.Trim();
                    sTo = this.txtTo.Text.Trim();

                    // The comparison runs after trimming, so "N1" and " N1 " count as the same
                    // node.
                    if (sFrom == sTo)
                    {
                        ServiceModule.ShowMsg("Same from and to IDs.", MessageCategory.Warning);
                        return;
                    }

                    // Nothing changed, so the form closes without any GIS update.
                    if (this.m_sFromID == sFrom && this.m_sToID == sTo)
                    {
                        this.Close();
                        return;
                    }

                    // Swapped ends: for example, original A→B edited to B→A reverses the existing
                    // link instead of looking up node positions.
                    if (this.m_sFromID == sTo && this.m_sToID == sFrom)
                    {
                        if (assetReg.IsWater())
                        {
                            GISTools.ReverseLink((CyneTra.Core.Common.ILink)m_pAsset);
                        }
                        else
                        {
                            GISTools.ReverseLink((CyneTra.Core.Common.IAsset)m_pAsset);
                        }

                        this.Close();
                        return;
                    }

                    // The current link geometry, fetched by type and ID, is the shape whose end
                    // points get moved.
                    Geometry geo = GISTools.GetAssetGeometry(this.m_nAssetType, this.m_sAssetID);
                    if (geo == null)
                    {
                        ServiceModule.ShowMsg("Could not fetch link geometry.", MessageCategory.Warning);
                        return;
                    }

                    MapPoint pFrom = null;
                    MapPoint pTo = null;

                    // Only ends whose ID changed are looked up; an unchanged end stays null. For
                    // example, original A→B edited to A→C leaves pFrom null and sets pTo to C's
                    // point before SnapEndPoints runs.
                    if (this.m_sFromID != sFrom)
                    {
                        // The result is cast to MapPoint; if that cast throws, the outer catch
                        // returns silently and the form stays open.
                        pFrom = (MapPoint)GISTools.GetNodeGeometry(sFrom);
                        if (pFrom == null)
                        {
                            ServiceModule.ShowMsg("Could not locate start node.", MessageCategory.Warning);
                            return;
                        }
                    }

                    if (this.m_sToID != sTo)
                    {
                        pTo = (MapPoint)GISTools.GetNodeGeometry(sTo);
                        if (pTo == null)
                        {
                            ServiceModule.ShowMsg("Could not locate end node.", MessageCategory.Warning);
                            return;
                        }
                    }

                    geo = GISTools.SnapEndPoints(geo, pFrom, pTo);
                    
                    AssetInfo asset = new AssetInfo();
                    asset.AssetID = this.m_sAssetID;
                    asset.AssetType = this.m_nAssetType;
                    asset.SetGeometry(geo);

                    // Saves the snapped geometry together with the trimmed from/to IDs.
                    GISTools.UpdateAssetGeometry(asset, geo, sFrom, sTo, -1);
                }
            }
            catch (Exception)
            {
                // Exceptions from the GIS calls end the click with no message and without closing,
                // so the user can retry or cancel.
                return;
            }

            // Reached only after a node move or a link update finished without throwing.
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Calls CancelLiveSelect before starting a new pick, then puts the picked node ID into the
        /// From box. An empty result leaves the box unchanged.
        /// </summary>
        private void btnStartNode_Click(object sender, EventArgs e)
        {
            AssetModule.CancelLiveSelect();

            ServiceModule.ShowMsg("Please select a From node.", MessageCategory.Warning);

            // The picked ID is not validated here; btnOK_Click checks it when it looks up the
            // node.
            string sNode = AssetModule.GetLiveSelectAsset(this, AssetIDType.SWMMWaterNode);
            if (string.IsNullOrEmpty(sNode))
                return;

            this.txtFrom.Text = sNode;
        }

        /// <summary>
        /// Same flow as btnStartNode_Click, but fills the To box.
        /// </summary>
        private void btnEndNode_Click(object sender, EventArgs e)
        {
            AssetModule.CancelLiveSelect();

            ServiceModule.ShowMsg("Please select a To node.", MessageCategory.Warning);

            string sNode = AssetModule.GetLiveSelectAsset(this, AssetIDType.SWMMWaterNode);
            if (string.IsNullOrEmpty(sNode))
                return;

            this.txtTo.Text = sNode;
        }

        /// <summary>
        /// Fills the X/Y boxes from a map click. A null result or a non-MapPoint result is ignored,
        /// and the values are checked only when OK is pressed.
        /// </summary>
        private void btnLocation_Click(object sender, EventArgs e)
        {
            AssetModule.CancelLiveSelect();

            ServiceModule.ShowMsg("Please click on the map to select a location for the node.", MessageCategory.Warning);

            object obj = AssetModule.GetLiveSelectLocation(this);
            if (obj == null)
                return;

            if (!(obj is MapPoint)) 
                return;

            MapPoint PT = (MapPoint)obj;

            this.txtFrom.Text = PT.X.ToString();
            this.txtTo.Text = PT.Y.ToString();
        }
    }
}
