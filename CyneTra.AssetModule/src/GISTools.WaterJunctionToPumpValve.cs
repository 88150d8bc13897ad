/*
 * Turns a water-network junction that sits between exactly two pipes into a pump or valve link. It
 * edits the in-memory model from ModelService and, when bEditGraphic is set, the map graphics. The
 * single method first validates the junction and works out flow direction from how the two pipes
 * are oriented. AssetRegInfo.InsertLinkJnt then chooses one of two layouts. In the first, both
 * pipes are trimmed and two new junctions are inserted beside the old one, and the link joins
 * those. In the second, both pipes are removed and the link joins their far end nodes directly. In
 * both layouts the old junction is dropped and a straight two-point pump or valve is added and
 * loaded through DocWinProperty.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Mapping;
using DevExpress.Charts.Native;
using DevExpress.LookAndFeel;
using DevExpress.Utils.Extensions;
using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.GraphTree;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Unity.Policy;

namespace CyneTra.AssetModule
{
    public partial class GISTools
    {
        #region Convert Water Vertex To Pump
        /// <summary>
        /// This method converts a junction to a pump or valve asset
        /// Note: the method will fail if the number of links connected to the junction is not equal to two.
        /// </summary>
        /// <param name="nToAssetType">Must have a value of 3 or 4.</param>
        public static async Task<bool> ConvertWaterJunctionToPumpValve(int nToAssetType, string sAssetID, bool bEditGraphic)
        {
            // The junction's ID is checked with the first argument false, the same form used
            // before the new link takes this ID; a clash ends the conversion before any model or
            // graphic changes.
            if (ModelWrapper.IsAssetIDDuplicated(false, sAssetID))
            {
                ServiceModule.ShowMsg($"'{sAssetID}' is a duplicated link ID.", MessageCategory.Error, null);
                return false;
            }

            // Any asset type other than the pump value is handled as a valve, here and in every
            // later branch.
            bool bPump = (nToAssetType == (int)WaterAssetType.Pump);
            // The lists of this model object are edited in place by all later steps, so validation
            // must finish before the first edit.
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null)
                return false;
            if (pModelInfo.Junctions == null || pModelInfo.Pipes == null)
                return false;
            if (pModelInfo.Pipes.Count < 1)
                return false;

            Junction pJunction = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sAssetID);
            float rElv = 0;
            if (pJunction == null)
            {
                ServiceModule.ShowMsg($"Could not locate junction '{sAssetID}' in DB.", MessageCategory.Error, null);
                return false;
            }
            // The old junction's elevation is kept so both junctions inserted in the trimming
            // layout inherit it.
            rElv = (float)pJunction.Elevation;

            // A junction already used as an endpoint of a pump or valve is rejected, so a node
            // never carries two of these links from this conversion.
            if (pModelInfo.Pumps != null && pModelInfo.Pumps.Count > 0)
            {
                if (pModelInfo.Pumps.Any(p => p.FromNodeId == sAssetID || p.ToNodeId == sAssetID))
                {
                    ServiceModule.ShowMsg($"Junction '{sAssetID}' is already connected to a pump.", MessageCategory.Error, null);
                    return false;
                }
            }
            if (pModelInfo.Valves != null && pModelInfo.Valves.Count > 0)
            {
                if (pModelInfo.Valves.Any(p => p.FromNodeId == sAssetID || p.ToNodeId == sAssetID))
                {
                    ServiceModule.ShowMsg($"Junction '{sAssetID}' is already connected to a valve.", MessageCategory.Error, null);
                    return false;
                }
            }

            // Exactly two pipes must touch the junction: one becomes the upstream side of the new
            // link and the other the downstream side.
            List<Pipe> pPipes = pModelInfo.Pipes.Where(p => p.FromNodeId == sAssetID || p.ToNodeId == sAssetID).ToList();
            if (pPipes.Count < 2)
            {
                ServiceModule.ShowMsg($"Junction '{sAssetID}' has less than 2 pipes connected to it.", MessageCategory.Error, null);
                return false;
            }
            if (pPipes.Count > 2)
            {
                ServiceModule.ShowMsg($"Junction '{sAssetID}' has more than 2 pipes connected to it.", MessageCategory.Error, null);
                return false;
            }
            // Direction comes from pipe orientation: one pipe must end at the junction and the
            // other start there. If both start at the same node (J→A and J→B) or both end at the
            // same node, neither is upstream and the conversion stops.
            if (pPipes[0].FromNodeId == pPipes[1].FromNodeId || pPipes[0].ToNodeId == pPipes[1].ToNodeId)
            {
                if (bPump)
                    ServiceModule.ShowMsg($"Could not determine pump's direction.", MessageCategory.Error, null);
                else
                    ServiceModule.ShowMsg($"Could not determine valve's direction.", MessageCategory.Error, null);
                return false;
            }

            string sFromId = "", sToId = "";
            Pipe pFromPipe, pToPipe;
            // After the check above, if pPipes[0] starts at the junction then pPipes[1] ends
            // there, so pPipes[1] is upstream and its start is the far upstream node; the else
            // branch is the mirror case. Example: pipes J→B and A→J give sFromId = A, sToId = B.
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

            // Equal far ends, such as A→J with J→A, would make a link from a node to itself.
            if (string.IsNullOrEmpty(sFromId) || string.IsNullOrEmpty(sToId) || sFromId == sToId)
            {
                if (bPump)
                    ServiceModule.ShowMsg($"Could not create pump geometry.", MessageCategory.Error, null);
                else
                    ServiceModule.ShowMsg($"Could not create valve geometry.", MessageCategory.Error, null);
                return false;
            }

            // Both far nodes must be in the node dictionary; when no junctions are inserted, their
            // coordinates there become the link's endpoints.
            Dictionary<string, Node> pNodeDict = pModelInfo.GetNodeDictionary(false);
            if (!pNodeDict.ContainsKey(sFromId))
            {
                ServiceModule.ShowMsg($"Could not locate Node '{sFromId}' in DB.", MessageCategory.Error, null);
                return false;
            }
            if (!pNodeDict.ContainsKey(sToId))
            {
                ServiceModule.ShowMsg($"Could not locate Node '{sToId}' in DB.", MessageCategory.Error, null);
                return false;
            }

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            // When set, both pipes are kept but shortened and two new junctions are placed beside
            // the old one; otherwise both pipes are dropped and the link spans the far nodes.
            if (pRegInfo.InsertLinkJnt)
            {
                // InsertNodePoints runs before Points is read; each pipe must then have at least
                // two vertices, since its first and last are used below.
                InsertNodePoints(pFromPipe, pModelInfo, pNodeDict);
                List<Vertix> pFromPts = pFromPipe.Points;
                if (pFromPts == null || pFromPts.Count < 2)
                {
                    ServiceModule.ShowMsg($"Pipe vertix information is missing.", MessageCategory.Error, null);
                    return false;
                }

                InsertNodePoints(pToPipe, pModelInfo, pNodeDict);
                List<Vertix> pToPts = pToPipe.Points;
                if (pToPts == null || pToPts.Count < 2)
                {
                    ServiceModule.ShowMsg($"Pipe vertix information is missing.", MessageCategory.Error, null);
                    return false;
                }

                // The upstream pipe's last vertex is its junction end, and the new upstream
                // junction (rFromX, rFromY) goes near it. A chord under 10 units puts it at the
                // chord midpoint, keeping only the first vertex before it: (0,0)→(4,3) gives
                // (2,1.5).
                List<Vertix> pNewFromPts = new List<Vertix>();
                double rFromX = 0, rFromY = 0;
                double rDeltaX = pFromPts[pFromPts.Count - 1].X - pFromPts[0].X;
                double rDeltaY = pFromPts[pFromPts.Count - 1].Y - pFromPts[0].Y;
                double rDist = Math.Sqrt(rDeltaX * rDeltaX + rDeltaY * rDeltaY);
                if (rDist < 10)
                {
                    rFromX = (pFromPts[pFromPts.Count - 1].X + pFromPts[0].X) * 0.5;
                    rFromY = (pFromPts[pFromPts.Count - 1].Y + pFromPts[0].Y) * 0.5;
                    pNewFromPts.Add(pFromPts[0]);
                    pNewFromPts.Add(new Vertix(rFromX, rFromY, 0));
                }
                else
                {
                    // A two-vertex pipe is cut 5 units short of its end along the chord:
                    // (0,0)→(30,40) has length 50, factor 45/50 = 0.9, so the new end is (27,36).
                    if (pFromPts.Count < 3)
                    {
                        rFromX = pFromPts[0].X + rDeltaX * (rDist - 5) / rDist;
                        rFromY = pFromPts[0].Y + rDeltaY * (rDist - 5) / rDist;
                        pNewFromPts.Add(pFromPts[0]);
                        pNewFromPts.Add(new Vertix(rFromX, rFromY, 0));
                    }
                    else
                    {
                        // With three or more vertices only the last segment is measured. A segment
                        // under 5 units is dropped, and the second-to-last vertex, already in the
                        // list, becomes the junction position. Otherwise a point 5 units back
                        // along that segment is appended after the kept vertices.
                        rDeltaX = pFromPts[pFromPts.Count - 1].X - pFromPts[pFromPts.Count - 2].X;
                        rDeltaY = pFromPts[pFromPts.Count - 1].Y - pFromPts[pFromPts.Count - 2].Y;
                        rDist = Math.Sqrt(rDeltaX * rDeltaX + rDeltaY * rDeltaY);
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
                            rFromX = pFromPts[pFromPts.Count - 2].X + rDeltaX * (rDist - 5) / rDist;
                            rFromY = pFromPts[pFromPts.Count - 2].Y + rDeltaY * (rDist - 5) / rDist;
                            pNewFromPts.Add(pFromPts[0]);
                            for (int i = 1; i <= pFromPts.Count - 2; i++)
                            {
                                pNewFromPts.Add(pFromPts[i]);
                            }
                            pNewFromPts.Add(new Vertix(rFromX, rFromY, 0));
                        }
                    }
                }

                // The downstream pipe mirrors this at its first vertex. A chord under 10 units
                // starts it at the midpoint. A two-vertex pipe starts 5 units in, with factor
                // 5/dist, so (0,0)→(30,40) gives (3,4).
                List<Vertix> pNewToPts = new List<Vertix>();
                double rToX = 0, rToY = 0;
                rDeltaX = pToPts[pToPts.Count - 1].X - pToPts[0].X;
                rDeltaY = pToPts[pToPts.Count - 1].Y - pToPts[0].Y;
                rDist = Math.Sqrt(rDeltaX * rDeltaX + rDeltaY * rDeltaY);
                if (rDist < 10)
                {
                    rToX = (pToPts[pToPts.Count - 1].X + pToPts[0].X)*0.5;
                    rToY = (pToPts[pToPts.Count - 1].Y + pToPts[0].Y)*0.5;
                    pNewToPts.Add(new Vertix(rToX, rToY, 0));
                    pNewToPts.Add(pToPts[pToPts.Count - 1]);
                }
                else
                {
                    if (pToPts.Count < 3)
                    {
                        rToX = pToPts[0].X + rDeltaX * 5 / rDist;
                        rToY = pToPts[0].Y + rDeltaY * 5 / rDist;
                        pNewToPts.Add(new Vertix(rToX, rToY, 0));
                        pNewToPts.Add(pToPts[pToPts.Count - 1]);
                    }
                    else
                    {
                        // With three or more vertices the first segment is measured. If it is
                        // under 5 units, vertex 1 becomes the new start and the loop begins at 2
                        // so that vertex is not added twice. Otherwise a point 5 units along it is
                        // followed by vertices 1 to the end.
                        rDeltaX = pToPts[1].X - pToPts[0].X;
                        rDeltaY = pToPts[1].Y - pToPts[0].Y;
                        rDist = Math.Sqrt(rDeltaX * rDeltaX + rDeltaY * rDeltaY);
                        if (rDist < 5)
                        {
                            rToX = pToPts[1].X;
                            rToY = pToPts[1].Y;
                            pNewToPts.Add(new Vertix(rToX, rToY, 0));
                            for (int i = 2; i <= pToPts.Count - 1; i++)
                            {
                                pNewToPts.Add(pToPts[i]);
                            }
                        }
                        else
                        {
                            rToX = pToPts[0].X + rDeltaX * (5) / rDist;
                            rToY = pToPts[0].Y + rDeltaY * (5) / rDist;
                            pNewToPts.Add(new Vertix(rToX, rToY, 0));
                            for (int i = 1; i <= pToPts.Count - 1; i++)
                            {
                                pNewToPts.Add(pToPts[i]);
                            }
                        }
                    }
                }

                if (bEditGraphic && !await DeleteAssetGraphicAsync(0, sAssetID))
                    return false;

                if (pModelInfo.Junctions == null)
                    pModelInfo.Junctions = new List<Junction>();

                // New junction IDs are the old ID plus _UN or _DN, replaced by GetNextID if
                // already taken.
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
                // Each new node is also written into pNodeDict, where the link's end coordinates
                // are read later, so sFromId and sToId now name the new junctions rather than the
                // far nodes.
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

                // The upstream pipe now ends at the new upstream junction and the downstream pipe
                // starts at the new downstream junction; their other ends are unchanged.
                pFromPipe.Points = pNewFromPts;
                pFromPipe.ToNodeId = sFromId;

                pToPipe.Points = pNewToPts;
                pToPipe.FromNodeId = sToId;

                if (bEditGraphic)
                {
                    // The old junction's graphic was removed before the model was changed, so a
                    // failed removal leaves the model as it was.
                    MapPoint pFromGeo = MapPointBuilderEx.CreateMapPoint(rFromX, rFromY);
                    await AddGraphicAssetAsync(0, sFromId, pFromGeo);

                    MapPoint pToGeo = MapPointBuilderEx.CreateMapPoint(rToX, rToY);
                    await AddGraphicAssetAsync(0, sToId, pToGeo);

                    // Pipe graphics are rebuilt from the trimmed vertex lists and passed the
                    // pipes' updated end node IDs.
                    Polyline pFromPipeGeo = PolylineBuilderEx.CreatePolyline(GetMapPoints(pFromPipe.Points));
                    Polyline pToPipeGeo = PolylineBuilderEx.CreatePolyline(GetMapPoints(pToPipe.Points));

                    await UpdateAssetGraphicAsync((int)WaterAssetType.Pipe, pFromPipe.AssetId, pFromPipeGeo, pFromPipe.FromNodeId, pFromPipe.ToNodeId);
                    await UpdateAssetGraphicAsync((int)WaterAssetType.Pipe, pToPipe.AssetId, pToPipeGeo, pToPipe.FromNodeId, pToPipe.ToNodeId);
                }
            }
            else
            {
                // The old junction's graphic is removed before the model is changed, so a failed
                // removal leaves the model as it was.
                if (bEditGraphic && !await DeleteAssetGraphicAsync(0, sAssetID))
                    return false;

                // Both pipes leave the model, while sFromId and sToId still hold the far node IDs,
                // so the link will join those nodes.
                pModelInfo.Pipes.Remove(pPipes[0]);
                pModelInfo.Pipes.Remove(pPipes[1]);

                if (bEditGraphic)
                {
                    // Each removed pipe's graphic is deleted by its asset ID after the model
                    // change.
                    await DeleteAssetGraphicAsync(5, pPipes[0].AssetId);
                    await DeleteAssetGraphicAsync(5, pPipes[1].AssetId);
                }
            }
            if (pModelInfo.Junctions != null)
            {
                // In both layouts the old junction is looked up again by ID and removed; if it is
                // not found the method returns false.
                Junction pAsset = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sAssetID);
                if (pAsset == null)
                    return false;
                pModelInfo.Junctions.Remove(pAsset);
            }

            List<Vertix> pPoints = new List<Vertix>();
            // The link is a straight two-vertex line between its end nodes from pNodeDict: the new
            // junctions when trimming, the far nodes otherwise. The same list becomes the link's
            // Points and the source of pGeo.
            pPoints.Add(new Vertix(pNodeDict[sFromId].Point.X, pNodeDict[sFromId].Point.Y, 0));
            pPoints.Add(new Vertix(pNodeDict[sToId].Point.X, pNodeDict[sToId].Point.Y, 0));
            Polyline pGeo = PolylineBuilderEx.CreatePolyline(GetMapPoints(pPoints));

            // The link reuses the junction's ID unless the check with false now reports it taken.
            // In that case GetNextID gives a new one, using 3 for a pump and 4 for a valve, the
            // two values the parameter doc allows.
            string sNewLinkID = sAssetID;
            if (ModelWrapper.IsAssetIDDuplicated(false, sNewLinkID))
            {
                int nLinkAssetType = bPump? 3 : 4;
                sNewLinkID = ModelWrapper.GetNextID(nLinkAssetType, true);
            }

            if (bPump)
            {
                // The pump list is created on first use so the new pump can be added to a model
                // that had none.
                if (pModelInfo.Pumps == null)
                    pModelInfo.Pumps = new List<Pump>();

                Pump pPump = new Pump();
                pPump.AssetId = sNewLinkID;
                pPump.FromNodeId = sFromId;
                pPump.ToNodeId = sToId;
                pPump.Points = pPoints;
                pModelInfo.Pumps.Add(pPump);
                if (bEditGraphic)
                {
                    // The pump joins the model before its graphic is added, so the network stays
                    // connected even if adding the graphic fails.
                    if (!await AddGraphicAssetAsync(nToAssetType, sNewLinkID, pGeo))
                    {
                        return false;
                    }
                }
            }
            else//valve
            {
                // The valve list is created on first use, as for pumps.
                if (pModelInfo.Valves == null)
                    pModelInfo.Valves = new List<Valve>();

                Valve pValve = new Valve();
                pValve.AssetId = sNewLinkID;
                pValve.FromNodeId = sFromId;
                pValve.ToNodeId = sToId;
                pValve.Points = pPoints;
                pModelInfo.Valves.Add(pValve);
                if (bEditGraphic)
                {
                    // Same order as for pumps: the valve stays in the model even if adding the
                    // graphic fails.
                    if (!await AddGraphicAssetAsync(nToAssetType, sNewLinkID, pGeo))
                    {
                        return false;
                    }
                }
            }

            // ReadAssetData receives the requested asset type and the final link ID, which may
            // differ from sAssetID. It is reached only when graphics are not edited or the link
            // graphic was added.
            await DocWinProperty.Instance.ReadAssetData(nToAssetType, sNewLinkID);
            return true;
        }
        #endregion
    }
}
