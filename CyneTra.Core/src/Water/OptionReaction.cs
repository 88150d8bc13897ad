/*
 * Holds the global reaction-kinetics settings for water-quality runs, edited under a single
 * Reactions category in a property grid: reaction orders, global bulk and wall coefficients, a
 * limiting concentration and a wall coefficient correlation.
 */
using CyneTra.Core.Common;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CyneTra.Core.Water
{
    public class OptionReaction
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

        [Category("Reactions")]
        [DisplayName("Bulk Reaction Order")]
        public virtual Nullable<Single> BulkOrder { get; set; }

        [Category("Reactions")]
        [DisplayName("Wall Reaction Order")]
        public virtual Nullable<Single> WallOrder { get; set; }

        /// <summary>
        /// Hidden from the grid, yet the constructor still gives it a value of 1.
        /// </summary>
        [Browsable(false)]
        public virtual Nullable<Single> TankOrder { get; set; }

        [Category("Reactions")]
        [DisplayName("Global Bulk Coeff.")]
        public virtual Nullable<Single> GlobalBulk { get; set; }

        [Category("Reactions")]
        [DisplayName("Global Wall Coeff.")]
        public virtual Nullable<Single> GlobalWall { get; set; }

        [Category("Reactions")]
        [DisplayName("Limiting Concentraction")]
        public virtual Nullable<Single> Concenlimit { get; set; }

        [Category("Reactions")]
        [DisplayName("Wall Coeff. Correlation")]
        public virtual Nullable<Single> WallCoeffCorrelation { get; set; }


        /// <summary>
        /// Each new instance gets a fresh UID and first-order bulk and wall reactions. The global
        /// coefficients are negative, -0.5 for bulk and -1.0 for wall, and the limiting
        /// concentration and correlation start at zero.
        /// </summary>
        public OptionReaction()
        {
            UID = Guid.NewGuid();
            BulkOrder = (Single)1.0;
            WallOrder = (Single)1.0;
            TankOrder = (Single)1.0;
            GlobalBulk = (Single)(-0.50);
            GlobalWall = (Single)(-1.0);
            Concenlimit = (Single)0.0;
            WallCoeffCorrelation = (Single)0.0;

        }
    }
}
