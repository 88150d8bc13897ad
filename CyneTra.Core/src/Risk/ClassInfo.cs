/*
 * Holds one score class, with a numeric Breaker or a Class text, the Score it gives, a label, an
 * order and an Amount total; its UID is separate from the ID string, which the seeds set to the
 * owning item's ID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace CyneTra.Core.Risk
{
    public class ClassInfo
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public virtual Guid UID { get; set; }
        public string ID { get; set; }
        public int SEQ { get; set; }
        public float Score { get; set; }
        public string Class { get; set; }
        public double Breaker { get; set; }
        public string Label { get; set; }
        public double Amount { get; set; }
        public ClassInfo()
        { 
            UID = Guid.NewGuid();
        }
    }
}
