/*
 * Converts a SWMM junction that sits between exactly two conduits into a pump link, in two
 * variants. Both read the shared SWMMModelInfo from ModelService and validate the junction first:
 * no pump may already touch it, exactly two conduits must meet there (one flowing in and one
 * flowing out), and both far-end nodes must exist in the node dictionary. They then remove the
 * junction and add a Pump whose two-point line joins the chosen end nodes. The first variant also
 * rejects junctions touching weirs, orifices or outlets, and when the registry's InsertLinkJnt is
 * set it keeps the conduits by shortening them and placing new junctions beside the pump;
 * otherwise, and always in the second variant, the two conduits are removed. When bEditGraphic is
 * true, map graphics are deleted, added or updated in step with the model, and each variant ends
 * by reloading the document window for the new pump.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Editing.Attributes;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.GraphTree;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Editor;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyneTra.AssetModule
{
    public partial class GISTools
    {
        /// <summary>
        /// Returns true once the pump is in the model and the document window has been reloaded.
        /// Returns false, usually after a message, when any check fails. The junction, conduit and
        /// pump lists are only changed after the last validation check, and the changes are made in
        /// place on the model object fetched below.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> ConvertSWMMJunctionToPumpValve(int nToAssetType, string sAssetID, bool bEditGraphic)
        {
            //Check if the asset ID is existing or not.
            if (ModelWrapper.IsAssetIDDuplicated(false, sAssetID))
            {
                ServiceModule.ShowMsg("'" + sAssetID + "' is a duplicated link ID.", (MessageCategory)(2));
                return false; // False indicate the asset ID is duplicate.
            }

            // All later edits go to this object, so other readers of ModelService see the
            // converted network.
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null)
                return false;
            // At least one conduit is required here; the exact count of two is enforced after the
            // connected conduits are gathered.
            if (pModelInfo.Junctions == null || pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1)
                return false;

            // The junction is matched by exact AssetId and the first match is used; its elevation
            // is later given to both junctions created in the InsertLinkJnt branch.
            Junction pJunction = (from p in pModelInfo.Junctions where p.AssetId == sAssetID select p).FirstOrDefault();
            double rElv = 0.0;
            if (pJunction == null)
            {
                ServiceModule.ShowMsg("Could not locate junction '" + sAssetID + "' in DB.", (MessageCategory)(2));
                return false;
            }
			else
            {
                rElv = pJunction.Elevation;
            }

            //Check existing of the pump.
            if (pModelInfo.Pumps != null && pModelInfo.Pumps.Count > 0)
            {
                //If any pump with the FromNodeID or ToNodeID is equal to the sAssetID number, stop the process.
                if ((from p in pModelInfo.Pumps where p.FromNodeId == sAssetID || p.ToNodeId == sAssetID select p).Any())
                {
                    ServiceModule.ShowMsg("Junction '" + sAssetID + "' is already connected to a pump.", (MessageCategory)(2));
                    return false;
                }
            }

            //Check existing of the weir.
            if (pModelInfo.Weirs != null && pModelInfo.Weirs.Count > 0)
            {
                //If any weir with the FromNodeID or ToNodeID is equal to the sAssetID number, stop the process.
                if ((from p in pModelInfo.Weirs where p.FromNodeId == sAssetID || p.ToNodeId == sAssetID select p).Any())
                {
                    ServiceModule.ShowMsg("Junction '" + sAssetID + "' is already connected to a weir.", (MessageCategory)(2));
                    return false;
                }
            }

            //Check existing of the orifice.
            if (pModelInfo.Orifices != null && pModelInfo.Orifices.Count > 0)
            {
                //If any orifice with the FromNodeID or ToNodeID is equal to the sAssetID number, stop the process.
                if ((from p in pModelInfo.Orifices where p.FromNodeId == sAssetID || p.ToNodeId == sAssetID select p).Any())
                {
                    ServiceModule.ShowMsg("Junction '" + sAssetID + "' is already connected to a orifice.", (MessageCategory)(2));
                    return false;
                }
            }

            //Check existing of the outlet.
            if (pModelInfo.Outlets != null && pModelInfo.Outlets.Count > 0)
            {
                //If any outlet with the FromNodeID or ToNodeID is equal to the sAssetID number, stop the process.
                if ((from p in pModelInfo.Outlets where p.FromNodeId == sAssetID || p.ToNodeId == sAssetID select p).Any())
                {
                    ServiceModule.ShowMsg("Junction '" + sAssetID + "' is already connected to an outlet.", (MessageCategory)(2));
                    return false;
                }
            }

            //Get flow-in and flow-out conduit information. At least, 2 conduits are requested.
            List<Conduit> pPipes = (from p in pModelInfo.Conduits where p.FromNodeId == sAssetID || p.ToNodeId == sAssetID select p).ToList();
            // The query takes every conduit with either end at the junction, so a conduit whose
            // two ends are both the junction is counted once.
            if (pPipes.Count < 2)
            {
                ServiceModule.ShowMsg("Junction '" + sAssetID + "' has less than 2 pipes connected to it.", (MessageCategory)(2));
                return false;
            }

            if (pPipes.Count > 2)
            {
                ServiceModule.ShowMsg("Junction '" + sAssetID + "' has more than 2 pipes connected to it.", (MessageCategory)(2));
                return false;
            }

            // Both conduits touch the junction, so shared FromNodeIds or shared ToNodeIds mean
            // both leave it or both enter it. Passing this test guarantees that one conduit enters
            // and the other leaves: A→J with J→B passes, while J→A with J→B fails.
            if (pPipes[0].FromNodeId == pPipes[1].FromNodeId || pPipes[0].ToNodeId == pPipes[1].ToNodeId)
            {
                ServiceModule.ShowMsg("Could not determine pump's direction.", (MessageCategory)(2));
                return false;
            }

            string sFromId = "";
            string sToId = "";
            Conduit pFromPipe;
            Conduit pToPipe;
            // Direction example: if pipe 0 is J→B and pipe 1 is A→J, the pump runs from A to B and
            // pipe 1 is the upstream pipe. In the else case pipe 0 must end at J, so pipe 1 starts
            // there.
            if (pPipes[0].FromNodeId == sAssetID)
            {
                sFromId = pPipes[1].FromNodeId;
                sToId = pPipes[0].ToNodeId;
                pFromPipe = pPipes[1];
                pToPipe = pPipes[0];
            }
            else
            {
                sFromId = pPipes[0].FromNodeId;
                sToId = pPipes[1].ToNodeId;
                pFromPipe = pPipes[0];
                pToPipe = pPipes[1];
            }

            //Check if FromNodeId or ToNodeId is null. If so, no need to create geometry.
            if (string.IsNullOrEmpty(sFromId) || string.IsNullOrEmpty(sToId) || sFromId == sToId)
            {
                // sFromId equal to sToId means a loop such as A→J→A, for which the pump would have
                // no length.
                ServiceModule.ShowMsg("Could not create pump geometry.", (MessageCategory)(2));
                return false;
            }

            // The dictionary supplies the coordinates for the pump line; in the InsertLinkJnt
            // branch the new junctions are added to it so those later lookups succeed.
            Dictionary<string, Node> pNodeDict = pModelInfo.GetNodeDictionary(false);
            if (!pNodeDict.ContainsKey(sFromId))
            {
                ServiceModule.ShowMsg("Could not locate Node '" + sFromId + "' in DB.", (MessageCategory)(2));
                return false;
            }
            if (!pNodeDict.ContainsKey(sToId))
            {
                ServiceModule.ShowMsg("Could not locate Node '" + sToId + "' in DB.", (MessageCategory)(2));
                return false;
            }

            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            // In this branch both conduits survive, shortened so that each ends at a new junction
            // next to the pump.
            if (pRegInfo.InsertLinkJnt)
            {
                //Calculate new junction position near the pump
                List<Vertix> pFromPts = pFromPipe.Points;
                // The list is passed by ref and may be replaced. The code after this reads its
                // first and last vertices as the pipe's start and end, which is why fewer than two
                // vertices aborts the call.
                InsertNodePoints(pFromPipe.FromNodeId, pFromPipe.ToNodeId, ref pFromPts, pModelInfo, pNodeDict);
                if (pFromPts == null || pFromPts.Count < 2)
                {
                    ServiceModule.ShowMsg("Pipe vertix information is missing.", (MessageCategory)(2));
                    return false;
                }

                List<Vertix> pToPts = pToPipe.Points;
                InsertNodePoints(pToPipe.FromNodeId, pToPipe.ToNodeId, ref pToPts, pModelInfo, pNodeDict);
                if (pToPts == null || pToPts.Count < 2)
                {
                    ServiceModule.ShowMsg("Pipe vertix information is missing.", (MessageCategory)(2));
                    return false;
                }

                List<Vertix> pNewFromPts = new List<Vertix>();
                double rFromX = 0, rFromY = 0;
                // Upstream pipe: the new junction is placed near the pipe's downstream end, and
                // the pipe is cut back to it. This first distance is the straight line from the
                // first vertex to the last one.
                double rDeltaX = pFromPts[pFromPts.Count - 1].X - pFromPts[0].X;
                double rDeltaY = pFromPts[pFromPts.Count - 1].Y - pFromPts[0].Y;
                double rDist = Math.Sqrt(rDeltaX * rDeltaX + rDeltaY * rDeltaY);
                // When that distance is under 10, the junction goes at the midpoint and the pipe
                // becomes just [start, midpoint], dropping any interior vertices; for example
                // (0,0)-(8,0) gives a junction at (4,0).
                if (rDist < 10)
                {
                    rFromX = (pFromPts[pFromPts.Count - 1].X + pFromPts[0].X) / 2;
                    rFromY = (pFromPts[pFromPts.Count - 1].Y + pFromPts[0].Y) / 2;
                    pNewFromPts.Add(pFromPts[0]);
                    pNewFromPts.Add(new Vertix(rFromX, rFromY));
                }
                else
                {
                    if (pFromPts.Count < 3)
                    {
                        // For a two-vertex pipe, the junction sits 5 units back from the end:
                        // (0,0)-(20,0) has a distance of 20 and a factor of 15/20, which gives
                        // (15,0).
                        rFromX = pFromPts[0].X + rDeltaX * (rDist - 5) / rDist;
                        rFromY = pFromPts[0].Y + rDeltaY * (rDist - 5) / rDist;
                        pNewFromPts.Add(pFromPts[0]);
                        pNewFromPts.Add(new Vertix(rFromX, rFromY));
                    }
                    else
                    {
                        // With interior vertices, only the last segment is measured, so all
                        // earlier vertices keep their place.
                        rDeltaX = pFromPts[pFromPts.Count - 1].X - pFromPts[pFromPts.Count - 2].X;
                        rDeltaY = pFromPts[pFromPts.Count - 1].Y - pFromPts[pFromPts.Count - 2].Y;
                        rDist = Math.Sqrt(rDeltaX * rDeltaX + rDeltaY * rDeltaY);
                        // A last segment shorter than 5 is dropped entirely; the junction takes
                        // the second-to-last vertex, which is also the final vertex of the rebuilt
                        // list.
                        if (rDist < 5)
                        {
                            rFromX = pFromPts[pFromPts.Count - 2].X;
                            rFromY = pFromPts[pFromPts.Count - 2].Y;
                            pNewFromPts.Add(pFromPts[0]);
                            for (int i = 1; i <= pFromPts.Count - 2; i++)
                            {
                                pNewFromPts.Add(pFromPts[i]);
                            }
                        }
                        else
                        {
                            // Otherwise the point is 5 units back along the last segment:
                            // (10,0)-(18,0) has length 8 and a factor of 3/8, which gives (13,0),
                            // appended after all vertices but the last.
                            rFromX = pFromPts[pFromPts.Count - 2].X + rDeltaX * (rDist - 5) / rDist;
                            rFromY = pFromPts[pFromPts.Count - 2].Y + rDeltaY * (rDist - 5) / rDist;
                            pNewFromPts.Add(pFromPts[0]);
                            for (int i = 1; i <= pFromPts.Count - 2; i++)
                            {
                                pNewFromPts.Add(pFromPts[i]);
                            }
                            pNewFromPts.Add(new Vertix(rFromX, rFromY));
                        }
                    }
                }

                // Downstream pipe, mirrored: the new junction is placed near the pipe's start and
                // the pipe begins there, while its end vertex is kept.
                List<Vertix> pNewToPts = new List<Vertix>();
                double rToX = 0, rToY = 0;
                rDeltaX = pToPts[pToPts.Count - 1].X - pToPts[0].X;
                rDeltaY = pToPts[pToPts.Count - 1].Y - pToPts[0].Y;
                rDist = Math.Sqrt(rDeltaX * rDeltaX + rDeltaY * rDeltaY);
                // Under 10 overall, the junction is at the midpoint and the pipe becomes
                // [midpoint, end].
                if (rDist < 10)
                {
                    rToX = (pToPts[pToPts.Count - 1].X + pToPts[0].X) / 2;
                    rToY = (pToPts[pToPts.Count - 1].Y + pToPts[0].Y) / 2;
                    pNewToPts.Add(new Vertix(rToX, rToY));
                    pNewToPts.Add(pToPts[pToPts.Count - 1]);
                }
                else
                {
                    if (pToPts.Count < 3)
                    {
                        // For a two-vertex pipe the start moves 5 units forward: (20,0)-(40,0) has
                        // a distance of 20 and gives (25,0). Paired with the upstream example,
                        // this yields a pump from (15,0) to (25,0).
                        rToX = pToPts[0].X + rDeltaX * 5 / rDist;
                        rToY = pToPts[0].Y + rDeltaY * 5 / rDist;
                        pNewToPts.Add(new Vertix(rToX, rToY));
                        pNewToPts.Add(pToPts[pToPts.Count - 1]);
                    }
                    else
                    {
                        // Only the first segment is measured here, so later vertices stay where
                        // they are.
                        rDeltaX = pToPts[1].X - pToPts[0].X;
                        rDeltaY = pToPts[1].Y - pToPts[0].Y;
                        rDist = Math.Sqrt(rDeltaX * rDeltaX + rDeltaY * rDeltaY);
                        // A first segment shorter than 5 is dropped; the junction takes the second
                        // vertex, and the list continues from the third.
                        if (rDist < 5)
                        {
                            rToX = pToPts[1].X;
                            rToY = pToPts[1].Y;
                            pNewToPts.Add(new Vertix(rToX, rToY));
                            for (int i = 2; i <= pToPts.Count - 1; i++)
                            {
                                pNewToPts.Add(pToPts[i]);
                            }
                        }
                        else
                        {
                            // Otherwise the point is 5 units along the first segment, for example
                            // (0,0)-(0,12) gives (0,5), followed by every original vertex after
                            // the start.
                            rToX = pToPts[0].X + rDeltaX * 5 / rDist;
                            rToY = pToPts[0].Y + rDeltaY * 5 / rDist;
                            pNewToPts.Add(new Vertix(rToX, rToY));
                            for (int i = 1; i <= pToPts.Count - 1; i++)
                            {
                                pNewToPts.Add(pToPts[i]);
                            }
                        }
                    }
                }

                // The old junction's graphic is removed before any junction or conduit list
                // changes, so a failed delete leaves those lists as they were.
                if (bEditGraphic)
                {
                    if (!(await DeleteAssetGraphicAsync(0, sAssetID)))
                        return false;
                }

                //Insert new junctions near pump.
                if (pModelInfo.Junctions == null)
                    pModelInfo.Junctions = new List<Junction>();
                // The ID is built by suffixing, for example J1 becomes J1_UN. If that ID is
                // already taken, GetNextID(0, true) supplies a replacement, and later code uses
                // whichever ID was chosen.
                sFromId = sAssetID + "_UN";
                if (ModelWrapper.IsAssetIDDuplicated(true, sFromId))
                {
                    sFromId = ModelWrapper.GetNextID(0, true);
                }
                Junction pFromJnt = new Junction();
                pFromJnt.AssetId = sFromId;
                pFromJnt.Elevation = rElv;
                pFromJnt.X = rFromX;
                pFromJnt.Y = rFromY;
                pModelInfo.Junctions.Add(pFromJnt);
                // The indexer adds or overwrites the entry, so the pump-geometry lookup below
                // finds this junction under its final ID.
                pNodeDict[sFromId] = new Node(sFromId, rFromX, rFromY);

                sToId = sAssetID + "_DN";
                if (ModelWrapper.IsAssetIDDuplicated(true, sToId))
                {
                    sToId = ModelWrapper.GetNextID(0, true);
                }
                Junction pToJnt = new Junction();
                pToJnt.AssetId = sToId;
                pToJnt.Elevation = rElv;
                pToJnt.X = rToX;
                pToJnt.Y = rToY;
                pModelInfo.Junctions.Add(pToJnt);
                pNodeDict[sToId] = new Node(sToId, rToX, rToY);

                //Change conduits
                pFromPipe.Points = pNewFromPts;
                // The upstream pipe keeps its start node but now ends at the new upstream
                // junction, matching the shortened vertex list.
                pFromPipe.ToNodeId = sFromId;

                pToPipe.Points = pNewToPts;
                // The downstream pipe now starts at the new downstream junction and keeps its
                // original end node.
                pToPipe.FromNodeId = sToId;
                
                if (bEditGraphic)
                {
                    // The new junction points and the reshaped conduit polylines are drawn from
                    // the same coordinates written into the model above.
                    MapPoint pFromGeo = MapPointBuilderEx.CreateMapPoint(rFromX, rFromY);
                    await AddGraphicAssetAsync(0, sFromId, pFromGeo);
                    MapPoint pToGeo = MapPointBuilderEx.CreateMapPoint(rToX, rToY);
                    await AddGraphicAssetAsync(0, sToId, pToGeo);
                    Polyline pFromPipeGeo = PolylineBuilderEx.CreatePolyline(GetMapPoints(pFromPipe.Points));
                    Polyline pToPipeGeo = PolylineBuilderEx.CreatePolyline(GetMapPoints(pToPipe.Points));
                    await UpdateAssetGraphicAsync((int)SewerAssetType.Conduit, pFromPipe.AssetId, pFromPipeGeo, pFromPipe.FromNodeId, pFromPipe.ToNodeId);
                    await UpdateAssetGraphicAsync((int)SewerAssetType.Conduit, pToPipe.AssetId, pToPipeGeo, pToPipe.FromNodeId, pToPipe.ToNodeId);
                }
            }
            else //Delete pipe connected to the pump.
            {
                // Without inserted junctions, both conduits disappear and the pump links the far
                // nodes sFromId and sToId directly.
                if (bEditGraphic)
                {
                    if (!(await DeleteAssetGraphicAsync(0, sAssetID)))
                        return false;
                    await DeleteAssetGraphicAsync(8, pPipes[0].AssetId);
                    await DeleteAssetGraphicAsync(8, pPipes[1].AssetId);
                }
                // Remove matches by reference, and these are the same objects taken from the
                // Conduits list.
                pModelInfo.Conduits.Remove(pPipes[0]);
                pModelInfo.Conduits.Remove(pPipes[1]);
            }

            //Delete asset from model, DB table and Arcgis feature.
            if (pModelInfo.Junctions != null)
            {
                // The original junction is located again by AssetId and taken out of the model, so
                // its ID no longer names a node.
                Junction pAsset = (from p in pModelInfo.Junctions where p.AssetId == sAssetID select p).FirstOrDefault();
                if (pAsset == null)
                    return false;
                pModelInfo.Junctions.Remove(pAsset);
            }

            //Create Graphic
            List<Vertix> pPoints = new List<Vertix>();
            // The pump line has two vertices: the coordinates of its from-node and to-node. These
            // are either the new junctions or the far ends of the removed conduits.
            pPoints.Add(new Vertix(pNodeDict[sFromId].Point.X, pNodeDict[sFromId].Point.Y));
            pPoints.Add(new Vertix(pNodeDict[sToId].Point.X, pNodeDict[sToId].Point.Y));
#pragma warning disable CS0618 // Type or member is obsolete
            Polyline pGeo = PolylineBuilderEx.CreatePolyline(GetMapPoints(pPoints));
#pragma warning restore CS0618 // Type or member is obsolete

            //Add new asset into ModelInfo                    
            string sNewLinkID = sAssetID;
            // The pump reuses the junction's ID unless the duplicate test now reports it taken, in
            // which case GetNextID(3, true) supplies one; later steps use sNewLinkID.
            if (ModelWrapper.IsAssetIDDuplicated(false, sNewLinkID))
            {
                sNewLinkID = ModelWrapper.GetNextID(3, true);
            }
            if (pModelInfo.Pumps == null)
                pModelInfo.Pumps = new List<Pump>();
            Pump pPump = new Pump();
            pPump.AssetId = sNewLinkID;
            pPump.FromNodeId = sFromId;
            pPump.ToNodeId = sToId;
            pPump.Points = pPoints;
            // The pump joins the model before its graphic is added, so a failed add returns
            // false with the pump kept in place of the removed junction.
            pModelInfo.Pumps.Add(pPump);
            // The graphic is created with the caller's nToAssetType and the final pump ID, so the
            // map feature matches the model entry.
            if (bEditGraphic)
            {
                if (!(await AddGraphicAssetAsync(nToAssetType, sNewLinkID, pGeo)))
                {
                    return false;
                }
            }

            //Reflash the document window. 
            await DocWinProperty.Instance.ReadAssetData(nToAssetType, sNewLinkID, false);
            return true;
        }

        /// <summary>
        /// Shorter variant: it skips the up-front junction lookup, the weir, orifice and outlet
        /// checks and the InsertLinkJnt branch. It always removes both conduits and gives the pump
        /// sAssetID without a second duplicate test.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> ConvertSWMMJunctionToPumpValve2(int nToAssetType, string sAssetID, bool bEditGraphic)
        {
            //Check if the asset ID is existing or not.
            if (ModelWrapper.IsAssetIDDuplicated(false, sAssetID))
            {
                ServiceModule.ShowMsg("'" + sAssetID + "' is a duplicated link ID.", (MessageCategory)(2));
                return false; // False indicate the asset ID is duplicate.
            }

            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null)
                return false;
            if (pModelInfo.Junctions == null || pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1)
                return false;

            //Check existing of the pump.
            if (pModelInfo.Pumps != null && pModelInfo.Pumps.Count > 0)
            {
                //If any pump with the FromNodeID or ToNodeID is equal to the sAssetID number, stop the process.
                if ((from p in pModelInfo.Pumps where p.FromNodeId == sAssetID || p.ToNodeId == sAssetID select p).Any())
                {
                    ServiceModule.ShowMsg("Junction '" + sAssetID + "' is already connected to a pump.", (MessageCategory)(2));
                    return false;
                }
            }

            //Get flow-in and flow-out conduit information. At least, 2 conduits are requested.
            List<Conduit> pPipes = (from p in pModelInfo.Conduits where p.FromNodeId == sAssetID || p.ToNodeId == sAssetID select p).ToList();
            if (pPipes.Count < 2)
            {
                ServiceModule.ShowMsg("Junction '" + sAssetID + "' has less than 2 pipes connected to it.", (MessageCategory)(2));
                return false;
            }

            if (pPipes.Count > 2)
            {
                ServiceModule.ShowMsg("Junction '" + sAssetID + "' has more than 2 pipes connected to it.", (MessageCategory)(2));
                return false;
            }

            if (pPipes[0].FromNodeId == pPipes[1].FromNodeId || pPipes[0].ToNodeId == pPipes[1].ToNodeId)
            {
                ServiceModule.ShowMsg("Could not determine pump's direction.", (MessageCategory)(2));
                return false;
            }

            string sFromId = "";
            string sToId = "";
            // The same direction rule as the first variant applies, and the earlier shared-end
            // test guarantees one conduit enters and one leaves.
            if (pPipes[0].FromNodeId == sAssetID)
            {
                sFromId = pPipes[1].FromNodeId;
                sToId = pPipes[0].ToNodeId;
            }
            else
            {
                sFromId = pPipes[0].FromNodeId;
                sToId = pPipes[1].ToNodeId;
            }

            //Check if FromNodeId or ToNodeId is null. If so, no need to create geometry.
            if (string.IsNullOrEmpty(sFromId) || string.IsNullOrEmpty(sToId) || sFromId == sToId)
            {
                ServiceModule.ShowMsg("Could not create pump geometry.", (MessageCategory)(2));
                return false;
            }

            // Node coordinates come from this dictionary; no nodes are added in this variant, so
            // both ends must already exist.
            Dictionary<string, Node> pNodeDict = pModelInfo.GetNodeDictionary(false);
            if (!pNodeDict.ContainsKey(sFromId))
            {
                ServiceModule.ShowMsg("Could not locate Node '" + sFromId + "' in DB.", (MessageCategory)(2));
                return false;
            }
            if (!pNodeDict.ContainsKey(sToId))
            {
                ServiceModule.ShowMsg("Could not locate Node '" + sToId + "' in DB.", (MessageCategory)(2));
                return false;
            }

            // The pipe graphics are deleted here, and the pipes themselves are then removed from
            // the model's conduit list.
            if (bEditGraphic)
            {
                if (!(await DeleteAssetGraphicAsync(0, sAssetID)))
                    return false;
                await DeleteAssetGraphicAsync(8, pPipes[0].AssetId);
                await DeleteAssetGraphicAsync(8, pPipes[1].AssetId);
            }
            // The conduits leave the model whether or not graphics are being edited.
            pModelInfo.Conduits.Remove(pPipes[0]);
            pModelInfo.Conduits.Remove(pPipes[1]);

            //Delete asset from model, DB table and Arcgis feature.
            if (pModelInfo.Junctions != null)
            {
                // The junction's presence is only checked here, after the conduits have already
                // been removed from the model.
                Junction pAsset = (from p in pModelInfo.Junctions where p.AssetId == sAssetID select p).FirstOrDefault();
                if (pAsset == null)
                    return false;
                pModelInfo.Junctions.Remove(pAsset);
            }

            //Create Graphic
            List<Vertix> pPoints = new List<Vertix>();
            // The pump line joins the two far nodes directly, spanning the full length of the
            // removed pipes.
            pPoints.Add(new Vertix(pNodeDict[sFromId].Point.X, pNodeDict[sFromId].Point.Y));
            pPoints.Add(new Vertix(pNodeDict[sToId].Point.X, pNodeDict[sToId].Point.Y));
#pragma warning disable CS0618 // Type or member is obsolete
            Polyline pGeo = PolylineBuilderEx.CreatePolyline(GetMapPoints(pPoints));
#pragma warning restore CS0618 // Type or member is obsolete

            //Add new asset into ModelInfo                    
            if (pModelInfo.Pumps == null)
                pModelInfo.Pumps = new List<Pump>();
            Pump pPump = new Pump();
            // The pump keeps the junction's ID; the entry check is the only duplicate test in this
            // variant.
            pPump.AssetId = sAssetID;
            pPump.FromNodeId = sFromId;
            pPump.ToNodeId = sToId;
            pPump.Points = pPoints;
            // As in the main conversion, the pump joins the model before its graphic is added.
            pModelInfo.Pumps.Add(pPump);
            if (bEditGraphic)
            {
                if (!(await AddGraphicAssetAsync(nToAssetType, sAssetID, pGeo)))
                {
                    return false;
                }
            }

            //Reflash the document window. 
            await DocWinProperty.Instance.ReadAssetData(nToAssetType, sAssetID, false);
            return true;
        }
    }
}
