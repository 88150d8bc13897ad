/*
 * Contract for a form shown as a graph workspace document: it supplies its form, tab caption and
 * tooltip, signals presentation changes, and takes activation, refresh and closing calls.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    public interface IGraphWorkspaceDocument
    {
        Form WorkspaceForm { get; }
        string WorkspaceTabCaption { get; }
        string WorkspaceTabTooltip { get; }
        event EventHandler WorkspacePresentationChanged;
        void SetWorkspaceControlsVisible(bool visible);
        void OnWorkspaceActivated();
        Task RefreshWorkspaceDataAsync();
        void OnWorkspaceClosing();
    }
}
