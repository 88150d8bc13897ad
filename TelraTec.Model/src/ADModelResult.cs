/*
 * Result record whose [Key] ID is its primary key, pairing a named, timestamped float value with
 * alert, score and p-value numbers.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TelraTec.Model
{
    public class ADModelResult
    {
        [Key]
        public string ID { get; set; }

        public string Name { get; set; }

        public DateTime Time { get; set; }

        public float TSValue { get; set; }

        public double Alert { get; set; }
        public double Score { get; set; }
        public double PValue { get;set; }

    }
}
