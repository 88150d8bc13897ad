/*
 * Groups the parameter sets of one low-impact development control: surface, soil, storage, drain,
 * drain mat and pavement layers, plus a list of pollutant removals, keyed by an asset ID and a
 * type. Each layer class shown here is a plain property-grid holder with no logic, and its display
 * names give the units.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace CyneTra.Editor.SWMM
{
    public class LIDControl
    {
        public string AssetId { get; set; }

        public LIDType Type { get; set; }       

        public LIDSurface Surface { get; set; }

        public LIDSoil Soil { get; set; }

        public LIDStorage Storage { get; set; }

        public LIDDrain Drain { get; set; }

        public LIDDrainMat DrainMat { get; set; }

        public LIDPavement Pavement { get; set; }

        public List<LIDRemoval> PollutRmvs { get; set; }
        
        /// <summary>
        /// The constructor creates every layer object and an empty removal list, so callers can
        /// write fields right away; the setters still accept null later.
        /// </summary>
        public LIDControl()
        {
            this.Surface = new LIDSurface();
            this.Soil = new LIDSoil();
            this.Storage = new LIDStorage();
            this.Drain = new LIDDrain();
            this.DrainMat = new LIDDrainMat();
            this.Pavement = new LIDPavement();
            this.PollutRmvs = new List<LIDRemoval>();
        }
    }

    /// <summary>
    /// Berm height is in inches or millimeters, slope in percent, and swale side slope is run over
    /// rise, as the display names state.
    /// </summary>
    public class LIDSurface
    {
        [Category("Surface")]
        [DisplayName("Berm Height (in or mm)")]
        public double StorHt { get; set; }

        [Category("Surface")]
        [DisplayName("Vegetation Vol. Fraction")]
        public double VegFrac { get; set; }

        [Category("Surface")]
        [DisplayName("Surface Roughness")]
        public double Rough { get; set; }

        [Category("Surface")]
        [DisplayName("Surface Slope (%)")]
        public double Slope { get; set; }

        [Category("Surface")]
        [DisplayName("Swale Side Slope (run/rise)")]
        public double Xslope { get; set; }
    }

    public class LIDPavement
    {
        [Category("Pavement")]
        [DisplayName("Thickness (in or mm)")]
        public double Thick { get; set; }

        /// <summary>
        /// Vratio is voids over solids, a ratio that can exceed 1, unlike the volume fractions of
        /// the soil layer.
        /// </summary>
        [Category("Pavement")]
        [DisplayName("Void Ratio (voids/solids)")]
        public double Vratio { get; set; }

        [Category("Pavement")]
        [DisplayName("Impervious Surface Ratio")]
        public double FracImp { get; set; }

        [Category("Pavement")]
        [DisplayName("Permeability (in/hr or mm/hr)")]
        public double Perm { get; set; }

        [Category("Pavement")]
        [DisplayName("Clogging Factor")]
        public double Vclog { get; set; }

        /// <summary>
        /// Treg is in days and Freg is a fraction, per their display names.
        /// </summary>
        [Category("Pavement")]
        [DisplayName("Regeneration Interval (days)")]
        public double Treg { get; set; }

        [Category("Pavement")]
        [DisplayName("Regeneration Fraction")]
        public double Freg { get; set; }
    }

    public class LIDSoil
    {
        [Category("Soil")]
        [DisplayName("Thickness (in or mm)")]
        public double Thick { get; set; }

        /// <summary>
        /// Porosity, field capacity and wilting point are volume fractions, so each lies between 0
        /// and 1.
        /// </summary>
        [Category("Soil")]
        [DisplayName("Porosity (vol. fraction)")]
        public double Por { get; set; }

        [Category("Soil")]
        [DisplayName("Field Capacity (vol. fraction)")]
        public double FC { get; set; }

        [Category("Soil")]
        [DisplayName("Wilting Point (vol. fraction)")]
        public double WP { get; set; }

        [Category("Soil")]
        [DisplayName("Conductivity (in/hr or mm/hr)")]
        public double Ksat { get; set; }

        /// <summary>
        /// Kcoeff has no unit in its display name, unlike Ksat, which is in in/hr or mm/hr.
        /// </summary>
        [Category("Soil")]
        [DisplayName("Conductivity Slope")]
        public double Kcoeff { get; set; }

        [Category("Soil")]
        [DisplayName("Suction Head (in or mm)")]
        public double Suct { get; set; }
    }
}
