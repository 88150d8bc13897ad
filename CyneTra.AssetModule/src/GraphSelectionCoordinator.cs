/*
 * Lets only one graph workspace document own the selection at a time: TryAcquire claims the slot,
 * Release or CancelIfOwner frees it, and an owner whose WorkspaceForm is disposed counts as free
 * once Owner or TryAcquire checks under the lock.
 */
using System;

namespace CyneTra.AssetModule;

public sealed class GraphSelectionCoordinator
{
    private readonly object m_gate = new();
    private readonly Action           m_cancelSelection;
    private          IGraphWorkspaceDocument? m_owner;

    public GraphSelectionCoordinator(Action cancelSelection)
    {
        m_cancelSelection = cancelSelection ?? throw new ArgumentNullException(nameof(cancelSelection));
    }

    public IGraphWorkspaceDocument? Owner
    {
        get
        {
            lock (m_gate)
            {
                ClearDisposedOwner();
                return m_owner;
            }
        }
    }

    public bool TryAcquire(IGraphWorkspaceDocument graph)
    {
        if (graph == null) throw new ArgumentNullException(nameof(graph));

        lock (m_gate)
        {
            ClearDisposedOwner();
            // A live owner blocks any other claim; a second TryAcquire by the owner itself also
            // returns false.
            if (m_owner != null) return false;
            m_owner = graph;
            return true;
        }
    }

    public void Release(IGraphWorkspaceDocument graph)
    {
        if (graph == null) return;

        lock (m_gate)
        {
            // Only the current owner, matched by reference, can free the slot.
            if (ReferenceEquals(m_owner, graph))
            {
                m_owner = null;
            }
        }
    }

    public bool CancelIfOwner(IGraphWorkspaceDocument graph)
    {
        if (graph == null) return false;

        lock (m_gate)
        {
            if (!ReferenceEquals(m_owner, graph))
            {
                return false;
            }

            // The callback runs under the lock before clearing, so if it throws the owner stays
            // set.
            m_cancelSelection();
            m_owner = null;
            return true;
        }
    }

    private void ClearDisposedOwner()
    {
        if (m_owner != null && m_owner.WorkspaceForm.IsDisposed)
        {
            m_owner = null;
        }
    }
}
