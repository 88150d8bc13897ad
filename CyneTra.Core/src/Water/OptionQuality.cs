/*
 * Holds the water-quality analysis settings edited in a categorized property grid: analysis type,
 * traced node, concentration unit and chemical name, diffusivity, tolerance and hot-start file
 * handling. Unit, name and file are free strings, and nothing here checks them against the
 * selected analysis type.
 */
using CyneTra.Core.Common;
using CyneTra.Editor;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CyneTra.Core.Water
{
    public class OptionQuality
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


        [Category("Water Quality")]
        [DisplayName("Parameter")]
        [Description("Selects the type of water quality analysis to perform.")]
        public virtual QualType QualityType { get; set; }

        /// <summary>
        /// Edited through MultipleNodePicker rather than a plain text box. Several node IDs for
        /// multi-trace runs are kept in this one string.
        /// </summary>
        [Category("Water Quality")]
        [DisplayName("Trace Node ID")]
        [Description("ID of the node whose flow is being traced. Select multiple node IDs when using the multi-trace option.")]
        [Editor(typeof(MultipleNodePicker), typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string TraceNodeId { get; set; }

        [Category("Water Quality")]
        [DisplayName("Unit")]
        [Description("Mass units used to express concentration. Choices are mg/L ug/L. Units for Age and Trace analyses are fixed at hours and percent, respectively.")]
        public virtual string QualityUnit { get; set; }

        /// <summary>
        /// Hidden from the grid and not set by the constructor, so it starts as null.
        /// OptionReaction keeps its own separate TankOrder.
        /// </summary>
        [Browsable(false)]
        public virtual Nullable<Single> TankOrder { get; set; }

        [Category("Water Quality")]
        [DisplayName("Chemical Name")]
        public virtual string QualityName { get; set; }

        [Category("Water Quality")]
        [DisplayName("Relative Diffusivity")]
        [Description("Ratio of the molecular diffusivity of the chemical being modeled to that of chlorine at 20 deg.C(0.00112 sq ft / day). Use 2 if the chemical diffuses twice as fast as chlorine, 0.5 if half as fast, etc. Applies only when modeling mass transfer for pipe wall reactions.Set to zero to ignore mass transfer effects.")]
        public virtual Nullable<Single> SpecificDiffusivity { get; set; }

        /// <summary>
        /// Browsable(false) keeps this out of the grid, so its Category, DisplayName and
        /// Description are not shown there, yet the constructor still sets it to 0.1.
        /// </summary>
        [Category("Water Quality")]
        [DisplayName("Quality Tolerance")]
        [Description("Smallest change in quality that will cause a new parcel of water to be created in a pipe.")]
        [Browsable(false)]
        public virtual Nullable<Single> QualityTolerance { get; set; }

        [Category("Water Quality")]
        [DisplayName("Hotstart File Option")]
        [Description("Whether a hot start file is used or saved. Select the USE_SAVE option to continuously use and save a hot start file.")]
        public virtual HotstartOption HotstartOption { get; set; } = HotstartOption.NONE;

        /// <summary>
        /// Starts as an empty string rather than null, which is the blank case that the description
        /// covers.
        /// </summary>
        [Category("Water Quality")]
        [DisplayName("Hotstart File")]
        [Description("Location of the hotstart file. Specifies the location of the hot start file. If left blank, the file will be saved in the same location as the INP file.")]
        public virtual string HotstartFile { get; set; } = "";

        /// <summary>
        /// Each new instance gets a fresh UID, chlorine in mg/l and a diffusivity ratio of 1.
        /// QualityType stays at its enum's zero value and TraceNodeId stays null until assigned.
        /// </summary>
        public OptionQuality()
        {
            UID = Guid.NewGuid();
            QualityName = "Chlorine";
            QualityUnit = "mg/l";
            SpecificDiffusivity = 1;
            QualityTolerance = (float)0.1;
        }
    }
}
