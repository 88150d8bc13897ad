/*
 * Describes one rehabilitation cost record and supplies default records. Each instance gets a
 * fresh Guid key when it is built. Several fields are marked NotMapped, so the entity mapping
 * leaves them out. GetRehabList merges five built-in action names with the distinct names from a
 * list of cost records, leaving out "Replace". GetRehabCostSeeds and GetManholeRehabCostSeeds
 * build new default record lists on every call, one list for pipes and one for manholes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyneTra.Core.Rehab
{
    /// <summary>
    /// Stores rehabilitation cost estimations used when computing rehab plans and cost analysis.
    /// This entity contains estimate values per rehab category, diameter, material, and
    /// optional setup/material/labor breakdown.
    /// </summary>
    public class RehabCost
    {
        /// <summary>
        /// Key marks UID as the entity key; it is virtual so a derived type can override it.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key]
        public virtual Guid UID { get; set; }

        /// <summary>
        /// The name or code of the rehabilitation action (e.g. "Lining", "Replace").
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// In the seeds, only the Operation, Maintenance and Repair records set a Description.
        /// </summary>
        public string Description{ get; set; }

        /// <summary>
        /// The seeds use an empty string for each general record and a material code (PVC, AC, VCP)
        /// for material-specific rows, so several records can share one Name.
        /// </summary>
        public string AssetMaterial { get; set; }

        /// <summary>
        /// Diameter and Depth are not mapped. The diameter set on the PVC seed rows is therefore
        /// not part of the mapped entity.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public double Diameter { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public double Depth { get; set; }

        /// <summary>
        /// Seeds use 0, 1 and 2. Value 2 appears only on the diameter-specific PVC Replace rows.
        /// </summary>
        public int CostOption { get; set; }
        /// <summary>
        /// Flat cost for a single operation
        /// </summary>
        public double CostEach { get; set; }
        /// <summary>
        /// Cost per size unit (e.g., per inch or per mm)
        /// </summary>
        public double CostPerSize { get; set; }
        /// <summary>
        /// Cost per length unit (e.g., per meter or per foot)
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public double CostPerLength { get; set; }

        /// <summary>
        /// Optional breakdown of setup cost
        /// </summary>
        public double SetupCost { get; set; }
        /// <summary>
        /// Optional breakdown of material cost
        /// </summary>
        public double MaterialCost { get; set; }
        /// <summary>
        /// Optional breakdown of labor cost
        /// </summary>
        public double LaborCost { get; set; }

        /// <summary>
        /// Additional length buffer applied when computing candidate rehab lengths
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public double RehabBuffer { get; set; } = 0;

        /// <summary>
        /// If selected assets within this 'fuzzy' distance, they will be combined together for rehab decision and measure summary at connection points.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public double CombineDistance { get; set; } = 0;

        /// <summary>
        /// The constructor runs before any object initializer. Every instance, including each seed
        /// record, therefore gets a distinct UID even when the other fields match.
        /// </summary>
        public RehabCost()
        {
            UID = Guid.NewGuid();
        }

        /// <summary>
        /// Builds a list of action names for selection. The five built-in names come first, in a
        /// fixed order. Names from pRehabList follow in input order. A name is skipped when it is
        /// empty, when it is "Replace" in any casing, or when it already matches a listed name
        /// ignoring case. For example, input names "lining", "Replace", "Sliplining", "SLIPLINING"
        /// add only "Sliplining", which gives six entries.
        /// </summary>
        public static List<string> GetRehabList(List<RehabCost> pRehabList)
        {
            List<string> rehabList = new List<string>();
            rehabList.Add("Point Repair");
            rehabList.Add("Lining");
            rehabList.Add("Cleaning");
            rehabList.Add("Heavy Cleaning");
            rehabList.Add("Service");

            // A null list is accepted and yields just the five built-in names.
            if (pRehabList != null)
            {
                foreach (var item in pRehabList)
                {
                    if (String.IsNullOrEmpty(item.Name))
                        continue;
                    if (item.Name.ToUpper() == "REPLACE")
                        continue;
                    // The check runs against the list as it grows, so a duplicate that appears
                    // later in pRehabList is also dropped. The first spelling added is the one
                    // kept.
                    if (rehabList.Any(p => p.ToUpper() == item.Name.ToUpper()))
                        continue;
                    rehabList.Add(item.Name);
                }
            }
            return rehabList;
        }

        /// <summary>
        /// Return default (CostEach Option), serve as seed only. 
        /// </summary>
        /// <returns>
        /// Default (CostEach Option) rehab cost seeds. 
        /// </returns>
        public static List<RehabCost> GetRehabCostSeeds()
        {
            // Each call builds new instances, so callers can edit or store the returned records
            // without touching other copies.
            List<RehabCost> dt = new List<RehabCost>();
            // In the general rows, CostPerLength is eight times CostPerSize. For Point Repair, 10
            // × 8 = 80, and the same holds for Lining, Cleaning, Service, Replace and the general
            // Operation, Maintenance and Repair rows.
            dt.Add(new RehabCost() { Name = "Point Repair", AssetMaterial = "", CostOption = 0, CostEach = 500, CostPerSize = 10, CostPerLength = 80 });
            dt.Add(new RehabCost() { Name = "Lining", AssetMaterial = "", CostOption = 1, CostEach = 1000, CostPerSize = 5, CostPerLength = 40 });
            dt.Add(new RehabCost() { Name = "Cleaning", AssetMaterial = "", CostOption = 1, CostEach = 500, CostPerSize = 1, CostPerLength = 8 });
            dt.Add(new RehabCost() { Name = "Service", AssetMaterial = "", CostOption = 0, CostEach = 200, CostPerSize = 1, CostPerLength = 8 });

            // The pipe list uses "CCTV" here, where the manhole list uses "Inspection".
            dt.Add(new RehabCost() { Name = "CCTV", AssetMaterial = "", CostOption = 0, CostEach = 300, CostPerSize = 0.05, CostPerLength = 0.5 });
            dt.Add(new RehabCost() { Name = "Engineering Review", AssetMaterial = "", CostOption = 0, CostEach = 200, CostPerSize = 0.05, CostPerLength = 0.5 });

            // This general Replace row is followed by material-specific Replace rows: PVC with a
            // Diameter and CostOption 2, then AC and VCP with CostOption 1.
            dt.Add(new RehabCost() { Name = "Replace", AssetMaterial = "", CostOption = 1, CostEach = 5000, CostPerSize = 30, CostPerLength = 240 });

            // For the PVC rows, CostPerLength is about CostPerSize × Diameter. Here 46.92 × 4 =
            // 187.68. For the 8-inch row, 25.56 × 8 = 204.48, against a listed value of 204.51.
            dt.Add(new RehabCost() { Name = "Replace", AssetMaterial = "PVC", Diameter = 4, CostOption = 2, CostEach = 3000, CostPerSize = 46.92, CostPerLength = 187.68 });
            dt.Add(new RehabCost() { Name = "Replace", AssetMaterial = "PVC", Diameter = 6, CostOption = 2, CostEach = 3000, CostPerSize = 32.81, CostPerLength = 196.85 });
            dt.Add(new RehabCost() { Name = "Replace", AssetMaterial = "PVC", Diameter = 8, CostOption = 2, CostEach = 3000, CostPerSize = 25.56, CostPerLength = 204.51 });
            dt.Add(new RehabCost() { Name = "Replace", AssetMaterial = "PVC", Diameter = 10, CostOption = 2, CostEach = 3000, CostPerSize = 21.04, CostPerLength = 210.35 });
            dt.Add(new RehabCost() { Name = "Replace", AssetMaterial = "PVC", Diameter = 12, CostOption = 2, CostEach = 3000, CostPerSize = 18.02, CostPerLength = 216.19 });
            dt.Add(new RehabCost() { Name = "Replace", AssetMaterial = "PVC", Diameter = 15, CostOption = 2, CostEach = 3000, CostPerSize = 14.8, CostPerLength = 222.04 });
            dt.Add(new RehabCost() { Name = "Replace", AssetMaterial = "PVC", Diameter = 16, CostOption = 2, CostEach = 3000, CostPerSize = 14, CostPerLength = 224.06 });
            dt.Add(new RehabCost() { Name = "Replace", AssetMaterial = "PVC", Diameter = 18, CostOption = 2, CostEach = 3000, CostPerSize = 12.86, CostPerLength = 227.88 });
            dt.Add(new RehabCost() { Name = "Replace", AssetMaterial = "PVC", Diameter = 24, CostOption = 2, CostEach = 3000, CostPerSize = 10.01, CostPerLength = 240.22 });
            dt.Add(new RehabCost() { Name = "Replace", AssetMaterial = "PVC", Diameter = 27, CostOption = 2, CostEach = 3000, CostPerSize = 9.22, CostPerLength = 249.04 });
            dt.Add(new RehabCost() { Name = "Replace", AssetMaterial = "PVC", Diameter = 30, CostOption = 2, CostEach = 3000, CostPerSize = 8.7, CostPerLength = 260.86 });
            dt.Add(new RehabCost() { Name = "Replace", AssetMaterial = "PVC", Diameter = 36, CostOption = 2, CostEach = 3000, CostPerSize = 8.28, CostPerLength = 298 });

            // AC and VCP rows give no Diameter, so they keep the default of zero.
            dt.Add(new RehabCost() { Name = "Replace", AssetMaterial = "AC", CostOption = 1, CostEach = 3000, CostPerSize = 25, CostPerLength = 200 });
            dt.Add(new RehabCost() { Name = "Replace", AssetMaterial = "VCP", CostOption = 1, CostEach = 3000, CostPerSize = 25, CostPerLength = 200 });

            // Operation, Maintenance and Repair each have four rows: a general one followed by
            // PVC, AC and VCP rows. The AC Operation row is priced above the general row per size.
            dt.Add(new RehabCost() { Name = "Operation", AssetMaterial = "", Description = "Regular Operation Cost", CostOption = 1, CostEach = 400, CostPerSize = 1.5, CostPerLength = 12 });
            dt.Add(new RehabCost() { Name = "Operation", AssetMaterial = "PVC", Description = "Regular Operation Cost", CostOption = 1, CostEach = 300, CostPerSize = 1.5, CostPerLength = 12 });
            dt.Add(new RehabCost() { Name = "Operation", AssetMaterial = "AC", Description = "Regular Operation Cost", CostOption = 1, CostEach = 400, CostPerSize = 3.5, CostPerLength = 28 });
            dt.Add(new RehabCost() { Name = "Operation", AssetMaterial = "VCP", Description = "Regular Operation Cost", CostOption = 1, CostEach = 300, CostPerSize = 1.5, CostPerLength = 12 });
            dt.Add(new RehabCost() { Name = "Maintenance", AssetMaterial = "", Description = "Regular Maintance Cost", CostOption = 1, CostEach = 450, CostPerSize = 4, CostPerLength = 32 });
            dt.Add(new RehabCost() { Name = "Maintenance", AssetMaterial = "PVC", Description = "Regular Maintance Cost", CostOption = 1, CostEach = 350, CostPerSize = 2, CostPerLength = 16 });
            dt.Add(new RehabCost() { Name = "Maintenance", AssetMaterial = "AC", Description = "Regular Maintance Cost", CostOption = 1, CostEach = 450, CostPerSize = 3, CostPerLength = 24 });
            dt.Add(new RehabCost() { Name = "Maintenance", AssetMaterial = "VCP", Description = "Regular Maintance Cost", CostOption = 1, CostEach = 350, CostPerSize = 2, CostPerLength = 16 });
            dt.Add(new RehabCost() { Name = "Repair", AssetMaterial = "", Description = "Regular Repair Cost", CostOption = 1, CostEach = 1000, CostPerSize = 20, CostPerLength = 160 });
            dt.Add(new RehabCost() { Name = "Repair", AssetMaterial = "PVC", Description = "Regular Repair Cost", CostOption = 1, CostEach = 1000, CostPerSize = 10, CostPerLength = 80 });
            dt.Add(new RehabCost() { Name = "Repair", AssetMaterial = "AC", Description = "Regular Repair Cost", CostOption = 1, CostEach = 1000, CostPerSize = 12, CostPerLength = 96 });
            dt.Add(new RehabCost() { Name = "Repair", AssetMaterial = "VCP", Description = "Regular Repair Cost", CostOption = 1, CostEach = 1000, CostPerSize = 8, CostPerLength = 64 });

            // The list holds 29 records, 12 of them named "Replace".
            return dt;
        }

        /// <summary>
        /// Retrieves an array of default rehabilitation cost records specifically for manholes. 
        /// Serves as seed data for initial configuration.
        /// 
        /// Return default (CostEach Option), serve as seed only. 
        /// </summary>
        /// <returns>
        /// A collection of <see cref="RehabCost"/> objects representing 
        /// predefined maintenance and rehabilitation costs for manholes.
        /// </returns>
        public static List<RehabCost> GetManholeRehabCostSeeds()
        {
            // The manhole list holds 10 records, all general (empty material). Its first four rows
            // match the pipe seeds, and it has no material-specific rows.
            List<RehabCost> dt = new List<RehabCost>();
            dt.Add(new RehabCost() { Name = "Point Repair", AssetMaterial = "", CostOption = 0, CostEach = 500, CostPerSize = 10, CostPerLength = 80 });
            dt.Add(new RehabCost() { Name = "Lining", AssetMaterial = "", CostOption = 1, CostEach = 1000, CostPerSize = 5, CostPerLength = 40 });
            dt.Add(new RehabCost() { Name = "Cleaning", AssetMaterial = "", CostOption = 1, CostEach = 500, CostPerSize = 1, CostPerLength = 8 });
            dt.Add(new RehabCost() { Name = "Service", AssetMaterial = "", CostOption = 0, CostEach = 200, CostPerSize = 1, CostPerLength = 8 });

            dt.Add(new RehabCost() { Name = "Inspection", AssetMaterial = "", CostOption = 0, CostEach = 300, CostPerSize = 0.05, CostPerLength = 0.5 });
            dt.Add(new RehabCost() { Name = "Engineering Review", AssetMaterial = "", CostOption = 0, CostEach = 200, CostPerSize = 0.05, CostPerLength = 0.5 });
            // Same values as the general pipe Replace row.
            dt.Add(new RehabCost() { Name = "Replace", AssetMaterial = "", CostOption = 1, CostEach = 5000, CostPerSize = 30, CostPerLength = 240 });

            // Operation, Maintenance and Repair take the general values from the pipe seeds, with
            // no material variants.
            dt.Add(new RehabCost() { Name = "Operation", AssetMaterial = "", Description = "Regular Operation Cost", CostOption = 1, CostEach = 400, CostPerSize = 1.5, CostPerLength = 12 });
            dt.Add(new RehabCost() { Name = "Maintenance", AssetMaterial = "", Description = "Regular Maintance Cost", CostOption = 1, CostEach = 450, CostPerSize = 4, CostPerLength = 32 });
            dt.Add(new RehabCost() { Name = "Repair", AssetMaterial = "", Description = "Regular Repair Cost", CostOption = 1, CostEach = 1000, CostPerSize = 20, CostPerLength = 160 });
            // Like the pipe seeds, this builds a new list and new instances on each call.
            return dt;
        }
    }
}
