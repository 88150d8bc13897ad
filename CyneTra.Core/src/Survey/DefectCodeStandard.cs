#nullable disable
using System;
using System.Collections.Generic;

namespace CyneTra.Core.Survey
{
    /// <summary>
    /// Well-known standard identifiers that can be shared by project workflows.
    /// </summary>
    public static class DefectCodeStandardIds
    {
        /// <summary>
        /// PACP version 6.
        /// </summary>
        public const string PacpV6 = "pacp-v6";

        /// <summary>
        /// PACP version 7.
        /// </summary>
        public const string PacpV7 = "pacp-v7";

        /// <summary>
        /// MACP version 6.
        /// </summary>
        public const string MacpV6 = "macp-v6";

        /// <summary>
        /// MACP version 7.
        /// </summary>
        public const string MacpV7 = "macp-v7";

        /// <summary>
        /// EU pipe standard.
        /// </summary>
        public const string EuPipe = "eu-pipe";

        /// <summary>
        /// EU manhole standard.
        /// </summary>
        public const string EuManhole = "eu-manhole";

        /// <summary>
        /// Returns the current default standard for the supplied asset type.
        /// </summary>
        public static string GetDefault(DefectCodeStandardAssetType assetType)
        {
            // Every asset type other than Manhole falls through to PACP v7, including Pipe and any
            // value added later. Both returned IDs match the Id given to a built-in row in
            // DefectCodeStandardSeeds.GetBuiltIns. If a default is changed here, it should still
            // name a seeded Id, because an unseeded default would match no row in that list.
            return assetType == DefectCodeStandardAssetType.Manhole ? MacpV7 : PacpV7;
        }
    }

    /// <summary>
    /// Standard attached to a project workflow. Built-ins are distinct rows keyed by Id.
    /// </summary>
    public class DefectCodeStandard
    {
        /// <summary>
        /// Stable project-local standard identifier.
        /// </summary>
        public string Id { get; set; } = System.Guid.NewGuid().ToString("N");

        /// <summary>
        /// Human-readable standard name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Asset type supported by this standard.
        /// </summary>
        public DefectCodeStandardAssetType AssetType { get; set; }

        /// <summary>
        /// True for built-in standards.
        /// </summary>
        public bool IsBuiltIn { get; set; }

        /// <summary>
        /// Seed revision used for project-local refresh.
        /// </summary>
        public int Revision { get; set; } = 1;

        /// <summary>
        /// Built-in seed source metadata.
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Standard rows.
        /// </summary>
        public List<DefectCode> DefectCodes { get; set; } = new List<DefectCode>();

        /// <summary>
        /// Built-in standards are read-only.
        /// </summary>
        public bool IsReadOnly => IsBuiltIn;
    }
}
