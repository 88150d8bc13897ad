/*
 * Holds the survey data for a pipe inspection and turns pixel measurements of defects into
 * physical sizes. A FaultViewPipe owns a list of FaultViewDefect, and each defect owns
 * FaultViewDefectGeometry entries. Each geometry converts pixel counts to area and length using a
 * height, diameter and thickness set through SetCondition; defects and pipes then roll those
 * values up, and the pipe skips defects marked fixed. Computed properties carry JsonIgnore, so
 * only raw measurements go to JSON, and the System.ComponentModel attributes control how each
 * property shows and whether it can be edited in a property grid. FaultViewScoring supplies
 * default tables that pair Breaker values with structural and O&M scores.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Newtonsoft.Json;

namespace CyneTra.Core.Survey
{
    /// <summary>
    /// One row of a scoring table: a Breaker value with the structural and O&amp;M scores paired
    /// with it; GetFaultViewScoringSeeds builds the default rows.
    /// </summary>
    public class FaultViewClassInfo
    {
        public double Breaker { get; set; }
        public float StructuralScore { get; set; }
        public float OMScore { get; set; }
    }

    /// <summary>
    /// A single recorded defect; Area, Length and Depth are derived from Geometries on every read
    /// and are never stored.
    /// </summary>
    public class FaultViewDefect
    {
        [System.ComponentModel.ReadOnly(true)]
        public string Defect { get; set; }
        [System.ComponentModel.ReadOnly(true)]
        public string Description { get; set; }
        [System.ComponentModel.ReadOnly(true)]
        public double Score { get; set; }
        [System.ComponentModel.ReadOnly(true)]
        public int Seconds { get; set; }
        /// <summary>
        /// Starts false; FaultViewPipe's DefectCount, DefectArea, DefectLength and MaxDepth leave
        /// out every defect whose Fixed is true.
        /// </summary>
        [System.ComponentModel.DisplayName("Has Been Fixed")]
        public bool Fixed { get; set; } = false;
        /// <summary>
        /// Not written to JSON and hidden from the property grid; it holds -1 until something
        /// assigns a distance.
        /// </summary>
        [JsonIgnore]
        [System.ComponentModel.Browsable(false)]
        public double Distance { get; set; } = -1;

        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.DisplayName("Details")]
        public List<FaultViewDefectGeometry> Geometries { get; set; }
        [System.ComponentModel.ReadOnly(true)]
        [JsonIgnore]
        public double Area
        {
            get 
            {
                // A null list returns 0, and Sum over an empty list is 0 as well; the result is
                // the total of all geometry areas.
                if (Geometries == null) return 0;
                else return Geometries.Sum(p => p.Area); 
            }
        }
        [System.ComponentModel.ReadOnly(true)]
        [JsonIgnore]
        public double Length
        {
            get
            {
                // Max throws on an empty sequence, so null and empty lists both return 0; with
                // geometry lengths 2.4 and 5.1 the result is 5.1, the longest part rather than the
                // total.
                if (Geometries == null || Geometries.Count < 1) return 0;
                else return Geometries.Max(p => p.Length);
            }
        }

        [System.ComponentModel.ReadOnly(true)]
        [JsonIgnore]
        public double Depth
        {
            get
            {
                // Same guard as Length, since Max throws on an empty list; the defect depth is the
                // deepest geometry's Depth.
                if (Geometries == null || Geometries.Count < 1) return 0;
                else return Geometries.Max(p => p.Depth);
            }
        }

        public String ImageLocation { get; set; }
        public String ImageName { get; set; }
    }

    /// <summary>
    /// One measured region of a defect; the pixel counts and outline describe the image, and
    /// SetCondition supplies the scale that turns them into area, length and depth.
    /// </summary>
    public class FaultViewDefectGeometry
    {
        /// <summary>
        /// These scale values are private, so Newtonsoft's default settings neither write nor read
        /// them and they are set only through SetCondition; Height starts at 0, Diameter at 36 and
        /// Thickness at 1.
        /// </summary>
        private double Height { get; set; }
        private double Diameter { get; set; } = 36;
        private double Thickness { get; set; } = 1;

        /// <summary>
        /// Sets all three scale values together; call it before reading Area or Length, since while
        /// Height is still 0 their divisor 5 * Height is zero.
        /// </summary>
        public void SetCondition(double rHeight, double rDiameter, double rThickness)
        {
            this.Height = rHeight;
            this.Diameter = rDiameter;
            this.Thickness = rThickness;
        }





        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Browsable(false)]
        public List<PointF> Outline { get; set; }

        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Browsable(false)]
        public double Pixel { get; set; }

        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Browsable(false)]
        public double LengthInPixel { get; set; }

        [System.ComponentModel.ReadOnly(true)]
        [JsonIgnore]
        public double Area { 
            get
            {
                // Pixel is scaled by π·Diameter/(5·Height) and rounded to two decimals; e.g. Pixel
                // 100, Diameter 36 and Height 480 give 100 × 113.097 / 2400 ≈ 4.712, returned as
                // 4.71.
                double result = Pixel * Math.PI * Diameter / (5 * Height);
                result = Math.Round(result, 2);
                return result;
            }
        }

        [System.ComponentModel.ReadOnly(true)]
        [JsonIgnore]
        public double Length
        {
            get
            {
                // The same scale factor as Area, applied to LengthInPixel; e.g. LengthInPixel 50
                // with Diameter 36 and Height 480 gives 5654.87 / 2400 ≈ 2.356, returned as 2.36.
                double result = LengthInPixel * Math.PI * Diameter / (5 * Height);
                result = Math.Round(result, 2);
                return result;
            }
        }

        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Browsable(false)]
        public double DepthPercent { get; set; }

        [System.ComponentModel.ReadOnly(true)]
        [JsonIgnore]
        public double Depth
        {
            get
            {
                // Thickness defaults to 1, so before SetCondition the depth equals DepthPercent;
                // e.g. DepthPercent 0.3 with Thickness 12 gives 3.6, with no rounding.
                return DepthPercent * Thickness;
            }
        }

        [System.ComponentModel.ReadOnly(true)]
        public int ClockHour { get; set; }
    }

    /// <summary>
    /// One surveyed pipe with its score fields and defects; the defect totals are recomputed from
    /// Defects on each read, counting only defects not marked fixed.
    /// </summary>
    public class FaultViewPipe
    {
        [System.ComponentModel.ReadOnly(true)]
        public long ID { get; set; }
        public string PipeID { get; set; }
        public double Length { get; set; }
        [System.ComponentModel.Browsable(false)]
        public double Duration { get; set; }
        [System.ComponentModel.ReadOnly(true)]
        public double PeakScore { get; set; }
        [System.ComponentModel.ReadOnly(true)]
        public string QuickScore { get; set; }
        [System.ComponentModel.ReadOnly(true)]
        public double TotalScore { get; set; }
        [System.ComponentModel.ReadOnly(true)]
        public double MeanScore { get; set; }


        [System.ComponentModel.ReadOnly(true)]
        public double StructuralPeakScore { get; set; }
        [System.ComponentModel.Browsable(false)]
        public string StructuralQuickScore { get; set; }
        [System.ComponentModel.Browsable(false)]
        public double StructuralTotalScore { get; set; }
        [System.ComponentModel.Browsable(false)]
        public double StructuralMeanScore { get; set; }

        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.DisplayName("O&M Peak Score")]
        public double OMPeakScore { get; set; }
        [System.ComponentModel.Browsable(false)]
        public string OMQuickScore { get; set; }
        [System.ComponentModel.Browsable(false)]
        public double OMTotalScore { get; set; }
        [System.ComponentModel.Browsable(false)]
        public double OMMeanScore { get; set; }

        [System.ComponentModel.Browsable(false)]
        public double TotalCost { get; set; }


        [System.ComponentModel.DisplayName("Video")]
        public string VideoName { get; set; } = "";
        public string VideoLocation { get; set; } = "";
        [System.ComponentModel.DisplayName("Survey Date")]
        public DateTime Date { get; set; } = DateTime.Now;
        public List<FaultViewDefect> Defects { get; set; }
        /// <summary>
        /// Not written to JSON, so after loading it stays null unless other code fills it.
        /// </summary>
        [JsonIgnore]
        [System.ComponentModel.ReadOnly(true)]
        public List<Inspection> InspectionScores { get; set; }

        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Browsable(false)]
        public int DefectCount
        {
            get
            {
                // Counts defects whose Fixed is false; a null or empty list yields 0.
                if (Defects == null || Defects.Count < 1) return 0;
                else return Defects.Count(p => !(p.Fixed));
            }
        }
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Browsable(false)]
        public double DefectArea
        {
            get
            {
                // The guard counts unfixed defects first, so a list where every defect is fixed
                // returns 0 just like an empty one.
                if (Defects == null || Defects.Count(item => !item.Fixed) < 1) return 0;
                else return Defects.Where(item => !item.Fixed).Sum(p => p.Area);
            }
        }
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Browsable(false)]
        public double DefectLength
        {
            get
            {
                // Adds each unfixed defect's Length, which is already its longest geometry, so two
                // defects with longest parts 2.4 and 5.1 give 7.5.
                if (Defects == null || Defects.Count(item => !item.Fixed) < 1) return 0;
                else return Defects.Where(item => !item.Fixed).Sum(p => p.Length);
            }
        }
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Browsable(false)]
        public double MaxDepth
        {
            get
            {
                // The unfixed-count guard is needed here because Where yields nothing when every
                // defect is fixed, and Max would throw on that empty sequence.
                if (Defects == null || Defects.Count(item => !item.Fixed) < 1) return 0;
                else return Defects.Where(item => !item.Fixed).Max(p => p.Depth);
            }
        }
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Browsable(false)]
        public double Height { get; set; }
        /// <summary>
        /// Defaults to 36, the same starting value as a geometry's Diameter.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public double Dimater { get; set; } = 36;
    }

    public class FaultViewScoring
    {
        public List<FaultViewClassInfo> DepthScoring { get; set; }
        public List<FaultViewClassInfo> LengthScoring { get; set; }
        public List<FaultViewClassInfo> AreaScoring { get; set; }

        /// <summary>
        /// Builds new lists on every call, so a caller can change the returned tables without
        /// affecting later calls; each table has five rows in ascending Breaker order.
        /// </summary>
        public static FaultViewScoring GetFaultViewScoringSeeds()
        {
            FaultViewScoring result = new FaultViewScoring();
            result.DepthScoring = new List<FaultViewClassInfo>();
            // Depth rows run from Breaker 0.2 to 1 in steps of 0.2, with structural scores 1 to 5
            // and O&M score 0.
            result.DepthScoring.Add(new FaultViewClassInfo() { Breaker = 0.2, StructuralScore = 1, OMScore = 0 });
            result.DepthScoring.Add(new FaultViewClassInfo() { Breaker = 0.4, StructuralScore = 2, OMScore = 0 });
            result.DepthScoring.Add(new FaultViewClassInfo() { Breaker = 0.6, StructuralScore = 3, OMScore = 0 });
            result.DepthScoring.Add(new FaultViewClassInfo() { Breaker = 0.8, StructuralScore = 4, OMScore = 0 });
            result.DepthScoring.Add(new FaultViewClassInfo() { Breaker = 1, StructuralScore = 5, OMScore = 0 });


            result.LengthScoring = new List<FaultViewClassInfo>();
            // Length rows use Breaker 5, 20, 50, 100 and 500 for structural scores 1 to 5, with
            // O&M score 0.
            result.LengthScoring.Add(new FaultViewClassInfo() { Breaker = 5, StructuralScore = 1, OMScore = 0 });
            result.LengthScoring.Add(new FaultViewClassInfo() { Breaker = 20, StructuralScore = 2, OMScore = 0 });
            result.LengthScoring.Add(new FaultViewClassInfo() { Breaker = 50, StructuralScore = 3, OMScore = 0 });
            result.LengthScoring.Add(new FaultViewClassInfo() { Breaker = 100, StructuralScore = 4, OMScore = 0 });
            result.LengthScoring.Add(new FaultViewClassInfo() { Breaker = 500, StructuralScore = 5, OMScore = 0 });


            result.AreaScoring = new List<FaultViewClassInfo>();
            // Area rows carry only O&M scores: 0 at Breaker 50, then 2, 3, 4 and 5 at 200, 500,
            // 1000 and 5000; the structural score is 0 in every row.
            result.AreaScoring.Add(new FaultViewClassInfo() { Breaker = 50, StructuralScore = 0, OMScore = 0 });
            result.AreaScoring.Add(new FaultViewClassInfo() { Breaker = 200, StructuralScore = 0, OMScore = 2 });
            result.AreaScoring.Add(new FaultViewClassInfo() { Breaker = 500, StructuralScore = 0, OMScore = 3 });
            result.AreaScoring.Add(new FaultViewClassInfo() { Breaker = 1000, StructuralScore = 0, OMScore = 4 });
            result.AreaScoring.Add(new FaultViewClassInfo() { Breaker = 5000, StructuralScore = 0, OMScore = 5 });
            return result;
        }
    }
}
