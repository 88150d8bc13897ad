/*
 * Plain settings for computing peaking factors, with no calculation of their own. They cover the
 * factor type, a population-to-factor table, flow factor and exponent defaults, the table and
 * fields to read population from, and the chosen method with its equation coefficients.
 * PopulationFactor.GetDefault supplies a starter table, and PeakingEquation groups the equation
 * coefficients with display labels.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace CyneTra.Core.Info
{
    public class PeakingFactorInfo
    {
        public PeakingFactorType FactorType { get; set; } = PeakingFactorType.Population;
        /// <summary>
        /// Factors starts as null; callers that need a table can assign
        /// PopulationFactor.GetDefault().
        /// </summary>
        public List<PopulationFactor> Factors { get; set; }
        public double FlowFactor { get; set; } = 2.29;
        public double FlowExponent { get; set; } = 0.89;
        public int DatasourceType { get; set; } = 0;
        public string Table { get; set; } = "";
        public string IDField { get; set; } = "";
        public string PopField { get; set; } = "";
        public bool AggregateUpstream { get; set; } = false;


        public double HarmanMultiplier { get; set; } = 1;
        public PeakingFactorMethod Method { get; set; } = PeakingFactorMethod.Tabular;
        public PeakingEquation Equation { get; set; } = new PeakingEquation();

        public PeakingFactorInfo()
        { 
        }
    }

    /// <summary>
    /// The DisplayName attributes give the labels that attribute-aware user interfaces show in
    /// place of the short property names.
    /// </summary>
    public class PeakingEquation
    { 
        [DisplayName ("Coefficent (c1)")]
        public double c1 { get; set; } = 0;
        [DisplayName("Coefficent (c2)")]
        public double c2 { get; set; } = 0;
        [DisplayName("Coefficent (c3)")]
        public double c3 { get; set; } = 1;
        [DisplayName("Exponent (e1)")]
        public double e1 { get; set; } = 0.108;
        [DisplayName("Exponent (e2)")]
        public double e2 { get; set; } = 1;

        [DisplayName("gradient (m1)")]
        public double m1 { get; set; } = 2.01; 

        [DisplayName("gradient (m2)")]
        public double m2 { get; set; } = 0;  
    }

    public class PopulationFactor
    { 
        public double Population { get; set; }
        public double Factor { get; set; }
        public PopulationFactor(double rPopulation, double rFactor) 
        { 
            this.Population = rPopulation;
            this.Factor = rFactor;
        }

        /// <summary>
        /// Builds a new list on each call, so callers may change it freely. The rows run from
        /// population 100 to 500 in steps of 100, with the factor falling from 3.62 to 2.64.
        /// </summary>
        public static List<PopulationFactor> GetDefault()
        {
            List<PopulationFactor> factors = new List<PopulationFactor>();
            factors.Add(new PopulationFactor(100, 3.62));
            factors.Add(new PopulationFactor(200, 3.14));
            factors.Add(new PopulationFactor(300, 2.9));
            factors.Add(new PopulationFactor(400, 2.74));
            factors.Add(new PopulationFactor(500, 2.64));
            return factors;
        }
    }
}
