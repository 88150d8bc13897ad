/*
 * Describes a saved graph workspace: window size, position and state, panel visibility, a layout
 * string, and the open graph documents, each pairing an Id with a GraphInfo.
 */
using System.Collections.Generic;

namespace CyneTra.Core.Info
{
    public class GraphWorkspaceInfo : SavedItemInfo
    {
        /// <summary>
        /// New objects start at 3; when JSON is read into this class, a file without this field
        /// also ends up with 3.
        /// </summary>
        public int SchemaVersion { get; set; } = 3;

        public bool? LegendsVisible { get; set; }

        public bool ControlsVisible { get; set; } = true;

        public int WindowWidth { get; set; }

        public int WindowHeight { get; set; }

        public int? WindowLeft { get; set; }

        public int? WindowTop { get; set; }

        public bool? WindowMaximized { get; set; }

        public string ActiveDocumentId { get; set; }

        public string LayoutXml { get; set; }

        public List<GraphWorkspaceDocumentInfo> Documents { get; set; } = new List<GraphWorkspaceDocumentInfo>();
    }

    public class GraphWorkspaceDocumentInfo
    {
        public string Id { get; set; }

        public GraphInfo Graph { get; set; }
    }
}
