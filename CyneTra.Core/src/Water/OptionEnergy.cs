/*
 * Holds the global energy-cost settings edited in a categorized property grid: pump efficiency,
 * energy price, peak demand charge and the IDs of their time patterns. UID and ID are hidden from
 * the grid, and UID is marked as the key for database mapping.
 */
using CyneTra.Core.Common;
using CyneTra.Editor;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CyneTra.Core.Water
{
    public class OptionEnergy
    {
        /// <summary>
        /// reserved for UI to update model object within the model based on the UID
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Browsable(false)]
        public virtual Guid UID { get; set; }

        [StringLength(64)]
        [Browsable(false)]
        public string ID { get; set; }

        [Category("Energy")]
        [DisplayName("Pump Efficiency (%)")]
        public virtual Nullable<System.Single> GlobalPumpEfficiency { get; set; }

        [Category("Energy")]
        [DisplayName("Energy Price/kwh")]
        [Description("Average cost per kW-hour")]
        public virtual Nullable<System.Single> GlobalEnergyPrice { get; set; }

        /// <summary>
        /// Stores a pattern ID as text, not a pattern object, and display and entry go through
        /// BaseStringConverter.
        /// </summary>
        [Category("Energy")]
        [DisplayName("Energy Price Pattern")]
        [Description("Time pattern describing how energy price varies with time.")]
        [TypeConverter(typeof(BaseStringConverter))]
        public virtual string PricePatternId { get; set; }

        [Category("Energy")]
        [DisplayName("Peak Demand Charge")]
        [Description("Added cost per maximum kW usage during the simulation period.")]
        public virtual Nullable<System.Single> DemandCharge { get; set; }

        [Category("Energy")]
        [DisplayName("Peak Demand Charge Pattern")]
        [Description("Time pattern describing how peak demand charge varies with time.")]
        [TypeConverter(typeof(BaseStringConverter))]
        public virtual string DemandChargePattern { get; set; }

        /// <summary>
        /// Each new instance gets a fresh UID, efficiency starts at 70 and both prices start at 0.
        /// The two pattern IDs and ID stay null until assigned.
        /// </summary>
        public OptionEnergy()
        {
            UID = Guid.NewGuid();
            GlobalPumpEfficiency = 70;
            GlobalEnergyPrice = 0;
            DemandCharge = 0;
        }
    }
}
