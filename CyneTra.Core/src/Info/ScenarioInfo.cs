using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyneTra.Core.Info
{
    /// <summary>
    /// Scenario infomation.
    /// </summary>
    public class ScenarioInfo
    {
        /// <summary>
        /// Sized for the 25 slots the non-water branch of GetAlternativeInfos uses; the water
        /// branch uses only the first 11.
        /// </summary>
        private AlternativeInfo[] m_pAlternativeInfo = new AlternativeInfo[25];
        /// <summary>
        /// Name of Scenario to appear as the title in all drop-down lists of scenarios.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Name of Scenario that the current Scenario is nested under.The special name “*Base*” is given to the initial Scenario that always must exist and cannot be deleted.
        /// </summary>
        public string Parenent { get; set; }

        /// <summary>
        /// Optional descriptive remark about the drainage system. 
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// Additional remark appended to the bottom of a report.
        /// </summary>
        public string Note { get; set; }

        /// <summary>
        /// When the application imports scenario from INP file, INP file path should be passed to here.
        /// Do not aserialize into JSON file when exporting scenario.
        /// </summary>
        [JsonIgnore]
        public string INPFile { get; set; } = "";

        /// <summary>
        /// Default seed scenarios.
        /// </summary>
        /// <returns></returns>
        public static List<ScenarioInfo> GetScenarioSeeds()
        {
            // The seed scenario has an empty parent, so it is the root of the scenario tree.
            ScenarioInfo pScenario = new ScenarioInfo()
            {
                Name = "Base",
                Parenent = "",
                Comment = "Base scenario",
            };

            return new List<ScenarioInfo>() { pScenario };  
        }

        /// <summary>
        /// The alternatives.
        /// </summary>
        public AlternativeInfo[] AlternativeInfo
        {
            get { return m_pAlternativeInfo; }
            set { m_pAlternativeInfo = value; }
        }

        /// <summary>
        /// Gets the name of the alternative based on the alternative type.
        /// </summary>
        /// <param name="nAlternativeType"></param>
        /// <returns></returns>
        public string GetAlternativeName(int nAlternativeType)
        {
            // Negative types are not checked and throw IndexOutOfRangeException; too large a type
            // or a null slot gives an empty string.
            if (m_pAlternativeInfo == null || nAlternativeType >= m_pAlternativeInfo.Length)
                return "";
            else if (m_pAlternativeInfo[nAlternativeType] == null)
                return "";
            else
                return m_pAlternativeInfo[nAlternativeType].Name;
        }

        /// <summary>
        /// Resize AlternativeInfo Array.
        /// </summary>
        public void ResizeAlternativeInfoArray()
        {
            // Arrays already holding 25 or more slots are left alone, so a longer deserialized
            // array keeps its extra entries.
            if (m_pAlternativeInfo.Length > 24) 
                return;
            Array.Resize(ref m_pAlternativeInfo, 25);
        }

        /// <summary>
        /// Resize AlternativeInfo Array.
        /// </summary>
        public void ResizeWaterAlternativeInfoArray()
        {
            // Grows only arrays of 11 or fewer slots, and grows them to 25 rather than 11, so
            // water and non-water use the same length afterwards.
            if (m_pAlternativeInfo.Length > 11)
                return;
            Array.Resize(ref m_pAlternativeInfo, 25);
        }

        /// <summary>
        /// Ensure all alternative exists.
        /// </summary>
        public List<AlternativeInfo> GetAlternativeInfos(bool bIsWater=true)
        {
            // Fills empty slots in place, so the returned list shares its objects with the stored
            // array.
            List<AlternativeInfo> pAlternativeInfos = new List<AlternativeInfo>();
            if (bIsWater)
            {
                ResizeWaterAlternativeInfoArray();
                // Slots 0 to 10 inclusive, 11 alternatives for a water network.
                for (int i = 0; i <= 10; i++)
                {
                    if (m_pAlternativeInfo[i] == null)
                    {
                        m_pAlternativeInfo[i] = new AlternativeInfo(i, "");
                    }
                    pAlternativeInfos.Add(m_pAlternativeInfo[i]);    
                }
            }
            else
            {
                ResizeAlternativeInfoArray();
                // Slots 0 to 24 inclusive, 25 alternatives; only slots created here are flagged as
                // non-water.
                for (int i = 0; i <= 24; i++)
                {
                    if (m_pAlternativeInfo[i] == null)
                    {
                        m_pAlternativeInfo[i] = new AlternativeInfo(i, "");
                        m_pAlternativeInfo[i].IsWater = false;
                    }
                    pAlternativeInfos.Add(m_pAlternativeInfo[i]);
                }
            }

            return pAlternativeInfos;
        }

        /// <summary>
        /// Apply query on all scenarios.
        /// </summary>
        public bool ApplyQuery { get; set; } = false;

        /// <summary>
        /// The query id to apply.
        /// </summary>
        public string QueryID { get; set; } = "";

        /// <summary>
        /// Whether to include control Link in query.
        /// </summary>
        public bool QueryIncludeControlLink { get; set; } = false;


        /// <summary>
        /// Apply demand on all scenarios.
        /// </summary>
        public bool ApplyDemand { get; set; } = false;

        /// <summary>
        /// The demand set id to apply.
        /// </summary>
        public string DemandSetID { get; set; } = "";
    }
}
