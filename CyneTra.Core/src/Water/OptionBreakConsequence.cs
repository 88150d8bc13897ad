using CyneTra.Core.Common;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CyneTra.Core.Water
{
    /// <summary>
    /// outage analysis time: how to define the exact time when breaks are analyzed? it can be a fixed time (e.g. hour 0 in a 24-hour simulation) or the time when the highest demand occurs in the entire hydraulic system. This option is the fixed hour in a day that the outage analysis will be performed .
    /// </summary>
    public class OptionBreakConsequence
    {
        /// <summary>
        /// reserved for UI to update model object within the model based on the UID
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Browsable(false)]
        public virtual Guid UID { get; set; }

        /// <summary>
        /// Browsable(false) keeps the ID out of the property grid; StringLength caps it at 64
        /// characters for storage.
        /// </summary>
        [StringLength(64)]
        [Browsable(false)]
        public string ID { get; set; }

        [Category("Resilience Criteria")]
        [DisplayName("Minimum Pressure")]
        public virtual System.Single MinPressure { get; set; }

        [Category("Resilience Criteria")]
        [DisplayName("Maximum Velocity")]
        public virtual System.Single MaxVelocoty { get; set; }

        [Category("Resilience Criteria")]
        [DisplayName("Maximum Headloss/1000")]
        public virtual System.Single MinUnitHeadloss { get; set; }

        [Category("Resilience Criteria")]
        [DisplayName("Avg. Vol. of Water Consumed/Capita/Day")]
        public virtual System.Single DemandPerCapital { get; set; }

        [Category("Resilience Criteria")]
        [DisplayName("Compute Idle Facilities")]
        public virtual bool ComputeIdle { get; set; } = false;

        /// <summary>
        /// Stored as an "HH:MM" text with no parsing or validation here; the default "00:00" is the
        /// start of the simulated day.
        /// </summary>
        public virtual string Time { get; set; } = "00:00"; // HH:MM

        /// <summary>
        /// These two flags carry no Category or DisplayName, so the property grid lists them under
        /// its default grouping by property name.
        /// </summary>
        public bool AssessDisconnected { get; set; } = false;

        public bool ExcludeLowPressurePipes { get; set; } = true;

        /// <summary>
        /// Defaults: pressure 20, velocity 5, headloss 10 per 1000, 200 per capita per day, in
        /// whatever units the model uses; ComputeIdle is also set by its initializer.
        /// </summary>
        public OptionBreakConsequence()
        {
            // A fresh Guid per instance lets the UI find this object in the model by UID even
            // before it is stored.
            UID = Guid.NewGuid();
            MinPressure = 20f;
            MaxVelocoty = 5;
            MinUnitHeadloss = 10;
            DemandPerCapital = 200;
            ComputeIdle = false;
        }
    }
}
