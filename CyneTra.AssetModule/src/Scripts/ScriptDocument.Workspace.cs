/*
 * Hosts script editor pages as documents in a DevExpress tabbed view, mapping each page control to
 * its document so that selection, captions and removal can be handled by page. The current page is
 * kept in selectedPage and announced through SelectionChanged from three places: the SelectedPage
 * setter, the view's DocumentActivated event and each page's Enter event. A user's close request
 * is always cancelled and handed to CloseRequested on a later message, and RemovePage is the path
 * that actually removes a tab. While those removals run, and during disposal, the removing and
 * disposing flags make the handlers do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Utils;
using DevExpress.XtraBars.Docking2010;
using DevExpress.XtraBars.Docking2010.Views;
using DevExpress.XtraBars.Docking2010.Views.Tabbed;

namespace CyneTra.AssetModule.Scripts
{
    internal sealed class ScriptDocumentTabs : System.Windows.Forms.UserControl
    {
        private readonly DocumentManager manager;
        /// <summary>
        /// Pages currently hosted; every handler and setter checks membership here before acting on
        /// a page.
        /// </summary>
        private readonly Dictionary<System.Windows.Forms.Control, Document> documents = new();
        /// <summary>
        /// Documents whose deferred close callback has not run yet; a second closing event for the
        /// same document before then is ignored.
        /// </summary>
        private readonly HashSet<Document> pendingCloses = new();
        private System.Windows.Forms.Control? selectedPage;
        /// <summary>
        /// removing is true only during RemovePage's controller call, and disposing stays true from
        /// Dispose onward.
        /// </summary>
        private bool removing, disposing;

        internal TabbedView View { get; }
        internal event System.EventHandler? SelectionChanged;
        /// <summary>
        /// Given the page when its tab is closed; true leaves selection and focus as the callback
        /// left them, but only if that tab was the selected one.
        /// </summary>
        internal Func<System.Windows.Forms.Control, bool>? CloseRequested { get; set; }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr GetFocus();

        internal System.Windows.Forms.Control? SelectedPage
        {
            get => selectedPage;
            set
            {
                // Null pages, unhosted pages and calls during teardown are ignored, so selecting a
                // removed page changes nothing.
                if (disposing || Disposing || IsDisposed || value is null || !documents.ContainsKey(value)) return;
                View.ActivateDocument(value);
                var form = value.FindForm();
                // A page docked in a floating form of its own brings that form forward, but only
                // if the form is visible.
                if (form is not null && form != FindForm() && form.Visible) form.Activate();
                selectedPage = value;
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal ScriptDocumentTabs()
        {
            Dock = System.Windows.Forms.DockStyle.Fill;
            AccessibleName = "Open script files";
            manager = new();
            View = new();
            manager.ContainerControl = this;
            manager.ViewCollection.Add(View);
            manager.View = View;
            manager.ShowToolTips = DefaultBoolean.True;
            View.EnableFreeLayoutMode = DefaultBoolean.True;
            View.FloatingDocumentContainer = FloatingDocumentContainer.SingleDocument;
            View.ShowDockGuidesOnPressingShift = DefaultBoolean.False;
            View.DocumentProperties.AllowDock = true;
            View.DocumentProperties.AllowFloat = true;

            View.DocumentProperties.TabWidth = 0;
            View.DocumentProperties.MaxTabWidth = int.MaxValue;
            View.DocumentGroupProperties.HeaderAutoFill = DefaultBoolean.False;
            View.DocumentGroupProperties.MultiLine = false;
            View.DocumentGroupProperties.ClosePageButtonShowMode = DevExpress.XtraTab.ClosePageButtonShowMode.InActiveTabPageHeader;
            View.DocumentGroupProperties.CloseTabOnMiddleClick = DevExpress.XtraTabbedMdi.CloseTabOnMiddleClick.OnMouseDown;

            // Keeps selectedPage in step with tab clicks; activations of unknown documents or
            // during removal are dropped.
            View.DocumentActivated += (_, e) =>
            {
                if (disposing || removing) return;
                var page = e.Document?.Control;
                if (page is null || !documents.ContainsKey(page)) return;
                selectedPage = page;
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            };
            View.DocumentClosing += OnDocumentClosing;
        }

        internal void AddPage(System.Windows.Forms.Control page, string? relativePath = null)
        {
            // Adding a page that is already hosted only selects it, so one page never gets two
            // tabs.
            if (documents.ContainsKey(page))
            {
                SelectedPage = page;
                return;
            }

            // Without a path the name is random and unique; with a path it is derived from the
            // path, so reopening the same path gives the same name.
            page.Name = relativePath is null
                ? "scriptDocument_" + Guid.NewGuid().ToString("N")
                : DocumentName(relativePath);
            var document = (Document)View.AddDocument(page);
            documents.Add(page, document);
            // Focus entering the page's contents also selects it, even when no tab activation
            // fires.
            page.Enter += (_, _) =>
            {
                if (disposing || removing || !documents.ContainsKey(page)) return;
                selectedPage = page;
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            };
            document.Caption = page.Text;
            SelectedPage = page;
        }

        /// <summary>
        /// The path is upper-cased with the invariant culture before hashing, so paths differing
        /// only in letter case share a name: the prefix plus 64 hex digits.
        /// </summary>
        internal static string DocumentName(string relativePath) =>
            "scriptDocument_" + Convert.ToHexString(
                System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(relativePath.ToUpperInvariant())));

        internal void UpdateIdentity(System.Windows.Forms.Control page, string relativePath) =>
            page.Name = DocumentName(relativePath);

        internal const int FolderCaptionLimit = 24;

        /// <summary>
        /// Shortens only the folder part, counted in text elements, and always keeps the file name
        /// whole. parts holds the start index of each element, so a 30-element folder keeps its
        /// first 23 elements plus "…". The " (Main)" tag needs the whole path to equal script.py in
        /// any case, so "Script.PY", dirty, gives "Script.PY (Main) *".
        /// </summary>
        internal static string FormatCaption(string relativePath, bool dirty, bool readOnly)
        {
            int slash = relativePath.LastIndexOf('/');
            string caption = relativePath;
            if (slash >= 0)
            {
                string folder = relativePath[..slash];
                var parts = System.Globalization.StringInfo.ParseCombiningCharacters(folder);
                if (parts.Length > FolderCaptionLimit)
                    folder = folder[..parts[FolderCaptionLimit - 1]] + "…";
                caption = folder + relativePath[slash..];
            }

            return caption
                + (relativePath.Equals("script.py", StringComparison.OrdinalIgnoreCase) ? " (Main)" : "")
                + (dirty ? " *" : "")
                + (readOnly ? " [Read-only]" : "");
        }

        internal void SetCaption(System.Windows.Forms.Control page, string caption, string tooltip)
        {
            page.Text = caption;
            page.AccessibleName = caption;
            page.AccessibleDescription = tooltip + ". Close with Ctrl+W or File, Close Tab.";
            // An unhosted page still gets its own text and accessibility names updated.
            if (documents.TryGetValue(page, out var document))
            {
                document.Caption = caption;
                document.Tooltip = tooltip;
            }
        }

        internal void RemovePage(System.Windows.Forms.Control page)
        {
            // Dropping the pending close means a queued close callback later finds the page gone
            // and returns.
            if (!documents.Remove(page, out var document)) return;
            pendingCloses.Remove(document);
            if (selectedPage == page) selectedPage = null;
            // Set so that OnDocumentClosing and DocumentActivated leave the controller's own
            // removal alone; finally clears it even if removal throws.
            removing = true;
            try { View.Controller.RemoveDocument(document); }
            finally { removing = false; }
        }

        private void OnDocumentClosing(object sender, DocumentCancelEventArgs e)
        {
            if (disposing || removing) return;
            // Always cancels the view's own close; the decision is made on the next message by
            // CloseRequested.
            e.Cancel = true;
            if (e.Document is not Document document || !pendingCloses.Add(document)) return;
            var selected = SelectedPage;
            // Selection and focus are captured now because the closing click may move them before
            // the callback runs.
            var focused = FromChildHandle(GetFocus());

            BeginInvoke(new Action(() =>
            {
                try
                {
                    if (disposing || IsDisposed || document.Control is not { } page || !documents.ContainsKey(page)) return;
                    // Restores the earlier selection and focus when the close is declined or when
                    // the closed tab was not the selected one.
                    if (CloseRequested?.Invoke(page) != true || selected != page)
                    {
                        SelectedPage = selected;
                        // Raised again because the setter returns early when the saved page is
                        // null or already removed.
                        SelectionChanged?.Invoke(this, EventArgs.Empty);
                        if (focused != null && !focused.IsDisposed && focused.CanFocus) focused.Focus();
                    }
                }
                finally { pendingCloses.Remove(document); }
            }));
        }

        protected override void Dispose(bool disposingManaged)
        {
            if (disposingManaged && !disposing)
            {
                // Set first so that handlers fired while the manager is disposed do nothing; pages
                // are copied before the map is cleared.
                disposing = true;
                View.DocumentClosing -= OnDocumentClosing;
                System.Windows.Forms.Control[] pages = documents.Keys.ToArray();
                documents.Clear();
                pendingCloses.Clear();
                manager.Dispose();
                View.Dispose();

                // DevExpress does not dispose external page controls once they have been removed from
                // the container.
                foreach (var page in pages)
                    if (!page.IsDisposed) page.Dispose();
            }
            base.Dispose(disposingManaged);
        }
    }

    internal sealed class ScriptDocumentPage : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Gets the first look at each command key; true consumes the key, otherwise normal
        /// processing runs.
        /// </summary>
        internal Func<System.Windows.Forms.Keys, bool>? Command { get; set; }

        protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, System.Windows.Forms.Keys keyData) =>
            (Command?.Invoke(keyData) ?? false) || base.ProcessCmdKey(ref msg, keyData);
    }
}
