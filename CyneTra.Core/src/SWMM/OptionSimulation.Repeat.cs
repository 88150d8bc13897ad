/*
 * Bundles the option groups of one simulation. The constructor creates the general, dates,
 * time-step and dynamic-wave groups, while the implicit group is built lazily. On the first read
 * of OptionImplicit with nothing assigned, it is derived from the others: the routing step becomes
 * six times the time-step routing step, the report step is raised to at least that value, and the
 * minimum surface area is copied from the dynamic-wave options. Once built or assigned, the object
 * is returned as is, so later edits to the other groups do not flow into it.
 */
using CyneTra.Core.Utl;
using CyneTra.Editor;

namespace CyneTra.Core.SWMM
{
    public class OptionSimulation
    {
        public OptionGeneral OptionGeneral { get; set; }
        public OptionDates OptionDates { get; set; }
        public OptionTimeSteps OptionTimeSteps { get; set; }

        public OptionDynamicWave OptionDynamicWave { get; set; }

        /// <summary>
        /// Public backing field; setting it to null makes the next read of OptionImplicit rebuild
        /// the object from the other groups.
        /// </summary>
        public OptionImplicit m_pOptionImplicit;
        public OptionImplicit OptionImplicit
        {
            get
            {
                if (m_pOptionImplicit == null)
                {
                    m_pOptionImplicit = new OptionImplicit();//Push from other options
                    if (this.OptionTimeSteps != null)
                    {
                        var nStep = 0;
                        // RoutingStep may be a plain number of seconds or a time string. For
                        // example, "30" becomes 180, and "0.5" becomes 3 after truncation to int.
                        if (StringHandling.IsNumeric(this.OptionTimeSteps.RoutingStep))
                        {
                            var dStep = StringHandling.Str2Dbl(this.OptionTimeSteps.RoutingStep, 0);
                            dStep *= 6;
                            nStep = (int)dStep;
                        }
                        else
                        {
                            nStep = ModelUtl.GetSeconds(this.OptionTimeSteps.RoutingStep);
                            nStep *= 6;
                        }

                        // A non-positive step leaves the step fields at the defaults of a new
                        // OptionImplicit.
                        if (nStep > 0)
                        {
                            m_pOptionImplicit.RoutingStep = ModelUtl.GetTime(nStep, false);
                            m_pOptionImplicit.ReportStep = m_pOptionImplicit.RoutingStep;

                            var nReportStep = ModelUtl.GetSeconds(this.OptionTimeSteps.ReportStep);
                            // Example: a routing step of 180 s with a report step of 60 s gives a
                            // report step of 180 s; a report step of 900 s stays 900.
                            if (nReportStep < nStep) nReportStep = nStep;
                            m_pOptionImplicit.ReportStep = ModelUtl.GetTime(nReportStep, false);//Report Step is greater or equal to Routing Step
                        }
                    }

                    if (this.OptionDynamicWave != null)
                    {
                        // Copied even when no time-step options are present, since this block is
                        // independent of the step derivation above.
                        m_pOptionImplicit.MinSurfArea = this.OptionDynamicWave.MinSurfArea;
                    }
                }
                return m_pOptionImplicit;
            }
            set => m_pOptionImplicit = value;
        }

        /// <summary>
        /// Leaves the implicit group unset so that its first read derives it from these freshly
        /// created groups.
        /// </summary>
        public OptionSimulation()
        {
            OptionGeneral = new OptionGeneral();
            OptionDates = new OptionDates();
            OptionTimeSteps = new OptionTimeSteps();
            OptionDynamicWave = new OptionDynamicWave();
        }
    }
}
