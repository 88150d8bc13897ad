/*
 * Extends COFItemInfo with a failure probability and adds seed items and a copy helper.
 * GetLOFSeeds returns its items typed as the base class, and SetCOFItemInfo loads an existing
 * COFItemInfo's scoring settings into this item.
 */
using CyneTra.Core.Common;
using System;
using System.Collections.Generic;

namespace CyneTra.Core.Risk
{
    public class LOFItemInfo : COFItemInfo
    {
        public float FailureProbability { get; set; }

        public static List<COFItemInfo> GetLOFSeeds()
        {
            // These seeds set UniqueValue and give each class a Class text instead of a Breaker;
            // the MATERIAL scores run from 1 for PVC up to 10 for CP.
            LOFItemInfo lofInfo1 = new LOFItemInfo() { UniqueValue = true };
            lofInfo1.Classes.Add(new ClassInfo() { ID = lofInfo1.ID.ToString(), Class = "PVC", Score = 1 });
            lofInfo1.Classes.Add(new ClassInfo() { ID = lofInfo1.ID.ToString(), Class = "DIP", Score = 2 });
            lofInfo1.Classes.Add(new ClassInfo() { ID = lofInfo1.ID.ToString(), Class = "CAS", Score = 3 });
            lofInfo1.Classes.Add(new ClassInfo() { ID = lofInfo1.ID.ToString(), Class = "Copper", Score = 5 });
            lofInfo1.Classes.Add(new ClassInfo() { ID = lofInfo1.ID.ToString(), Class = "UNK", Score = 7 });
            lofInfo1.Classes.Add(new ClassInfo() { ID = lofInfo1.ID.ToString(), Class = "VCP", Score = 9 });
            lofInfo1.Classes.Add(new ClassInfo() { ID = lofInfo1.ID.ToString(), Class = "CP", Score = 10 });
            lofInfo1.COFType = COFType.Attribute;

            lofInfo1.Name = "MATERIAL";
            lofInfo1.FieldName = "MATERIAL";

            LOFItemInfo lofInfo2 = new LOFItemInfo() { UniqueValue = true };
            // The Railroads crossing item has just two classes, "0" scoring 0 and "1" scoring 10,
            // with a MaxDistance of 1000.
            lofInfo2.Classes.Add(new ClassInfo() { ID = lofInfo2.ID.ToString(), Class = "0", Score = 0 });
            lofInfo2.Classes.Add(new ClassInfo() { ID = lofInfo2.ID.ToString(), Class = "1", Score = 10 });
            lofInfo2.COFType = COFType.Crossing;
            
            lofInfo2.Name = "Railroads";
            lofInfo2.LayerName = "Railroads";
            lofInfo2.MaxDistance = 1000;

            return new List<COFItemInfo>() { lofInfo1, lofInfo2 };
        }

        /// <summary>
        /// Copies pCOFInfo's scoring settings, including its ID. Classes and SpatialFeatures are
        /// assigned by reference, so both items then share the same list and dictionary. Run-time
        /// values such as Results, SourceNames, WhereClause and Scope are not copied, and
        /// FailureProbability keeps its current value.
        /// </summary>
        public void SetCOFItemInfo(COFItemInfo pCOFInfo)
        {
            this.ID = pCOFInfo.ID;
            this.AssetCategory = pCOFInfo.AssetCategory;
            this.AssetType = pCOFInfo.AssetType;
            this.Enable = pCOFInfo.Enable;
            this.Name = pCOFInfo.Name;
            this.Weight = pCOFInfo.Weight;
            this.COFType = pCOFInfo.COFType;
            this.FieldName = pCOFInfo.FieldName;
            this.LayerName = pCOFInfo.LayerName;
            this.LayerFieldName = pCOFInfo.LayerFieldName;
            this.MaxDistance = pCOFInfo.MaxDistance;
            this.UniqueValue = pCOFInfo.UniqueValue;
            this.DefaultScore = pCOFInfo.DefaultScore;
            this.TimeStep = pCOFInfo.TimeStep;
            this.FieldIndex = pCOFInfo.FieldIndex;
            this.SpatialFeatures = pCOFInfo.SpatialFeatures;
            this.Classes = pCOFInfo.Classes;
        }
    }
}
