/*
 * Runs a multi-file editor window for one script program, tied to the project context captured
 * when it was built. It shows a file tree, Scintilla document tabs, a docked description pane and
 * run panes. Every open, save, run and window activation first compares that captured context with
 * the library's current one; once they differ, every buffer turns read-only and stays that way. A
 * static list of open windows lets the static import, mutation and run-preparation helpers find
 * every editor bound to the same program, so they can save, reload or refresh its tabs around a
 * library commit. Python tabs get completion lists, call tips and automatic indentation from a
 * per-tab cached analysis. An admitted run locks editing through a disposable lock, and the window
 * layout is stored as JSON holding embedded XML and restored when the window is first shown.
 */
using System; using System.Collections.Generic; using System.Linq; using System.Text; using System.Text.Json; using System.IO; using System.Xml; using System.Drawing; using System.Windows.Forms; using CyneTra.Application.Scripts; using ScintillaNET; using DevExpress.XtraBars.Docking;
namespace CyneTra.AssetModule.Scripts;

/// <summary>A text/project editor bound to one captured project context.</summary>
internal sealed partial class ScriptEditorForm : Form, IProjectBoundScriptEditor {
    /// <summary>
    /// Each command item with its command key and logical icon size: 16 for menu items, 20 for
    /// toolbar buttons. RefreshCommandImages redraws every image from this list at the current DPI,
    /// and UpdateCommandAvailability switches on the key to enable each item.
    /// </summary>
    private readonly List<(ToolStripItem Item,string Command,int Size)> commandImages=[];
    private bool wordWrap=true;
    private readonly ToolStripMenuItem explorerItem=new("Open in File Explorer"){AccessibleName="Open script root in File Explorer"};
    /// <summary>
    /// Re-entrancy guards. updatingPythonSignature stops ShowPythonSignature from re-entering,
    /// including from call-tip events raised while CancelPythonAssistance closes tips.
    /// refreshingMemberCompletion is set while ShowPythonCompletions rebuilds a list, so the cancel
    /// and refresh handlers that rebuild triggers do not clear or redraw it.
    /// </summary>
    private bool updatingPythonSignature,refreshingMemberCompletion;
    /// <summary>
    /// Snapshot of the last member-access list (after a dot): the editor that showed it, that
    /// editor's full text, the caret, and where the typed prefix began.
    /// MemberCompletionContextIsCurrent compares later edits against these values.
    /// </summary>
    private Scintilla? memberCompletionSource; private string? memberCompletionText; private int memberCompletionCaret,memberCompletionStart;
    /// <summary>
    /// Snapshot of the last capability-id or argument-key list. AcceptCatalogCompletion acts only
    /// when the editor's text and caret still equal this text and caret.
    /// </summary>
    private Scintilla? catalogCompletionSource; private string? catalogCompletionText; private int catalogCompletionCaret;
    /// <summary>
    /// The captured context is never replaced. Revalidate compares it with library.CaptureContext()
    /// to detect a changed or closed project. scriptName is refreshed from the library's program
    /// list while the project is still valid.
    /// </summary>
    private readonly ScriptLibrary library; private readonly ScriptProjectContext context; private readonly string scriptId; private string scriptName;
    private readonly IScriptEditorPrompts prompts;
    /// <summary>
    /// Receives the bound context, the script id and the owner window. When none is passed in, the
    /// constructor sets it to forward to the shared run coordinator.
    /// </summary>
    private readonly Action<ScriptProjectContext,string,System.Windows.Forms.IWin32Window> runScript;
    private readonly Action<ScriptExplorerTarget>? openInFileExplorer;
    /// <summary>
    /// Tabs in the order they were opened. Each holds its file binding, its Scintilla control, its
    /// page and its Python assistance state.
    /// </summary>
    private readonly List<FileTab> fileTabs=[];
    /// <summary>
    /// The tab whose page is selected, or null when no page is selected. The editor property
    /// dereferences it, so every caller checks activeTab before using editor.
    /// </summary>
    private FileTab? activeTab;
    private readonly TreeView fileTree=new(){Dock=DockStyle.Fill,HideSelection=false,ShowNodeToolTips=true,BorderStyle=BorderStyle.None,AccessibleName="Script files"};
    private readonly ScriptDocumentTabs tabs=new();
    private readonly ScriptTreeController fileTreeController;
    private readonly ToolStripButton saveButton=new("Save"){AccessibleName="Save active file"};
    private readonly ToolStripButton saveAllButton=new("Save All"){AccessibleName="Save all script files"};
    private readonly ToolStripButton runButton=new("Run Main"){AccessibleName="Run saved root script.py",Overflow=ToolStripItemOverflow.Never};
    private readonly ToolStripButton stopButton=new("Stop"){AccessibleName="Stop this editor script run",Enabled=false,Overflow=ToolStripItemOverflow.Never};
    private readonly ToolStripLabel runState=new("Not run"){AccessibleName="Script execution state",Overflow=ToolStripItemOverflow.Never};
    private readonly ScriptEditorRunPanes runPanes;
    private readonly SplitContainer workspaceSplit;
    private readonly DockManager descriptionDock;
    private readonly DockPanel descriptionPane;
    private readonly TextBox descriptionText=new(){Multiline=true,AcceptsReturn=true,ScrollBars=ScrollBars.Vertical,Dock=DockStyle.Fill,MaxLength=4096,AccessibleName="Script description"};
    private readonly Button saveDescription=new(){Text="Save description",AutoSize=true,AccessibleName="Save description"};
    /// <summary>
    /// Text last loaded or saved for the description; DescriptionDirty compares the text box
    /// against it.
    /// </summary>
    private string savedDescription="";
    private readonly ToolStripStatusLabel status=new(){Spring=true,TextAlign=ContentAlignment.MiddleLeft};
    private readonly TableLayoutPanel searchPanel=new(){Dock=DockStyle.Top,AutoSize=true,AutoSizeMode=AutoSizeMode.GrowAndShrink,Visible=false,AccessibleName="Find and replace in active file",BackColor=SystemColors.Window,ColumnCount=4,RowCount=5};
    private readonly TextBox findText=new(){Width=180,AccessibleName="Find text"};
    private readonly TextBox replaceText=new(){Width=180,AccessibleName="Replace with"};
    private readonly Label replaceLabel=new(){Text="Replace",AutoSize=true};
    /// <summary>
    /// Form-wide flags. searchOpen says the search bar should sit on the active page.
    /// disposingEditorControls is set first in Dispose so EditorUnavailable turns true during
    /// teardown. projectInvalidated is never cleared once Revalidate sets it. closingResolved
    /// records that the unsaved-change prompts were already answered. refreshing blocks nested
    /// Revalidate calls.
    /// </summary>
    private bool searchOpen,replaceMode,disposingEditorControls,projectInvalidated,closingResolved,refreshing;
    /// <summary>
    /// Identity object of the run this editor admitted, or null. Its presence makes every tab and
    /// the description read-only and disables saving and running.
    /// </summary>
    private object? activeRunLock;
    /// <summary>
    /// ReadOnly value of each tab control before the run started, so RunLock.Dispose can restore
    /// it. OpenFile adds views opened during a run.
    /// </summary>
    private Dictionary<Scintilla,bool>? runReadOnlyBefore;
    private bool descriptionReadOnlyBeforeRun;
    /// <summary>
    /// Message from the last failed SaveTab. SaveTabs calls SaveTab without prompts and uses this
    /// text in its single summary error.
    /// </summary>
    private string lastSaveError="";
    /// <summary>
    /// True while the example gallery is open; blocks a second gallery and disables its menu
    /// command.
    /// </summary>
    private bool choosingExample;
    private readonly Label findLabel=new(){Text="Find",AutoSize=true};
    private readonly FlowLayoutPanel findActions=new(){AutoSize=true,AutoSizeMode=AutoSizeMode.GrowAndShrink,WrapContents=false};
    private readonly FlowLayoutPanel replaceActions=new(){AutoSize=true,AutoSizeMode=AutoSizeMode.GrowAndShrink,WrapContents=false};
    private readonly Button closeSearchButton=new(){Text="Close",AutoSize=true,AccessibleName="Close search bar"};
    /// <summary>
    /// Shared registry of every constructed editor window. It is added to at the end of a
    /// successful construction and removed from in Dispose. The static helpers search it for
    /// editors of the same program.
    /// </summary>
    private static readonly List<ScriptEditorForm> Windows=[];
    /// <summary>
    /// Builds the menu bar and toolbar and returns them for the constructor to dock. Commands
    /// registered through add ignore clicks once the editor is unavailable and refresh the dirty
    /// state after each action.
    /// </summary>
    private (MenuStrip Menu,ToolStrip Toolbar) CreateCommands() {
        MenuStrip menu=new(){Dock=DockStyle.Top,AccessibleName="Script menu"};
        var fileMenu=new ToolStripMenuItem("&File"); var editMenu=new ToolStripMenuItem("&Edit");
        var viewMenu=new ToolStripMenuItem("&View"); var runMenu=new ToolStripMenuItem("&Run");
        menu.Items.AddRange([fileMenu,editMenu,viewMenu,runMenu]); MainMenuStrip=menu;
        var toolbar=new EditorCommandStrip{Dock=DockStyle.Top,GripStyle=ToolStripGripStyle.Hidden,AccessibleName="Script commands",CanOverflow=true};
        // Registers an item. Its tooltip falls back to Text when AccessibleName is null, and every
        // click passes through the unavailability guard and UpdateDirtyState.
        void add(ToolStripItem item,string command,int size,Action action){item.ImageScaling=ToolStripItemImageScaling.None;item.ToolTipText=item.AccessibleName??item.Text;item.Click+=(_,_)=>{if(EditorUnavailable)return;action();UpdateDirtyState();};commandImages.Add((item,command,size));}
        // ProcessCmdKey gives keys to ProcessEditorCommand before the base handling. For Save,
        // Save All, Close Tab, Find, Replace and Complete, the editor's own key path therefore
        // handles the key.
        void menuItem(ToolStripMenuItem group,string command,string text,string accessibleName,Action action,Keys shortcut=Keys.None){var item=new ToolStripMenuItem(text){AccessibleName=accessibleName,ShortcutKeys=shortcut};add(item,command,16,action);group.DropDownItems.Add(item);}
        void button(ToolStripButton item,string command,Action action){add(item,command,20,action);toolbar.Items.Add(item);}
        menuItem(fileMenu,"Save","Save","Save active file",()=>Save(),Keys.Control|Keys.S);
        menuItem(fileMenu,"SaveAll","Save All","Save all script files",()=>SaveAll(),Keys.Control|Keys.Shift|Keys.S);
        menuItem(fileMenu,"ExportProgram","Export all files","Export all saved script files",()=>fileTreeController.ExportProgram());
        menuItem(fileMenu,"ImportProgram","Import…","Import script folder",()=>fileTreeController.ImportProgram());
        menuItem(fileMenu,"ScriptExamples","Script Examples…","Script Examples",()=>ShowScriptExamples());
        // Revalidates against the library's current context before opening, so a project changed
        // elsewhere shows an error instead of opening a folder for a stale binding.
        explorerItem.Click+=(_,_)=>{if(EditorUnavailable)return;Revalidate(library.CaptureContext());if(projectInvalidated){prompts.ShowError(this,"This script belongs to a changed or closed project.");return;}ScriptFileExplorer.Open(library,context,scriptId,null,message=>prompts.ShowError(this,message),openInFileExplorer);};
        fileMenu.DropDownItems.Add(explorerItem);
        fileMenu.DropDownItems.Add(new ToolStripSeparator());
        // Closes by relative path, which goes through CloseFile's unsaved-change prompt and its
        // refusal during a run.
        menuItem(fileMenu,"CloseTab","Close Tab","Close active file",()=>{if(activeTab!=null)CloseFile(activeTab.Binding.RelativePath);},Keys.Control|Keys.W);
        fileMenu.DropDownItems.Add(new ToolStripSeparator());
        var exitItem=new ToolStripMenuItem("E&xit"){AccessibleName="Close script editor"};
        exitItem.Click+=(_,_)=>{if(!EditorUnavailable)Close();};
        fileMenu.DropDownItems.Add(exitItem);
        // Undo and Redo act only on a writable active tab. Next, the first two Edit entries, which
        // are these two items, get display-only shortcut text; they have no ShortcutKeys, and
        // reordering the menu would label the wrong items.
        menuItem(editMenu,"Undo","Undo","Undo active file change",()=>{if(activeTab!=null&&!editor.ReadOnly)editor.Undo();});
        menuItem(editMenu,"Redo","Redo","Redo active file change",()=>{if(activeTab!=null&&!editor.ReadOnly)editor.Redo();});
        ((ToolStripMenuItem)editMenu.DropDownItems[0]).ShortcutKeyDisplayString="Ctrl+Z";((ToolStripMenuItem)editMenu.DropDownItems[1]).ShortcutKeyDisplayString="Ctrl+Y";
        editMenu.DropDownItems.Add(new ToolStripSeparator());
        menuItem(editMenu,"Find","Find","Find in active file",()=>ShowSearch(false),Keys.Control|Keys.F);
        menuItem(editMenu,"Replace","Replace","Replace in active file",()=>ShowSearch(true),Keys.Control|Keys.H);
        menuItem(editMenu,"Complete","Complete","Complete word in active file",CompleteFromText,Keys.Control|Keys.Space);
        // Applies to every open tab. Tabs opened later read wordWrap in ConfigureTextEditor.
        var wrap=new ToolStripMenuItem("Word wrap"){CheckOnClick=true,Checked=wordWrap,AccessibleName="Word wrap in script files"};
        wrap.CheckedChanged+=(_,_)=>{if(EditorUnavailable)return;wordWrap=wrap.Checked;foreach(var done in fileTabs)done.Control.WrapMode=wordWrap?WrapMode.Word:WrapMode.None;};
        editMenu.DropDownItems.Add(new ToolStripSeparator());
        editMenu.DropDownItems.Add(wrap);
        var descriptionMenu=new ToolStripMenuItem("&Description"){AccessibleName="Open Description pane"};
        descriptionMenu.Click+=(_,_)=>{if(!EditorUnavailable)OpenDescriptionPane();};
        viewMenu.DropDownItems.Add(descriptionMenu);
        // One View entry per run pane; its caption is the enum name with an access-key ampersand,
        // such as "&Output".
        foreach(var pane in new[]{ScriptEditorRunPane.Output,ScriptEditorRunPane.Error,ScriptEditorRunPane.Result}){var item=new ToolStripMenuItem("&"+pane){AccessibleName="Open "+pane+" pane"};item.Click+=(_,_)=>{if(!EditorUnavailable)OpenRunPane(pane);};viewMenu.DropDownItems.Add(item);}
        menuItem(runMenu,"RunMain","Run Main","Run saved root script.py",RunSavedScript);
        menuItem(runMenu,"Stop","Stop","Stop this editor script run",StopRun);
        button(saveButton,"Save",()=>Save());
        button(saveAllButton,"SaveAll",()=>SaveAll());
        toolbar.Items.Add(new ToolStripSeparator());
        button(runButton,"RunMain",RunSavedScript);
        button(stopButton,"Stop",StopRun);
        toolbar.Items.Add(runState);
        toolbar.Items.Add(new ToolStripSeparator());
        button(new ToolStripButton("Find"){AccessibleName="Find in active file"},"Find",()=>ShowSearch(false));
        button(new ToolStripButton("Replace"){AccessibleName="Replace in active file"},"Replace",()=>ShowSearch(true));
        toolbar.Items.Add(new ToolStripLabel("Main: script.py"){Alignment=ToolStripItemAlignment.Right,Overflow=ToolStripItemOverflow.AsNeeded,AccessibleName="Main: script.py",ToolTipText="Run Main always uses the saved root script.py.",Margin=new(8,0,8,0)});
        // Enabled states are recomputed as each menu opens, because conditions such as CanUndo and
        // execution leases raise no events here.
        foreach(var topMenu in new[]{fileMenu,editMenu,viewMenu,runMenu})topMenu.DropDownOpening+=(_,_)=>UpdateCommandAvailability();
        // Icons are redrawn when the handle is created, when DPI changes and when system colors
        // change, and once now so items have images before the form is shown.
        HandleCreated+=(_,_)=>RefreshCommandImages();
        ScriptDpi.Subscribe(this,"DpiChanged",(_,_)=>RefreshCommandImages());
        SystemColorsChanged+=(_,_)=>RefreshCommandImages();
        RefreshCommandImages();
        return (menu,toolbar);
    }
    /// <summary>
    /// Mirrors the toolbar buttons' Enabled state into every item that shares a command key. Other
    /// commands derive their state from project validity, execution leases and the active tab. For
    /// example, Redo is enabled only for a writable active tab whose control reports CanRedo.
    /// Unknown keys are disabled.
    /// </summary>
    private void UpdateCommandAvailability() {
        if(EditorUnavailable)return;
        // The explorer item is not in commandImages, so it is handled separately.
        explorerItem.Enabled=!projectInvalidated;
        bool active=activeTab!=null,activeEditable=active&&!editor.ReadOnly;
        foreach(var (item,command,_) in commandImages)item.Enabled=command switch{"Save"=>saveButton.Enabled,"SaveAll"=>saveAllButton.Enabled,"RunMain"=>runButton.Enabled,"Stop"=>stopButton.Enabled,"ExportProgram"=>!projectInvalidated,"ScriptExamples"=>!choosingExample&&!projectInvalidated&&!ScriptExecutionLease.IsAnyActive,"ImportProgram"=>!projectInvalidated&&!ScriptExecutionLease.IsActive(context,ScriptId),"CloseTab" or "Find"=>active,"Replace"=>activeEditable,"Complete"=>activeEditable&&IsPythonFile(activeTab!.Binding.RelativePath),"Undo"=>activeEditable&&editor.CanUndo,"Redo"=>activeEditable&&editor.CanRedo,_=>false};
    }
    /// <summary>
    /// The icon size is logical size × DPI / 96, rounded, with DPI never taken below 96. A 20-pixel
    /// toolbar icon at 144 DPI becomes 30 pixels, and a 16-pixel menu icon at 120 DPI becomes 20.
    /// The old image is disposed only after the new one is assigned.
    /// </summary>
    private void RefreshCommandImages() { if(EditorUnavailable)return; int baseDpi=Math.Max(96,ScriptDpi.Of(this)); foreach(var image in commandImages){int size=Math.Max(1,(int)Math.Round(image.Size*baseDpi/96.0));var old=image.Item.Image;image.Item.Image=ScriptCommandImages.Create(image.Command,size,ScriptUiStyle.CommandColor);old?.Dispose();} }
    /// <summary>
    /// Detaches and disposes every image, then empties the list, so any later RefreshCommandImages
    /// call has nothing to redraw.
    /// </summary>
    private void DisposeCommandImages() { foreach(var image in commandImages){var old=image.Item.Image;image.Item.Image=null;old?.Dispose();} commandImages.Clear(); }
    /// <summary>
    /// True only when the same editor still holds a member snapshot, the analysis is still member
    /// access, the prefix still begins at the recorded start, the text before that start is
    /// unchanged and the text after the caret is unchanged. Example: snapshot "obj.fo|x" has start
    /// 4 and caret 6. Typing o gives "obj.foo|x" with caret 7 and prefix "foo", and 7−3=4 matches.
    /// "obj." and "x" are unchanged, so only the prefix grew.
    /// </summary>
    private bool MemberCompletionContextIsCurrent(Scintilla source,PythonCompletionResult context)
        => ReferenceEquals(source,memberCompletionSource)
            && memberCompletionText!=null && context.IsMemberAccess
            && source.CurrentPosition-context.Prefix.Length==memberCompletionStart
            && ((System.Windows.Forms.Control)source).Text[..memberCompletionStart]==memberCompletionText[..memberCompletionStart]
            && ((System.Windows.Forms.Control)source).Text[source.CurrentPosition..]==memberCompletionText[memberCompletionCaret..];
    /// <summary>
    /// Only the source and text are cleared; the stale caret and start are ignored while the source
    /// is null.
    /// </summary>
    private void ClearMemberCompletion() { memberCompletionSource=null;memberCompletionText=null; }
    /// <summary>
    /// Called from UpdateUI and after a list character is deleted. It clears the snapshot when the
    /// tab switched or became read-only. It does nothing while text and caret equal the snapshot,
    /// and it re-shows the list with a fresh analysis only while MemberCompletionContextIsCurrent
    /// holds.
    /// </summary>
    private void RefreshMemberCompletion() {
        if(refreshingMemberCompletion||memberCompletionSource==null)return;
        if(EditorUnavailable||activeTab==null||!ReferenceEquals(editor,memberCompletionSource)||editor.ReadOnly){ClearMemberCompletion();return;}
        // Nothing has changed since the list was shown.
        if(((System.Windows.Forms.Control)editor).Text==memberCompletionText&&editor.CurrentPosition==memberCompletionCaret)return;
        var context=AnalyzePythonCompletion();
        // Same text with a different caret means the caret moved without typing, so the list is
        // closed rather than rebuilt.
        if(((System.Windows.Forms.Control)editor).Text==memberCompletionText||!MemberCompletionContextIsCurrent(editor,context)){ClearMemberCompletion();editor.AutoCCancel();return;}
        ShowPythonCompletions(context);
    }
    /// <summary>
    /// Handles Scintilla's list cancellation, which can also fire while ShowPythonCompletions
    /// replaces a list; refreshingMemberCompletion screens that case out.
    /// </summary>
    private void CompletionCancelled(Scintilla source) {
        if(refreshingMemberCompletion)return;
        // The member snapshot is kept only when the cancel came from typing that still extends the
        // same prefix in the active editor. The next UpdateUI can then reopen the list through
        // RefreshMemberCompletion.
        if(ReferenceEquals(source,memberCompletionSource)&&!(!EditorUnavailable&&activeTab!=null&&ReferenceEquals(source,editor)&&((System.Windows.Forms.Control)source).Text!=memberCompletionText&&MemberCompletionContextIsCurrent(source,AnalyzePythonCompletion())))ClearMemberCompletion();
        // A closed catalog list cannot be accepted later, so its snapshot is dropped.
        if(ReferenceEquals(source,catalogCompletionSource)){catalogCompletionSource=null;catalogCompletionText=null;}
    }
    /// <summary>
    /// Label shown in the capability list: id, a dash, then the description with line breaks and
    /// tabs turned into spaces, cut to 120 characters. AcceptCatalogCompletion finds the chosen
    /// capability by rebuilding this exact string.
    /// </summary>
    private static string CapabilityLabel(PythonCapability item)
        => item.Id+" — "+new string(item.Description.Replace('\n',' ').Replace('\r',' ').Replace('\t',' ').Take(120).ToArray());
    /// <summary>
    /// Argument label, matched the same way, for example "path — required; str; " followed by up to
    /// 120 characters of description.
    /// </summary>
    private static string ArgumentLabel(PythonArgumentProperty item)
        => item.Name+" — "+(item.Required?"required; ":"optional; ")+item.Type+"; "+new string(item.Description.Replace('\n',' ').Replace('\r',' ').Replace('\t',' ').Take(120).ToArray());
    /// <summary>
    /// Saves and restores the guard instead of clearing it, so a nested call leaves an outer call's
    /// value in place.
    /// </summary>
    private void ShowPythonCompletions(PythonCompletionResult context) {
        bool old=refreshingMemberCompletion;refreshingMemberCompletion=true;
        try{ShowPythonCompletionsCore(context);}finally{refreshingMemberCompletion=old;}
    }
    /// <summary>
    /// Shows one of three lists for an analysis: member or name suggestions, capability ids, or
    /// argument keys. The catalog snapshot is dropped before anything is shown.
    /// </summary>
    private void ShowPythonCompletionsCore(PythonCompletionResult context) {
        catalogCompletionSource=null;
        // For member access, records the snapshot. The start is the caret minus the prefix length,
        // so caret 12 with prefix "ap" gives 10.
        if(context.IsMemberAccess) { memberCompletionSource=editor;memberCompletionText=((System.Windows.Forms.Control)editor).Text;memberCompletionCaret=editor.CurrentPosition;memberCompletionStart=memberCompletionCaret-context.Prefix.Length; } else ClearMemberCompletion();
        // A pending call-tip request is dropped so the tip does not redraw over the list.
        activeTab!.SignatureRequested=false;
        // Catalog lists are not cancelled when the caret moves back past their start. Deleting
        // characters then reaches the AutoCCharDeleted handler, which rebuilds the list.
        editor.AutoCCancelAtStart=!context.IsCapabilityId&&!context.IsArgumentKey;
        if(context.Suggestions.Count==0)editor.AutoCCancel();
        else if(context.IsCapabilityId||context.IsArgumentKey)
        {
            // Catalog lists show descriptive labels rather than bare names.
            // AcceptCatalogCompletion writes the bare id or key itself.
            var labels=context.IsArgumentKey?context.ArgumentProperties.Select(ArgumentLabel):context.Capabilities.Select(CapabilityLabel);
            editor.AutoCShow(context.Prefix.Length,string.Join("\n",labels));
            // The snapshot is taken after the list is shown, so acceptance is tied to this exact
            // text and caret.
            catalogCompletionText=((System.Windows.Forms.Control)editor).Text;catalogCompletionCaret=editor.CurrentPosition;catalogCompletionSource=editor;
        }
        else editor.AutoCShow(context.Prefix.Length,string.Join("\n",context.Suggestions));
    }
    /// <summary>
    /// Handles a choice from a capability or argument list. Cancelling the list inside the
    /// selection handler stops Scintilla from inserting the label text, so only the replacement
    /// below is written.
    /// </summary>
    private void AcceptCatalogCompletion(object? sender,AutoCSelectionEventArgs e) {
        if(sender is not Scintilla source||!ReferenceEquals(source,catalogCompletionSource))return;
        // The analysis is redone only when this is still the active, writable editor and its text
        // and caret equal the snapshot; otherwise context stays null and nothing is inserted.
        var context=EditorUnavailable||activeTab==null||!ReferenceEquals(source,editor)||source.ReadOnly||((System.Windows.Forms.Control)source).Text!=catalogCompletionText||source.CurrentPosition!=catalogCompletionCaret?null:AnalyzePythonCompletion();
        var capability=context?.Capabilities.FirstOrDefault(c=>CapabilityLabel(c)==e.Text);
        var argument=context?.ArgumentProperties.FirstOrDefault(p=>ArgumentLabel(p)==e.Text);
        // The list is closed and the snapshot dropped before the edit, in every case.
        source.AutoCCancel();catalogCompletionSource=null;
        // Stops without editing when the context went stale or the chosen label matches no
        // capability or argument in the fresh analysis.
        if(context==null||(!context.IsCapabilityId||capability==null)&&(!context.IsArgumentKey||argument==null))return;
        // The replacement is grouped into one undo step. An argument key replaces the whole key
        // span plus its suffix; a capability replaces only the typed prefix before the caret with
        // the id.
        source.BeginUndoAction();
        try{if(context.IsArgumentKey){source.SetSelection(context.ArgumentKeyStart,context.ArgumentKeyEnd);source.ReplaceSelection(argument!.Name+context.ArgumentKeySuffix);}else{source.SetSelection(source.CurrentPosition-context.Prefix.Length,source.CurrentPosition);source.ReplaceSelection(capability!.Id);} }
        finally{source.EndUndoAction();}
    }
    /// <summary>
    /// Returns the active tab's cached analysis. It recomputes only when the text or caret changed,
    /// so CharAdded, UpdateUI and selection handlers in one edit share one analysis.
    /// CancelPythonAssistance clears the cache.
    /// </summary>
    private PythonCompletionResult AnalyzePythonCompletion() {
        var tab=activeTab!;string text=editor.Text;int caret=editor.CurrentPosition;
        if(tab.CompletionContext==null||tab.CompletionCaret!=caret||tab.CompletionText!=text) {tab.CompletionContext=PythonCompletionContext.Analyze(text,caret);tab.CompletionText=text;tab.CompletionCaret=caret;}
        return tab.CompletionContext;
    }
    /// <summary>
    /// Runs on each UpdateUI of the active tab. Read-only or non-Python files lose all assistance,
    /// and an open list takes priority over the tip.
    /// </summary>
    private void UpdatePythonSignature() {
        if(EditorUnavailable||activeTab==null)return;
        if(editor.ReadOnly||!IsPythonFile(activeTab.Binding.RelativePath)){CancelPythonAssistance(editor);return;}
        if(editor.AutoCActive){activeTab.SignatureRequested=false;return;}
        // A tip is drawn only when requested (after a parenthesis, a comma or an accepted
        // completion) or when one is already visible, so an open tip follows the caret between
        // parameters.
        if(!activeTab.SignatureRequested&&!editor.CallTipActive)return;
        activeTab.SignatureRequested=false;
        ShowPythonSignature(AnalyzePythonCompletion());
    }
    /// <summary>
    /// Shows or updates the call tip and its highlighted parameter. The guard stops re-entry from
    /// tip events raised during this work.
    /// </summary>
    private void ShowPythonSignature(PythonCompletionResult context) {
        if(updatingPythonSignature)return;
        updatingPythonSignature=true;
        try {
            // No signature, or a negative call start, means the caret is outside a known call, so
            // the tip is hidden and forgotten.
            if(context.Signature==null||context.CallStart<0){if(editor.CallTipActive)editor.CallTipCancel();activeTab!.ShownSignature=null;return;}
            string tip=context.Signature;if(!string.IsNullOrWhiteSpace(context.Documentation))tip+="\n"+context.Documentation;
            // The tip is re-shown only when its text or anchor changed or it was closed, so it is
            // not redrawn on every caret move.
            bool changed=!editor.CallTipActive||activeTab!.ShownSignature!=tip||activeTab.SignatureAnchor!=context.CallStart;
            if(changed){activeTab!.ShownSignature=tip;activeTab.SignatureAnchor=context.CallStart;editor.CallTipShow(context.CallStart,tip);}
            // Negative parameter bounds are clamped to 0, and the highlight is reapplied only when
            // the range changes or the tip was redrawn.
            int start=Math.Max(0,context.ParameterStart),end=Math.Max(0,context.ParameterEnd);
            if(changed||activeTab!.HighlightStart!=start||activeTab.HighlightEnd!=end){activeTab.HighlightStart=start;activeTab.HighlightEnd=end;editor.CallTipSetHlt(start,end);}
        } finally { updatingPythonSignature=false; }
    }
    /// <summary>
    /// Drops every piece of Python assistance tied to one control: snapshots pointing at it, its
    /// tab's cached analysis and signature state, and any open list or tip.
    /// </summary>
    private void CancelPythonAssistance(Scintilla source) {
        if(ReferenceEquals(source,memberCompletionSource))ClearMemberCompletion();
        if(ReferenceEquals(source,catalogCompletionSource)){catalogCompletionSource=null;catalogCompletionText=null;}
        var tab=fileTabs.FirstOrDefault(t=>ReferenceEquals(t.Control,source));
        // -1 marks "none" for the cached caret and the signature anchor, matching FileTab's
        // initial values.
        if(tab!=null){tab.SignatureRequested=false;tab.ShownSignature=null;tab.CompletionContext=null;tab.CompletionText=null;tab.CompletionCaret=-1;tab.SignatureAnchor=-1;}
        // Native cancels are skipped once the control is being disposed or has no handle. The
        // signature guard is raised so tip events fired by the cancel are ignored.
        if(!source.Disposing&&!source.IsDisposed&&source.IsHandleCreated){bool old=updatingPythonSignature;updatingPythonSignature=true;try{source.AutoCCancel();source.CallTipCancel();}finally{updatingPythonSignature=old;}}
    }
    /// <summary>
    /// Shared by every tab's control; only characters typed into the active control are processed.
    /// </summary>
    private void Editor_CharAdded(object? sender,CharAddedEventArgs e) {
        if(activeTab!=null&&sender==editor)ProcessAddedCharacter(e.Char);
    }
    /// <summary>
    /// Decides what Python help a typed character triggers, and queues indentation work for
    /// ProcessPendingIndentationAfterUi.
    /// </summary>
    internal void ProcessAddedCharacter(int character) {
        if(EditorUnavailable||activeTab==null||editor.ReadOnly||!IsPythonFile(activeTab.Binding.RelativePath))return;
        var python=AnalyzePythonCompletion();
        // A list opens in a capability-id or argument-key position, after a dot (character code
        // 46), or inside a call with a non-empty prefix that has suggestions. Otherwise an
        // existing member list is refreshed or a catalog list is closed.
        if(python.IsCapabilityId||python.IsArgumentKey||character==46||(python.Signature!=null&&python.Prefix.Length>0&&python.Suggestions.Count>0))ShowPythonCompletions(python);
        else if(ReferenceEquals(editor,memberCompletionSource))RefreshMemberCompletion();
        else if(ReferenceEquals(editor,catalogCompletionSource)){editor.AutoCCancel();catalogCompletionSource=null;}
        // Parentheses and commas (codes 40, 41 and 44) request a call-tip update on the next
        // UpdateUI.
        if(character is 40 or 41 or 44)activeTab!.SignatureRequested=true;
        // A line feed, or a carriage return in CR-only mode, queues indentation for the new line
        // instead of applying it now.
        if(character==10 || (character==13 && editor.EolMode==Eol.Cr)) pendingNewlineIndentation=true;
        else if(character<=0xFFFF && char.IsLetter((char)character) && editor.CurrentPosition>0) {
            int l=editor.LineFromPosition(editor.CurrentPosition);
            var line=editor.Lines[l];
            string before=editor.GetTextRange(line.Position,editor.CurrentPosition-line.Position);
            // The cast to char is guarded above, because code points above 0xFFFF do not fit.
            if(new[]{"elif","else","except","finally"}.Contains(before.TrimStart()))pendingClauseCharacterPosition=editor.CurrentPosition-1;
        }
    }
    // Native key handling and document text can be committed in different
    // native steps. Do the deferred indentation work only after this UI turn.
    internal void ProcessPendingIndentationAfterUi() {
        // Both pending values are read and cleared before any other check, so a stale request
        // never carries into a later UI turn.
        bool pending=pendingNewlineIndentation;pendingNewlineIndentation=false;
        int clausePosition=pendingClauseCharacterPosition;pendingClauseCharacterPosition=-1;
        if(EditorUnavailable||activeTab==null||editor.ReadOnly||!IsPythonFile(activeTab.Binding.RelativePath))return;
        if(pending)ApplyIndentationAfterNewline();
        // The dedent applies only when the queued position is still in range, the caret sits right
        // after it, and the lexer style there is 5. The line loses one indent width with a floor
        // of 0, so 8 columns with width 4 become 4.
        if(clausePosition>=0&&clausePosition<editor.TextLength&&editor.CurrentPosition==clausePosition+1&&editor.GetStyleAt(clausePosition)==5) { var line=editor.Lines[editor.LineFromPosition(clausePosition)];line.Indentation=Math.Max(0,line.Indentation-editor.IndentWidth); }
    }
    /// <summary>
    /// These properties store pending indentation on the active tab, so switching tabs keeps each
    /// tab's queued work with it. With no active tab, writes are ignored and reads return false or
    /// -1.
    /// </summary>
    private bool pendingNewlineIndentation { get => activeTab?.PendingNewline??false; set { if(activeTab!=null)activeTab.PendingNewline=value; } }
    private int pendingClauseCharacterPosition { get => activeTab?.PendingClause??-1; set { if(activeTab!=null)activeTab.PendingClause=value; } }
    /// <summary>
    /// Indents a new line like the line above it, plus one indent width when that line ends in a
    /// colon. Trailing whitespace and characters with style 1 are skipped first, and the colon must
    /// have style 10. Example: "    if x:  " at indent 4 gives 8 on the new line. The first line
    /// has no previous line.
    /// </summary>
    private void ApplyIndentationAfterNewline() {
        int line=editor.LineFromPosition(editor.CurrentPosition); if(line<=0)return;
        var previous=editor.Lines[line-1];
        string text=editor.GetTextRange(previous.Position,previous.EndPosition-previous.Position);
        int end=text.Length-1; while(end>=0){int pos=previous.Position+end; if(char.IsWhiteSpace(text[end])||editor.GetStyleAt(pos)==1)end--;else break;}
        bool colon=end>=0&&text[end]==':'&&editor.GetStyleAt(previous.Position+end)==10;
        editor.Lines[line].Indentation=previous.Indentation+(colon?editor.IndentWidth:0);
    }
    /// <summary>
    /// Throws when no tab is active; every caller checks activeTab first.
    /// </summary>
    private Scintilla editor=>activeTab!.Control;
    /// <summary>
    /// EditorUnavailable is also true while Dispose is running, before the base dispose completes.
    /// IsDirty and SourceText describe only the active tab.
    /// </summary>
    private bool DescriptionDirty=>descriptionText.Text!=savedDescription; private bool EditorUnavailable=>disposingEditorControls||Disposing||IsDisposed; internal string SourceText => activeTab?.Control.Text??""; internal Scintilla SourceControl=>editor; internal bool IsDirty=>activeTab?.Control.Modified==true; internal string ActiveRelativePath=>activeTab?.Binding.RelativePath ?? ""; internal IEnumerable<string> OpenRelativePaths=>fileTabs.Select(t=>t.Binding.RelativePath).ToArray();
    public string ScriptId => scriptId; internal bool IsProjectValid => !projectInvalidated;
    /// <summary>
    /// Construction order: commands, search bar, split workspace, description dock, run panes, file
    /// tree controller, then the root script.py if readable. Registration and the first dirty-state
    /// update are inside a try block that disposes the window if anything fails. Layout restoration
    /// waits for Shown, when the controls have their final sizes.
    /// </summary>
    internal ScriptEditorForm(ScriptLibrary library, ScriptProjectContext context, ScriptDocument saved, IScriptEditorPrompts? prompts = null, Action<ScriptProjectContext,string,System.Windows.Forms.IWin32Window>? runScript = null, System.Action<ScriptExplorerTarget>? openInFileExplorer = null) {
        this.library=library;this.context=context;this.prompts=prompts ?? new ScriptEditorPrompts();this.openInFileExplorer=openInFileExplorer;
        // The default runner hands the library, bound context and id to the shared run
        // coordinator.
        this.runScript=runScript ?? ((bound,id,owner)=>ScriptRunCoordinator.Instance.RunPreparedAsync(library,bound,id,owner));
        scriptId=saved.Definition.ScriptId;scriptName=saved.Definition.Name;AccessibleName="Python script editor";
        StartPosition=FormStartPosition.CenterParent;MinimumSize=new(640,400);ClientSize=new(960,640);AutoScaleMode=AutoScaleMode.Dpi;
        KeyPreview=true;ScriptUiStyle.Apply(this);ScriptWindowIcon.Apply(this);
        var (menu,toolbar)=CreateCommands();
        ConfigureSearchBar();
        workspaceSplit=new SplitContainer{Dock=DockStyle.Fill,Orientation=Orientation.Vertical,AccessibleName="Script file and editor panes"};
        var outer=workspaceSplit;
        var left=new UserControl{Dock=DockStyle.Fill,AccessibleName="Script files and description"};
        left.Controls.Add(fileTree);left.Controls.Add(CreateFileTreeHeading());
        outer.Panel1.Controls.Add(left);outer.Panel2.Controls.Add(tabs);
        // Loading the description sets savedDescription to the same text, so the window starts
        // clean.
        descriptionText.Text=saved.Definition.Description;savedDescription=descriptionText.Text;
        // The dock manager is hosted in the left panel, so the description pane docks or floats
        // relative to the file tree. The fixed ID gives the pane the same identity in every saved
        // description layout.
        descriptionDock=new DockManager{Form=left};descriptionPane=descriptionDock.AddPanel(DockingStyle.Bottom);
        descriptionPane.Name="scriptDescription";descriptionPane.ID=new Guid("9E50881E-83C4-43F9-A986-CFCB931526F4");descriptionPane.Text="Description";
        descriptionPane.AccessibleName="Script description pane";descriptionPane.Options.AllowFloating=true;descriptionPane.Options.ShowCloseButton=true;
        descriptionPane.OriginalSize=new System.Drawing.Size(230,200);
        var descriptionActions=new FlowLayoutPanel{Dock=DockStyle.Bottom,AutoSize=true,FlowDirection=FlowDirection.RightToLeft,WrapContents=false};
        descriptionActions.Controls.Add(saveDescription);descriptionPane.ControlContainer.Controls.Add(descriptionText);descriptionPane.ControlContainer.Controls.Add(descriptionActions);
        descriptionText.TextChanged+=(_,_)=>UpdateDirtyState();saveDescription.Click+=(_,_)=>SaveDescription();
        var editingHost=new UserControl{Dock=DockStyle.Fill,AccessibleName="Script editing workspace"};
        editingHost.Controls.Add(outer);
        // The run panes report run state back through UpdateRunControls and report focus through
        // RememberFocus, which SaveWorkspace stores.
        runPanes=new ScriptEditorRunPanes(this,editingHost,(state,message,canStop)=>UpdateRunControls(state,message,canStop),pane=>RememberFocus(pane));
        fileTree.Enter+=(_,_)=>RememberFocus("tree");
        descriptionText.Enter+=(_,_)=>RememberFocus("description");
        var statusStrip=new StatusStrip{Dock=DockStyle.Bottom};statusStrip.Items.Add(status);
        // The Fill host is added first and the strips after it, so WinForms docks the menu,
        // toolbar and status strip first and the host fills the remaining space.
        Controls.Add(editingHost);Controls.Add(toolbar);Controls.Add(menu);Controls.Add(statusStrip);
        outer.Panel1MinSize=120;outer.Panel2MinSize=200;outer.SplitterDistance=230;
        tabs.SelectionChanged+=(_,_)=>SynchronizeSelectedTab();
        // Closing from the tab strip goes through CloseFile and its prompt. Pages with no matching
        // tab close without a prompt.
        tabs.CloseRequested=page=>{var tab=fileTabs.FirstOrDefault(t=>ReferenceEquals(t.Page,page));return tab==null||CloseFile(tab.Binding.RelativePath);};
        // The tree controller gets a predicate for the run lock, so tree actions can see that a
        // run is active.
        fileTreeController=new ScriptTreeController(fileTree,library,null,null,null,scriptId,context,null,openInFileExplorer,null,()=>activeRunLock!=null);fileTreeController.AttachRoot(true);
        // System color events can arrive after native controls are gone.
        SystemColorsChanged+=(_,_)=>{if(EditorUnavailable)return;foreach(var tab in fileTabs)ConfigureFileSyntax(tab.Control,tab.Binding.RelativePath);};
        try{
            // The root script.py opens only when it can be read; otherwise the editor starts with
            // no tab.
            if(library.ReadFile(context,scriptId,"script.py").Succeeded)OpenFile("script.py");
            Windows.Add(this);
            UpdateDirtyState();
            // On first show, restore the saved workspace. Without one, a bottom-docked description
            // pane takes half the left panel's height, so 600 pixels gives 300.
            Shown+=(_,_)=>{
                if(!RestoreWorkspace()&&descriptionPane.Dock==DockingStyle.Bottom && left.ClientSize.Height>0)descriptionPane.Height=Math.Max(1,left.ClientSize.Height/2);
                if(!workspaceRestoredFocus) { if(activeTab!=null)editor.Focus(); else fileTree.Focus(); }
            };
        }catch { Dispose(); throw; }
    }
    /// <summary>
    /// Passes run presentation to the run panes; the stop callback is used by StopCurrentRun.
    /// </summary>
    internal IScriptRunPresentation BeginRun(SavedProgramRunDetails details,Action stop) => runPanes.BeginRun(details,stop);
    /// <summary>
    /// Admits one run per editor. It records each tab's and the description's ReadOnly state, sets
    /// the lock, and revalidates, which makes every buffer read-only while the lock is held.
    /// </summary>
    internal IDisposable AcquireRunLock() {
        if(activeRunLock!=null)throw new InvalidOperationException("This editor already has an admitted run.");
        var identity=new object();
        runReadOnlyBefore=fileTabs.ToDictionary(tab=>tab.Control,tab=>tab.Control.ReadOnly);
        descriptionReadOnlyBeforeRun=descriptionText.ReadOnly;
        activeRunLock=identity;
        // If revalidation throws, the lock is released and each control gets back its earlier
        // ReadOnly, or stays read-only when its binding or project is invalid, before the
        // exception is rethrown.
        try{ Revalidate(library.CaptureContext()); }
        catch{
            activeRunLock=null;
            foreach(var tab in fileTabs)if(runReadOnlyBefore.TryGetValue(tab.Control,out bool old))tab.Control.ReadOnly=old||!tab.Binding.IsValid||projectInvalidated;
            descriptionText.ReadOnly=descriptionReadOnlyBeforeRun||projectInvalidated;runReadOnlyBefore=null;throw;
        }
        return new RunLock(this,identity);
    }
    /// <summary>
    /// Releases a run lock once. The editor reference is nulled on the first Dispose, and the
    /// identity check means a stale lock cannot release a different run.
    /// </summary>
    private sealed class RunLock(ScriptEditorForm? editor,object identity) : IDisposable {
        public void Dispose() {
            var owner=editor;editor=null;
            if(owner==null||!ReferenceEquals(owner.activeRunLock,identity)) return;
            // The lock is cleared before Revalidate so writability is recomputed without the run.
            // Tabs that were read-only before the run are then forced back to read-only.
            owner.activeRunLock=null;var before=owner.runReadOnlyBefore;owner.runReadOnlyBefore=null;
            if(owner.EditorUnavailable) return;
            try{ owner.Revalidate(owner.library.CaptureContext()); }
            finally {
                if(!owner.EditorUnavailable) {
                    // Only tabs recorded as read-only before the run are changed, and the
                    // description's earlier state is OR-ed in, so revalidation can still leave
                    // buffers read-only when the project changed.
                    foreach(var tab in owner.fileTabs)if(before!=null&&before.TryGetValue(tab.Control,out bool old)&&old)tab.Control.ReadOnly=true;
                    owner.descriptionText.ReadOnly|=owner.descriptionReadOnlyBeforeRun;
                    owner.UpdateDirtyState();
                }
            }
        }
    }

    /// <summary>
    /// Disables input on this window and on any other window hosting a tab page or the description,
    /// such as a floating pane. Each form's earlier Enabled value is recorded; this window is
    /// appended last.
    /// </summary>
    internal IDisposable AcquireInputHold() {
        var owned=fileTabs.Select(tab=>(tab.Page.FindForm()))
            .Append(descriptionText.FindForm()).Where(form=>form!=null && !ReferenceEquals(form,this))
            .Cast<Form>().Distinct().Append(this).ToArray();
        // Already-disposed windows are skipped. If disabling throws, the windows disabled so far
        // are restored before rethrowing.
        var held=new List<(Form Window,bool Enabled)>();
        try{ foreach(var window in owned){
            if(window.IsDisposed||window.Disposing)continue;
            held.Add((window,window.Enabled));window.Enabled=false;
        } return new InputHold(held); }
        catch{ new InputHold(held).Dispose();throw; }
    }
    /// <summary>
    /// Restores Enabled in reverse order. It runs once because the list is nulled, and it skips
    /// windows disposed since the hold began.
    /// </summary>
    private sealed class InputHold(List<(Form Window,bool Enabled)>? held):IDisposable{
        public void Dispose(){var old=held;held=null;if(old==null)return;for(int i=old.Count-1;i>=0;i--){var item=old[i];var window=item.Window;if(!window.IsDisposed&&!window.Disposing)window.Enabled=item.Enabled;}}
    }
    private void OpenRunPane(ScriptEditorRunPane pane) => runPanes.Open(pane);
    private void OpenDescriptionPane(){descriptionPane.Show();descriptionText.Focus();}
    private void StopRun() => runPanes.StopCurrentRun();
    /// <summary>
    /// Shows run state on the toolbar. Stopping reads "Stopping (requested)", a null state reads
    /// "Not started", and other states show their enum name. The message becomes the tooltip and
    /// accessible description.
    /// </summary>
    private void UpdateRunControls(ScriptRunState? state,string message,bool canStop) {
        if(EditorUnavailable)return;
        runState.Text=state==ScriptRunState.Stopping?"Stopping (requested)":state?.ToString()??"Not started";
        runState.ToolTipText=message;runState.AccessibleDescription=message;stopButton.Enabled=canStop;UpdateCommandAvailability();
    }
    /// <summary>
    /// Builds the bold "Script files" heading with a one-pixel separator below it.
    /// </summary>
    private static Control CreateFileTreeHeading() {
        var heading=new TableLayoutPanel{Dock=DockStyle.Top,AutoSize=true,AutoSizeMode=AutoSizeMode.GrowAndShrink,ColumnCount=1,BackColor=ScriptUiStyle.Content,Padding=new(8,8,8,0)};
        heading.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,100));
        var text=new Label{Text="Script files",AccessibleName="Script files",AutoSize=true,Dock=DockStyle.Top,Margin=new(0,0,0,8)};
        // The bold font is created here and disposed together with the label.
        var bold=new System.Drawing.Font(System.Drawing.SystemFonts.MessageBoxFont,System.Drawing.FontStyle.Bold);text.Font=bold;text.Disposed+=(_,_)=>bold.Dispose();
        // Borders may be suppressed under high contrast. Paint from captured
        // system colors instead of relying on good decoration support.
        var separator=new Panel{Height=1,Dock=DockStyle.Top,Margin=Padding.Empty,AccessibleName="Script files separator",AccessibleRole=AccessibleRole.Separator};
        void refreshSeparator()=>separator.BackColor=SystemInformation.HighContrast?System.Drawing.SystemColors.WindowText:System.Drawing.SystemColors.ControlLight;
        refreshSeparator();separator.SystemColorsChanged+=(_,_)=>refreshSeparator();
        heading.Controls.Add(text,0,0);heading.Controls.Add(separator,0,1);
        return heading;
    }
    /// <summary>
    /// Maps the selected page back to its FileTab, or to null. Assistance on the previous tab is
    /// closed when the selection moves, and the search bar follows the new tab.
    /// </summary>
    private void SynchronizeSelectedTab() {
        if(EditorUnavailable)return;
        var selected=fileTabs.FirstOrDefault(t=>ReferenceEquals(t.Page,tabs.SelectedPage));
        if(activeTab!=null&&!ReferenceEquals(activeTab,selected))CancelPythonAssistance(activeTab.Control);
        activeTab=selected;
        AttachSearchToActiveTab();
        UpdateDirtyState();
    }
    /// <summary>
    /// The search bar is a single control moved between pages. It is hosted only on the active page
    /// and only while searchOpen is set.
    /// </summary>
    private void AttachSearchToActiveTab() {
        if(disposingEditorControls||searchPanel.IsDisposed)return;
        var page=searchOpen ? activeTab?.Page : null;
        if(!ReferenceEquals(searchPanel.Parent,page)) {
            searchPanel.Visible=false;searchPanel.Parent?.Controls.Remove(searchPanel);
            // Placed last in the child order so it docks first, at the top, and the page's
            // Scintilla fills the rest.
            if(page!=null){page.SuspendLayout();page.Controls.Add(searchPanel);page.Controls.SetChildIndex(searchPanel,page.Controls.Count-1);searchPanel.Visible=true;page.ResumeLayout(true);}
        }
        searchPanel.Visible=page!=null;LayoutSearchBar();
    }
    /// <summary>
    /// First live window for the id that is still bound to an equal context; invalidated windows
    /// never match.
    /// </summary>
    internal static ScriptEditorForm? FindOpen(ScriptProjectContext context,string id)=>Windows.FirstOrDefault(w=>!w.IsDisposed&&w.ScriptId==id&&w.IsBoundTo(context));
    /// <summary>
    /// Iterates a copy of the registry and revalidates every live window against one context.
    /// </summary>
    internal static void RevalidateOpen(ScriptProjectContext current){foreach(var window in Windows.ToArray())if(!window.IsDisposed)window.Revalidate(current);}
    /// <summary>
    /// False once the project is invalidated, even if the contexts would still match.
    /// </summary>
    public bool IsBoundTo(ScriptProjectContext other)=>!projectInvalidated && context.Matches(other);
    /// <summary>
    /// Reconciles this window with the library's current context. Invalidation is permanent. Each
    /// tab's ReadOnly is recomputed from project state, the run lock and its binding, read-only
    /// tabs lose assistance, and valid tabs pick up a renamed file's syntax. The refreshing flag
    /// blocks nested calls.
    /// </summary>
    public void Revalidate(ScriptProjectContext current) {
        if(refreshing || EditorUnavailable)return; refreshing=true;
        try {
            if(!context.Matches(current))projectInvalidated=true;
            descriptionText.ReadOnly=projectInvalidated||activeRunLock!=null;
            if(projectInvalidated)fileTreeController.Invalidate();
            foreach(var tab in fileTabs) {
                // Once invalidated, each binding is disposed before it is revalidated.
                if(projectInvalidated)tab.Binding.Dispose();
                tab.Binding.Revalidate();tab.Control.ReadOnly=projectInvalidated||activeRunLock!=null||!tab.Binding.IsValid;
                if(tab.Control.ReadOnly)CancelPythonAssistance(tab.Control);
                // Only valid tabs in a valid project are reconfigured, so a rename is reflected in
                // lexer and accessible name.
                if(tab.Binding.IsValid&&!projectInvalidated)ReconfigureFileSyntax(tab);
            }
            // Refreshes the window title's script name from the library listing; failures keep the
            // previous name.
            if(!projectInvalidated){var pair=library.List(context);var definition=pair.Succeeded?pair.Value.FirstOrDefault(d=>d.ScriptId==scriptId):null;if(definition!=null)scriptName=definition.Name;}
            UpdateDirtyState();
        } finally {refreshing=false;}
    }
    /// <summary>
    /// Revalidates each time the window is activated, so changes made elsewhere show up when the
    /// user returns.
    /// </summary>
    protected override void OnActivated(EventArgs e) { if(EditorUnavailable)return; Revalidate(library.CaptureContext());base.OnActivated(e); }
    /// <summary>
    /// Opens a file tab or selects an existing one. Paths are compared case-insensitively, and an
    /// existing tab is reused even after the project became invalid. A new file is read through the
    /// library into a binding that owns it.
    /// </summary>
    internal bool OpenFile(string relativePath) {
        if(EditorUnavailable)return false; Revalidate(library.CaptureContext());
        var existing=fileTabs.FirstOrDefault(t=>t.Binding.RelativePath.Equals(relativePath,StringComparison.OrdinalIgnoreCase));
        if(existing!=null){tabs.SelectedPage=existing.Page;SynchronizeSelectedTab();existing.Control.Focus();return true;}
        // New files are refused once the project changed, but existing tabs are still selectable
        // above.
        if(projectInvalidated){prompts.ShowError(this,"This script belongs to a changed or closed project.");return false;}
        var read=library.OpenEditorFile(context,scriptId,relativePath);
        if(!read.Succeeded){prompts.ShowError(this,read.Message);return false;}
        var binding=read.Value;Scintilla? view=null;UserControl? page=null;FileTab? tab=null;
        try{
            view=new Scintilla{Dock=DockStyle.Fill};
            ConfigureTextEditor(view);
            ConfigureFileSyntax(view,relativePath);
            // The BOM is hidden and the line-ending mode follows the file. The undo history is
            // then emptied and a save point set, so loading is neither undoable nor marks the tab
            // modified.
            view.Text=DisplaySource(binding.Document);SetEol(view,view.Text);view.EmptyUndoBuffer();view.SetSavePoint();
            // During a run, the new view's pre-run state is recorded so RunLock.Dispose can
            // restore it.
            if(activeRunLock!=null)runReadOnlyBefore?.Add(view,view.ReadOnly);
            view.ReadOnly=activeRunLock!=null||projectInvalidated||!binding.IsValid;
            page=new ScriptDocumentPage{AccessibleName=relativePath,Dock=DockStyle.Fill};
            // Keys routed through the page first select that page, so ProcessEditorCommand always
            // acts on the page that received them.
            var documentPage=page;((ScriptDocumentPage)page).Command=keys=>{
                if(!ReferenceEquals(tabs.SelectedPage,documentPage)){tabs.SelectedPage=documentPage;SynchronizeSelectedTab();}
                return ProcessEditorCommand(keys);
            };
            page.Controls.Add(view);
            page.Layout+=(_,_)=>{if(ReferenceEquals(searchPanel.Parent,page))LayoutSearchBar();};
            tab=new FileTab(binding,view,page){SyntaxExtension=Path.GetExtension(relativePath)};fileTabs.Add(tab);
            tabs.AddPage(page,binding.RelativePath);tabs.SelectedPage=page;SynchronizeSelectedTab();
            view.SavePointLeft+=(_,_)=>UpdateDirtyState();view.SavePointReached+=(_,_)=>UpdateDirtyState();
            view.Enter+=(_,_)=>RememberFocus("file");
            // UpdateUI work is limited to the active tab. Pending indentation is applied first, so
            // the completion and signature analyses see the final text.
            view.UpdateUI+=(_,_)=>{if(!EditorUnavailable&&ReferenceEquals(activeTab,tab)){ProcessPendingIndentationAfterUi();RefreshMemberCompletion();UpdatePythonSignature();}};
            UpdateLineNumberMargin(view);UpdateDirtyState();view.Focus();
            return true;
        } catch {
            // Do not leave half of a native document hosted in the workspace.
            if(tab!=null)fileTabs.Remove(tab);
            if(page!=null){tabs.RemovePage(page);page.Dispose();}
            view?.Dispose();
            binding.Dispose();
            SynchronizeSelectedTab();
            throw;
        }
    }
    /// <summary>
    /// Drops one leading U+FEFF from the displayed text only.
    /// </summary>
    private static string DisplaySource(ScriptDocument document)
        // Scintilla has EOL modes, but no native UTF-8 BOM mode. File bytes
        // still retain the original BOM; do not make the editor show a hidden U+FEFF.
        => document.Source.StartsWith('\uFEFF') ? document.Source[1..] : document.Source;
    /// <summary>
    /// CRLF wins if any CRLF is present, then LF, then CR; text without line breaks defaults to
    /// CRLF. Example: "a\nb\r\nc" gets CrLf.
    /// </summary>
    private static void SetEol(Scintilla source, string text) => source.EolMode=text.Contains("\r\n",StringComparison.Ordinal)?Eol.CrLf:text.Contains('\n')?Eol.Lf:text.Contains('\r')?Eol.Cr:Eol.CrLf;
    /// <summary>
    /// Refused during a run. Saves the active tab if one exists, then the workspace layout; the
    /// layout is not saved when the file save fails.
    /// </summary>
    internal bool Save() => activeRunLock==null && (activeTab==null || SaveTab(activeTab)) && SaveWorkspace();
    /// <summary>
    /// Saves one tab. It fails during a run or when the project or binding is invalid. An
    /// unmodified buffer counts as success without writing. A mutation is passed when saving inside
    /// an import or path change.
    /// </summary>
    private bool SaveTab(FileTab tab, bool showError = true, ScriptEditorMutation? mutation = null) {
        if(activeRunLock!=null){lastSaveError="The script is running.";return false;}
        Revalidate(library.CaptureContext());
        if(projectInvalidated||!tab.Binding.IsValid){
            lastSaveError=tab.Binding.InvalidReason+" Copy the retained text elsewhere or discard it.";if(showError)prompts.ShowError(this,lastSaveError);return false;}
        // Nothing is written for an unchanged buffer, so Save on a clean tab still goes on to
        // SaveWorkspace.
        if(!tab.Control.Modified)return true;
        // After a failed write the context is revalidated again, so a project change found by the
        // save turns the buffers read-only at once.
        var saved=tab.Binding.Save(tab.Control.Text,mutation);if(!saved.Succeeded){Revalidate(library.CaptureContext());lastSaveError=saved.Message;if(showError)prompts.ShowError(this,lastSaveError);return false;}
        tab.Control.SetSavePoint();UpdateDirtyState();return true;
    }
    /// <summary>
    /// Saves the description only when it differs from the last saved text, after revalidating the
    /// project.
    /// </summary>
    private bool SaveDescription() {
        if(activeRunLock!=null)return false;
        if(!DescriptionDirty)return true;
        Revalidate(library.CaptureContext());
        if(projectInvalidated){prompts.ShowError(this,"The project changed or closed. Copy the retained description elsewhere or discard it.");return false;}
        var saved=library.UpdateDescription(context,scriptId,descriptionText.Text);
        if(!saved.Succeeded){Revalidate(library.CaptureContext());prompts.ShowError(this,saved.Message);return false;}
        savedDescription=descriptionText.Text;UpdateDirtyState();return true;
    }
    /// <summary>
    /// Saves every modified tab, then the description, then the layout, stopping at the first
    /// failure.
    /// </summary>
    internal bool SaveAll() => activeRunLock==null && SaveTabs(fileTabs.Where(t=>t.Control.Modified).ToArray()) && SaveDescription() && SaveWorkspace();
    /// <summary>
    /// Saves the given tabs in order without per-file prompts. The first failure produces one
    /// message naming the failing file and the files already saved.
    /// </summary>
    private bool SaveTabs(IEnumerable<FileTab> selected) {
        var saved=new List<string>();
        foreach(var tab in selected) {
            if(!SaveTab(tab,false)){
                prompts.ShowError(this,$"Save All stopped at {tab.Binding.RelativePath}: {lastSaveError} {(saved.Count==0?"No earlier files were saved.":"Already saved: "+string.Join(", ",saved))} Remaining buffers were kept. Execution or structural changes did not start.");return false;}
            saved.Add(tab.Binding.RelativePath);
        }
        return true;
    }
    /// <summary>
    /// Checks that a program can run before the caller starts it. Fail reports through the given
    /// callback, else through the open editor's prompts, else through a new default prompts object.
    /// </summary>
    internal static bool PrepareRun(ScriptLibrary library,ScriptProjectContext context,string id,System.Windows.Forms.IWin32Window owner,Action<string>? reportError = null) {
        var window=FindOpen(context,id);void Fail(string message){ if(reportError!=null)reportError(message);else if(window!=null)window.prompts.ShowError(owner,message); else new ScriptEditorPrompts().ShowError(owner,message); }
        var presence=library.ProbeMainFile(context,id);if(!presence.Succeeded){Fail(presence.Message);return false;}
        // A missing local root file stops this run. An empty one is created if possible, and false
        // is returned either way, so the user starts the run again.
        if(presence.Value==ScriptMainFilePresence.MissingLocal){
            Fail("The root script.py is missing. Run stopped; an empty file will be created if possible.");
            var repaired=library.EnsureMainFile(context,id);
            if(!repaired.Succeeded)Fail("Could not create the missing script.py: "+repaired.Message);
            return false;
        }
        // An open editor may save or keep its modified buffers first; cancelling there stops the
        // run.
        if(window!=null&&!window.PrepareRun())return false;
        // Runs go ahead only when the saved program can be read.
        var read=library.Read(context,id);if(read.Succeeded)return true;Fail(read.Message);return false;
    }
    /// <summary>
    /// Asks about modified tabs before a run. No runs the saved files as they are, Yes saves every
    /// modified tab and the layout, and any other answer cancels.
    /// </summary>
    private bool PrepareRun() {
        Revalidate(library.CaptureContext());if(projectInvalidated){prompts.ShowError(this,"The project changed or closed. This script cannot run.");return false;}
        var modified=fileTabs.Where(t=>t.Control.Modified).ToArray(); if(modified.Length==0)return true;
        var choice=prompts.SaveBeforeRun(this,string.Join(Environment.NewLine,modified.Select(t=>t.Binding.RelativePath)));
        return choice==DialogResult.No || (choice==DialogResult.Yes && SaveTabs(modified) && SaveWorkspace());
    }
    /// <summary>
    /// Starts the saved program from this editor. It is ignored while a run holds the lock, and the
    /// project is rechecked before the static preparation.
    /// </summary>
    internal void RunSavedScript() {
        if(activeRunLock!=null)return;
        Revalidate(library.CaptureContext());
        if(projectInvalidated){prompts.ShowError(this,"The project changed or closed. This script cannot run.");return;}
        if(PrepareRun(library,context,scriptId,this))runScript(context,scriptId,this);
    }
    /// <summary>
    /// Closes a tab by path, compared case-insensitively. A path that is not open counts as closed.
    /// A modified tab prompts, and a cancel or failed save keeps it open.
    /// </summary>
    internal bool CloseFile(string relativePath) {
        if(EditorUnavailable || activeRunLock!=null)return false;
        var tab=fileTabs.FirstOrDefault(t=>t.Binding.RelativePath.Equals(relativePath,StringComparison.OrdinalIgnoreCase));if(tab==null)return true;
        if(tab.Control.Modified) {
            var answer=prompts.SaveChangesBeforeClose(this,tab.Binding.RelativePath);
            if(answer!=DialogResult.No&&(answer!=DialogResult.Yes||!SaveTab(tab)))return false;
        }
        var selected=tabs.SelectedPage;
        // The shared search bar is detached before its host page is disposed, so the bar survives
        // the close.
        if(ReferenceEquals(searchPanel.Parent,tab.Page)){searchPanel.Visible=false;tab.Page.Controls.Remove(searchPanel);}
        // Closing the last tab also closes search, so a later open starts without the bar.
        if(fileTabs.Count==1) searchOpen=false;
        int index=fileTabs.IndexOf(tab);
        CancelPythonAssistance(tab.Control);
        // activeTab is cleared before removal, so any selection change raised while removing the
        // page does not touch the closing control.
        if(ReferenceEquals(activeTab,tab))activeTab=null;
        fileTabs.Remove(tab);tabs.RemovePage(tab.Page);tab.Binding.Dispose();tab.Page.Dispose();
        // Keeps the previous selection if it was another page; otherwise selects the tab that took
        // the closed tab's index, clamped. Closing the selected index 2 of 3 tabs selects index
        // min(2,1)=1.
        if(fileTabs.Count>0) {
            if(selected!=null&&!ReferenceEquals(selected,tab.Page))tabs.SelectedPage=selected;
            else tabs.SelectedPage=fileTabs[Math.Min(index,fileTabs.Count-1)].Page;
            SynchronizeSelectedTab();editor.Focus();
        } else { SynchronizeSelectedTab();fileTree.Focus(); }
        UpdateDirtyState();return true;
    }
    /// <summary>
    /// Cycles through tabs with wraparound. With 3 tabs, going back from index 0 gives (0−1+3)%3=2.
    /// </summary>
    private void SelectAdjacentTab(int direction) { if(fileTabs.Count==0)return;int current=activeTab==null?0:fileTabs.IndexOf(activeTab);tabs.SelectedPage=fileTabs[(current+direction+fileTabs.Count)%fileTabs.Count].Page;SynchronizeSelectedTab();editor.Focus(); }
    /// <summary>
    /// Confirms unsaved work before the form closes. A user close is refused during a run, while
    /// other close reasons continue.
    /// </summary>
    protected override void OnFormClosing(FormClosingEventArgs e) {
        if(EditorUnavailable)return;
        if(activeRunLock!=null&&e.CloseReason==CloseReason.UserClosing){e.Cancel=true;return;}
        // The description is asked about first, then each modified tab. Any cancel or failed save
        // cancels the whole close.
        if(!closingResolved) {
            if(DescriptionDirty) {
                var answer=prompts.SaveChangesBeforeClose(this,"Description");
                if(answer!=DialogResult.No&&(answer!=DialogResult.Yes||!SaveDescription())){e.Cancel=true;return;}
            }
            foreach(var tab in fileTabs.Where(t=>t.Control.Modified).ToArray()) {
                var answer=prompts.SaveChangesBeforeClose(this,tab.Binding.RelativePath);
                if(answer!=DialogResult.No&&(answer!=DialogResult.Yes||!SaveTab(tab))){e.Cancel=true;return;}
            }
        }
        base.OnFormClosing(e);
        // Once a close goes through, prompts are not repeated if closing runs again.
        if(!e.Cancel)closingResolved=true;
    }
    /// <summary>
    /// Disposes in dependency order. The flag is set first, so every handler guarded by
    /// EditorUnavailable stops before its controls go away. Callbacks from pages and tabs are
    /// detached, the search bar is taken off whichever page holds it, then images, registry entry,
    /// bindings and tree controller are released.
    /// </summary>
    protected override void Dispose(bool disposing) {
        if(disposing) {
            if(disposingEditorControls)return;  // Repeated Dispose is valid.
            // The flag also makes a repeated Dispose return at once.
            disposingEditorControls=true;
            runPanes?.Dispose();
            descriptionDock?.Dispose();
            if(descriptionPane!=null&&!descriptionPane.IsDisposed)descriptionPane.Dispose();
            tabs.CloseRequested=null;
            // Detaching page callbacks stops key routing into a form that is being disposed.
            foreach(var tab in fileTabs)if(tab.Page is ScriptDocumentPage page)page.Command=null;
            searchPanel.Parent?.Controls.Remove(searchPanel);
            searchPanel.Dispose();
            DisposeCommandImages();
            Windows.Remove(this);
            foreach(var tab in fileTabs) tab.Binding.Dispose();
            fileTabs.Clear();
            activeTab=null;
            fileTreeController?.Dispose();
        }
        base.Dispose(disposing);
    }
    /// <summary>
    /// Recomputes captions, titles, button states and the status line from tab and description
    /// state, then calls UpdateCommandAvailability so menu items match.
    /// </summary>
    private void UpdateDirtyState() {
        if(EditorUnavailable)return;
        foreach(var tab in fileTabs) {
            // Each caption marks modified and invalid state, and the tooltip appends the binding's
            // reason when it is invalid.
            string name=tab.Binding.RelativePath;tabs.SetCaption(tab.Page,ScriptDocumentTabs.FormatCaption(name,tab.Control.Modified,!tab.Binding.IsValid||projectInvalidated),name+(tab.Binding.IsValid?"":" — "+tab.Binding.InvalidReason));
        }
        // Description is app-owned form state while individual files own Scintilla state.
        descriptionPane.Text=DescriptionDirty?"Description *":"Description";
        saveDescription.Enabled=DescriptionDirty&&!projectInvalidated && activeRunLock==null;
        // Example: script "Report" with one modified tab in a changed project gives "Report * —
        // Python script [Project changed]".
        Text=scriptName+(!DescriptionDirty&&!fileTabs.Any(t=>t.Control.Modified)?"":" *")+" — Python script"+(projectInvalidated?" [Project changed]":"");
        // Saving the active tab also needs a valid binding; Save All and Run only need no run and
        // a valid project.
        saveButton.Enabled=activeRunLock==null && !projectInvalidated && (activeTab==null||activeTab.Binding.IsValid);saveAllButton.Enabled=activeRunLock==null && !projectInvalidated;
        runButton.Enabled=activeRunLock==null && !projectInvalidated;
        // Status priority: invalid project, then no active tab, then the active file's invalid
        // reason, unsaved changes or saved state.
        status.Text=projectInvalidated ? "Project changed/closed: buffers are read-only and can be copied"
            : activeTab==null ? "Select a text file to edit. Run Main uses saved root script.py."
            : activeTab.Binding.RelativePath+" — "+(!activeTab.Binding.IsValid?activeTab.Binding.InvalidReason:(IsDirty?"Unsaved changes":"Saved file (not executed)"));
        status.ToolTipText=status.Text;
        UpdateCommandAvailability();
    }
    /// <summary>
    /// Opens the example gallery once at a time, only when no script execution is active anywhere.
    /// </summary>
    private void ShowScriptExamples() {
        if(EditorUnavailable||choosingExample||ScriptExecutionLease.IsAnyActive)return;
        choosingExample=true;
        try{
            Revalidate(library.CaptureContext());
            if(projectInvalidated)return;
            // eligible is a function that re-reads the current context, so it can be evaluated
            // again after the dialog closes.
            var eligible=ScriptExampleContext.Capture(context,library.CaptureContext);
            var example=ScriptExampleGallery.Pick(this,false,scriptName,eligible);
            // The check passed along re-tests, just before commit, that the chosen example is
            // still eligible.
            if(example!=null)ReplaceFromExample(example,()=>ScriptExampleCatalog.Eligible(new[]{example},eligible(),ScriptExampleFamily.Editor).Count==1);
        }
        finally{choosingExample=false;UpdateCommandAvailability();}
    }
    /// <summary>
    /// Overwrites script.py with an example's source through a prepared library mutation. Every
    /// editor tab showing an affected binding must be found and is reloaded with the new text.
    /// </summary>
    internal bool ReplaceFromExample(ScriptExample example,Func<bool>? stillEligible=null) {
        if(EditorUnavailable||ScriptExecutionLease.IsAnyActive)return false;
        var prepared=library.PrepareEditorMutation(context,scriptId,"script.py");
        if(!prepared.Succeeded){prompts.ShowError(this,prepared.Message);return false;}
        var mutation=prepared.Value!;
        // Collects affected tabs from every live editor of this program that is bound to the same
        // context.
        var affected=Windows.Where(w=>!w.EditorUnavailable&&w.ScriptId==scriptId&&w.IsBoundTo(context))
            .SelectMany(w=>w.fileTabs.Where(t=>mutation.AffectedBindings.Contains(t.Binding)).Select(t=>(Editor:w,Tab:t))).ToArray();
        // A count mismatch means some affected binding is not in a reachable tab, so the
        // replacement is refused before asking.
        if(affected.Length!=mutation.AffectedBindings.Count){prompts.ShowError(this,"Some script.py editors are unavailable. Close them before replacing script.py.");return false;}
        if(prompts.ConfirmExampleReplacement(this,scriptName)!=DialogResult.Yes)return false;
        // Project or license state can change while the confirmation is open, so eligibility is
        // rechecked after the answer.
        if(stillEligible!=null&&!stillEligible()){prompts.ShowError(this,"The project or license changed. Reopen Script Examples.");return false;}
        var replaced=library.CommitExampleReplacement(mutation,example.Source);
        if(!replaced.Succeeded){prompts.ShowError(this,replaced.Message);return false;}
        // After commit, each affected buffer shows the new source and gets a cleared undo history
        // and a save point, so it is clean.
        foreach(var item in affected){
            item.Tab.Control.Text=example.Source;SetEol(item.Tab.Control,example.Source);
            item.Tab.Control.EmptyUndoBuffer();item.Tab.Control.SetSavePoint();item.Editor.UpdateDirtyState();
        }
        try{
            // Errors after the commit are reported, but true is still returned because the example
            // is already saved.
            if(!OpenFile("script.py"))prompts.ShowError(this,"The example was saved, but script.py could not be opened. Reopen the program to view it.");
            fileTreeController.Refresh(scriptId,true);
        }catch(Exception ex){prompts.ShowError(this,"The example was saved, but its editor could not be refreshed: "+ex.Message);}
        return true;
    }
    internal static ScriptResult<ScriptImportReport> FailImport(ScriptStatus status,string message)=>ScriptResult<ScriptImportReport>.Fail(status,message);
    /// <summary>
    /// Imports a folder into a program, coordinating with every open editor whose tabs the import
    /// affects. Modified tabs that the import overwrites are saved or discarded first, and affected
    /// tabs are rebound after a successful commit.
    /// </summary>
    internal static ScriptResult<ScriptImportReport> ImportFolder(ScriptLibrary owner,ScriptFolderImport preparation,System.Windows.Forms.IWin32Window promptOwner) {
        var validated=owner.ValidateFolderImport(preparation);
        if(!validated.Succeeded)return FailImport(validated.Status,validated.Message);
        var mutation=preparation.EditorMutation;
        var affected=Windows.Where(w=>!w.IsDisposed && w.ScriptId==preparation.ProgramId && w.IsBoundTo(preparation.Context))
            .SelectMany(w=>w.fileTabs.Where(t=>mutation!=null&&mutation.AffectedBindings.Contains(t.Binding)).Select(t=>(Editor:w,Tab:t))).ToArray();
        // As with examples, every affected binding must belong to a reachable tab.
        if(affected.Length!=(mutation?.AffectedBindings.Count ?? 0))return FailImport(ScriptStatus.Conflict,"Some affected file editors are unavailable. Close them before importing.");
        // Only modified buffers for files the import overwrites need a decision; other affected
        // tabs keep their text.
        var dirty=affected.Where(p=>preparation.OverwrittenBindings.Contains(p.Tab.Binding) && p.Tab.Control.Modified).ToArray();
        if(dirty.Length>0){
            var choice=dirty[0].Editor.prompts.SaveBeforeMutation(promptOwner,string.Join(Environment.NewLine,dirty.Select(p=>p.Tab.Binding.RelativePath)));
            if(choice!=DialogResult.Yes && choice!=DialogResult.No)return FailImport(ScriptStatus.Conflict,"The import was canceled. No files were imported.");
            // The import is validated again after the prompt, because the disk or project may have
            // changed while it was open.
            validated=owner.ValidateFolderImport(preparation);if(!validated.Succeeded)return FailImport(validated.Status,validated.Message);
            // Yes saves each dirty buffer through the import's mutation and stops at the first
            // failure. No leaves them to be replaced by the imported content below.
            if(choice==DialogResult.Yes) foreach(var tab in dirty) if(!tab.Editor.SaveTab(tab.Tab,true,mutation))return FailImport(ScriptStatus.PartialFailure,"The import did not start. Earlier selected saves may have completed; remaining buffers are preserved.");
        }
        var overwritten=preparation.OverwrittenBindings.ToHashSet();
        // Commits the import. On success, each affected tab gets a freshly opened binding and its
        // old one is disposed; tabs whose file could not be reopened keep the old binding.
        var result=owner.CommitFolderImport(preparation);
        if(result.Succeeded) {
            // Overwritten tabs are also reloaded: writable, clean, and with an empty undo history.
            foreach(var pair in affected) {
                var binding=pair.Tab.Binding;
                var replacement=owner.OpenEditorFile(preparation.Context,preparation.ProgramId,binding.RelativePath);
                if(!replacement.Succeeded)continue;
                pair.Tab.Binding=replacement.Value;binding.Dispose();
                // Replacing a clean overwritten document must not let a later unrelated save resurrect an empty file.
                if(overwritten.Contains(binding)){pair.Tab.Control.ReadOnly=false;pair.Tab.Control.Text=DisplaySource(replacement.Value.Document);SetEol(pair.Tab.Control,pair.Tab.Control.Text);pair.Tab.Control.EmptyUndoBuffer();pair.Tab.Control.SetSavePoint();}
            }
        }
        // Runs whether or not the commit succeeded, so editors reflect whatever state the library
        // ended in.
        foreach(var editor in affected.Select(p=>p.Editor).Distinct().ToArray()){editor.Revalidate(owner.CaptureContext());editor.fileTreeController.Refresh(preparation.ProgramId,true);editor.UpdateDirtyState();}
        return result;
    }
    /// <summary>
    /// Moves, renames or deletes a path or whole program, coordinating with open editors. The
    /// mutation is validated before every step that could let state change, modified buffers are
    /// saved or left open, and open tabs are refreshed after commit.
    /// </summary>
    internal static ScriptResult<bool> Mutate(ScriptLibrary owner,ScriptProjectContext context,string id,string path,string? destination,bool deleteProgram,System.Windows.Forms.IWin32Window promptOwner,ScriptEditorMutation? existingPreparation=null,Func<bool>? selectionIsCurrent=null) {
        RevalidateOpen(owner.CaptureContext());
        var prepared=existingPreparation==null?owner.PrepareEditorMutation(context,id,path):ScriptResult<ScriptEditorMutation>.Ok(existingPreparation);
        if(!prepared.Succeeded)return ScriptResult<bool>.Fail(prepared.Status,prepared.Message);var preparation=prepared.Value!;
        // Combines the caller's selection check with library validation. It runs before and after
        // the prompt, before each save and before commit.
        ScriptResult<bool> Revalidate()=>selectionIsCurrent!=null&&!selectionIsCurrent()?ScriptResult<bool>.Fail(ScriptStatus.Conflict,"The selected tree item or destination changed. Refresh and confirm the path change again."):owner.ValidateEditorMutation(preparation);
        var revalidated=Revalidate();if(!revalidated.Succeeded)return revalidated;
        var affected=Windows.Where(w=>!w.IsDisposed && w.ScriptId==id && w.IsBoundTo(context))
            .SelectMany(w=>w.fileTabs.Where(t=>preparation.AffectedBindings.Contains(t.Binding)).Select(t=>(Editor:w,Tab:t))).ToArray();
        if(affected.Length!=preparation.AffectedBindings.Count)return ScriptResult<bool>.Fail(ScriptStatus.Conflict,"Some affected file editors are unavailable. Close them before changing the selected item.");
        // Only modified affected tabs prompt. Yes saves them through the mutation; No keeps their
        // text for the reload after commit.
        var modified=affected.Where(p=>p.Tab.Control.Modified).ToArray();
        bool overwriteOpenBuffer=false;
        if(modified.Length>0) {
            var choice=modified[0].Editor.prompts.SaveBeforeMutation(promptOwner,string.Join(Environment.NewLine,modified.Select(p=>p.Tab.Binding.RelativePath)));
            if(choice!=DialogResult.Yes && choice!=DialogResult.No)return ScriptResult<bool>.Fail(ScriptStatus.Conflict,"The file change was canceled. No paths were changed.");
            // No means the buffers will be overwritten by the committed files after the change.
            overwriteOpenBuffer=choice==DialogResult.No;
            revalidated=Revalidate();if(!revalidated.Succeeded)return revalidated;
            if(!overwriteOpenBuffer) {
                var saved=new List<string>();
                foreach(var pair in modified) {
                    revalidated=Revalidate();if(!revalidated.Succeeded)return revalidated;
                    if(!pair.Editor.SaveTab(pair.Tab,true,preparation))return ScriptResult<bool>.Fail(ScriptStatus.PartialFailure,"The file change did not start. Saved earlier: "+(saved.Count==0?"none":string.Join(", ",saved))+". Remaining buffers are preserved.");
                    saved.Add(pair.Tab.Binding.RelativePath);
                }
            }
        }
        revalidated=Revalidate();if(!revalidated.Succeeded)return revalidated;
        var result=owner.CommitEditorMutation(preparation,destination,deleteProgram);
        // After a successful change with a destination, each kept buffer is reloaded from its
        // tab's current path and marked clean. Read failures are reported and leave the old text
        // in place.
        if(result.Succeeded && overwriteOpenBuffer && destination!=null) {
            foreach(var pair in modified) {
                if(!pair.Tab.Binding.IsValid)continue;  // Whole-program deletion retains the session but has no target.
                var fileResult=owner.ReadFile(context,id,pair.Tab.Binding.RelativePath);
                // Keep the retained text visible; the movement already succeeded.
                if(!fileResult.Succeeded)pair.Editor.prompts.ShowError(promptOwner,fileResult.Message);
                else { pair.Tab.Control.Text=DisplaySource(fileResult.Value!);SetEol(pair.Tab.Control,pair.Tab.Control.Text);pair.Tab.Control.EmptyUndoBuffer();pair.Tab.Control.SetSavePoint(); }
            }
        }
        // Every live editor of the program updates tab identities for valid bindings, revalidates
        // and refreshes its tree, including editors not bound to the same context.
        foreach(var editor in Windows.Where(w=>!w.IsDisposed && w.ScriptId==id).ToArray()) {foreach(var tab in editor.fileTabs.Where(t=>t.Binding.IsValid))editor.tabs.UpdateIdentity(tab.Page,tab.Binding.RelativePath);editor.Revalidate(owner.CaptureContext());editor.fileTreeController.Refresh(id,true);}
        return result;
    }
    /// <summary>
    /// Empty queries and queries containing NUL are refused by every search command.
    /// </summary>
    private static bool CanSearch(string text)=>!string.IsNullOrEmpty(text) && !text.Contains('\0');
    /// <summary>
    /// Case-sensitive search. Forward search starts at the selection end and wraps from the start
    /// of the text; reverse search starts at the selection start and wraps from the end. Scintilla
    /// searches backwards when the range start exceeds its end.
    /// </summary>
    internal bool FindNext(string query,bool reverse=false) {
        if(EditorUnavailable || activeTab == null || !CanSearch(query))return false;
        int start=reverse?editor.SelectionStart:editor.SelectionEnd;
        int found=editor.FindText(SearchFlags.MatchCase,query,start,reverse?0:editor.TextLength);
        // Second pass after the first range finds nothing, so a match before the caret is still
        // found.
        if(found<0)found=editor.FindText(SearchFlags.MatchCase,query,reverse?editor.TextLength:0,reverse?start:editor.TextLength);
        if(found<0){status.Text="No matches";return false;}
        // The caret is placed after the match with the anchor at its start. Example: in "ab ab"
        // with 0..2 selected, Next finds 3 and selects 3..5.
        editor.SetSelection(found+query.Length,found);editor.ScrollCaret();return true;
    }
    /// <summary>
    /// If the current selection is exactly the query, it is replaced. Otherwise the next match is
    /// selected and replaced in the same call.
    /// </summary>
    internal bool ReplaceCurrent(string query,string replacement) {
        if(EditorUnavailable || activeTab == null || editor.ReadOnly || !CanSearch(query))return false;
        if(!string.Equals(editor.SelectedText,query,StringComparison.Ordinal) && !FindNext(query))return false;
        editor.ReplaceSelection(replacement ?? "");return true;
    }
    /// <summary>
    /// Replaces every case-sensitive match in one undo step and returns the count.
    /// </summary>
    internal int ReplaceAll(string query,string replacement) {
        if(EditorUnavailable || activeTab == null || editor.ReadOnly || !CanSearch(query))return 0;
        replacement ??= "";int count=0,start=0;editor.BeginUndoAction();
        // The search resumes after the inserted text, so a replacement containing the query is not
        // matched again. Example: "aa" with a→ba gives "baba" and count 2.
        try { while(start <= editor.TextLength) { int found=editor.FindText(SearchFlags.MatchCase,query,start,editor.TextLength);if(found < 0) break;editor.TargetStart=found;editor.TargetEnd=found+query.Length;editor.ReplaceTarget(replacement);start=found+replacement.Length;count++; } }
        finally { editor.EndUndoAction(); }
        status.Text=$"Replaced {count} occurrence(s)";return count;
    }
    /// <summary>
    /// Builds the find and replace bar once; LayoutSearchBar places its controls. Tab order follows
    /// the order the controls were added.
    /// </summary>
    private void ConfigureSearchBar()
    {
        var findNext=new Button{Text="Next",AutoSize=true,AccessibleName="Find next"};var findPrevious=new Button{Text="Previous",AutoSize=true,AccessibleName="Find previous"};
        var replaceOne=new Button{Text="Replace",AutoSize=true,AccessibleName="Replace current"};var replaceAll=new Button{Text="Replace all",AutoSize=true,AccessibleName="Replace all"};
        findNext.Click+=(_,_)=>FindNext(findText.Text);findPrevious.Click+=(_,_)=>FindNext(findText.Text,true);replaceOne.Click+=(_,_)=>ReplaceCurrent(findText.Text,replaceText.Text);replaceAll.Click+=(_,_)=>ReplaceAll(findText.Text,replaceText.Text);closeSearchButton.Click+=(_,_)=>CloseSearch();
        findText.KeyDown+=(_,e)=>{if(e.KeyCode==Keys.Enter){FindNext(findText.Text);e.SuppressKeyPress=true;}};
        searchPanel.Font=Font;findActions.Controls.AddRange([findNext,findPrevious]);
        replaceActions.Controls.AddRange([replaceOne,replaceAll]);
        searchPanel.Controls.AddRange([findLabel,findText,findActions,replaceLabel,replaceText,replaceActions,closeSearchButton]);
        // Tab indexes follow the order the controls were added.
        for(int index=0;index<searchPanel.Controls.Count;index++)searchPanel.Controls[index].TabIndex=index;
        foreach(var row in new[]{findActions,replaceActions}) {
            row.Margin=Padding.Empty; row.Anchor=AnchorStyles.Left;row.TabStop=false;
            for(int index=0;index<row.Controls.Count;index++)row.Controls[index].TabIndex=index;
        }
        findText.Anchor=replaceText.Anchor=AnchorStyles.Left|AnchorStyles.Right;
        findLabel.Anchor=replaceLabel.Anchor=AnchorStyles.Left;
        closeSearchButton.Anchor=AnchorStyles.Top|AnchorStyles.Right;
        // The replace row starts hidden; ShowSearch shows it only in replace mode.
        replaceLabel.Visible=replaceText.Visible=replaceActions.Visible=false;
        // A font or DPI change resets the cached layout mode, so the row layout is rebuilt.
        searchPanel.FontChanged+=(_,_)=>{searchContinuationRows=null;LayoutSearchBar();};
        ScriptDpi.Subscribe(this,"DpiChanged",(_,_)=>{searchContinuationRows=null;LayoutSearchBar();});
        LayoutSearchBar();
    }
    private bool layingOutSearch;
    private bool? searchContinuationRows;
    /// <summary>
    /// Scales 96-DPI units to the current DPI, never below 96 and never below 1. 8 at 144 DPI gives
    /// 12.
    /// </summary>
    private int ScaleLogical(int logical) => Math.Max(1,(int)Math.Round(logical * Math.Max(96,ScriptDpi.Of(this)) / 96.0));
    private void PlaceInSearchPanel(Control control,int column,int row,int span = 1) { searchPanel.SetColumnSpan(control,span);searchPanel.SetCellPosition(control,new TableLayoutPanelCellPosition(column,row)); }
    /// <summary>
    /// Chooses between a single-row layout and a stacked layout based on width. The required width
    /// is the padding, the wider label, a 160-unit text box, a gap, the wider action row and the
    /// close button; less room than that stacks the controls. Cell styles are rebuilt only when the
    /// mode changes.
    /// </summary>
    private void LayoutSearchBar() {
        if(layingOutSearch||disposingEditorControls||searchPanel.IsDisposed)return;layingOutSearch=true;
        searchPanel.SuspendLayout();
        try {
            int gap=ScaleLogical(4),horizontal=ScaleLogical(8);
            searchPanel.Padding=new Padding(horizontal,gap,horizontal,gap);
            foreach(var label in new[]{findLabel,replaceLabel})label.Margin=new Padding(0,gap,horizontal,gap);
            findText.Margin=replaceText.Margin=new Padding(0,gap,horizontal,gap);
            foreach(var row in new[]{findActions,replaceActions})foreach(Control button in row.Controls)button.Margin=new Padding(0,0,gap,0);
            findActions.Margin=replaceActions.Margin=new Padding(0,gap,0,gap);closeSearchButton.Margin=new Padding(0,gap,0,gap);
            // Example at 96 DPI: padding 16 + labels 58 + box 160 + gap 8 + actions 150 + close 60
            // = 452 pixels needed.
            int labels=Math.Max(findLabel.PreferredWidth,replaceLabel.PreferredWidth)+horizontal;
            int actions=Math.Max(findActions.PreferredSize.Width,replaceActions.PreferredSize.Width);
            int needed=searchPanel.Padding.Horizontal+labels+ScaleLogical(160)+horizontal+actions+closeSearchButton.PreferredSize.Width;
            int available=searchPanel.Parent?.DisplayRectangle.Width??searchPanel.ClientSize.Width;
            // Stacked means narrower than needed; the parent page's display width is used when the
            // bar is attached.
            bool two=available<needed;
            if(searchContinuationRows!=two){
                searchContinuationRows=two;
                searchPanel.ColumnStyles.Clear();
                searchPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));searchPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,100));
                // When stacked, the third and fourth columns have zero width and every control
                // spans all four.
                searchPanel.ColumnStyles.Add(new ColumnStyle(two?SizeType.Absolute:SizeType.AutoSize,0F));searchPanel.ColumnStyles.Add(new ColumnStyle(two?SizeType.Absolute:SizeType.AutoSize,0F));
                searchPanel.RowStyles.Clear();for(int index=0;index<searchPanel.RowCount;index++)searchPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                // Stacked rows: find, find buttons, replace, replace buttons, close. The
                // single-row layout puts find, its buttons and close on row 0 and the replace
                // controls on row 1.
                PlaceInSearchPanel(findLabel,0,0); PlaceInSearchPanel(findText,1,0,two?3:1); PlaceInSearchPanel(findActions,two?0:2,two?1:0,two?4:1);
                PlaceInSearchPanel(replaceLabel,0,two?2:1); PlaceInSearchPanel(replaceText,1,two?2:1,two?3:1); PlaceInSearchPanel(replaceActions,two?0:2,two?3:1,two?4:1);
                PlaceInSearchPanel(closeSearchButton,two?0:3,two?4:0,two?4:1);
            }
        } finally { searchPanel.ResumeLayout(true);layingOutSearch=false; }
    }
    /// <summary>
    /// Does nothing without an active tab; the replace controls are shown only for Replace.
    /// </summary>
    private void ShowSearch(bool replacing) {
        if(activeTab==null)return;
        searchOpen=true;replaceMode=replacing;replaceLabel.Visible=replaceText.Visible=replaceActions.Visible=replaceMode;
        AttachSearchToActiveTab();findText.Focus();
        findText.SelectAll();
    }
    /// <summary>
    /// Ctrl+Space completion. Python analysis comes first; when it has no suggestions, any call tip
    /// is updated and the editor falls back to word completion unless the analysis suppresses that.
    /// </summary>
    private void CompleteFromText() {
        if(EditorUnavailable||activeTab==null||editor.ReadOnly||!IsPythonFile(activeTab!.Binding.RelativePath))return;
        var python=AnalyzePythonCompletion();
        // Analysis suggestions replace the fallback entirely.
        if(python.Suggestions.Count>0){ShowPythonCompletions(python);return;}
        ShowPythonSignature(python);
        if(python.SuppressFallback){editor.AutoCCancel();return;}
        int end=editor.CurrentPosition;
        int start=editor.WordStartPosition(end,true);
        string prefix=editor.GetTextRange(start,end-start);
        // Do not offer unrelated completions from an operator, string, or
        // other non-name position.
        if(prefix.Length>0 && !System.Text.RegularExpressions.Regex.IsMatch(prefix,"^[a-zA-Z_][a-zA-Z_0-9]*$"))return;
        var keywords="False None True and as assert async await break class continue def del elif else except finally for from global if import in is lambda nonlocal not or pass raise return try while with yield".Split(' ',StringSplitOptions.RemoveEmptyEntries);
        // Fallback candidates are identifiers in the buffer plus Python keywords. They must be
        // longer than the prefix and start with it, are deduplicated and sorted ordinally, and are
        // capped at 128. Prefix "re" with "re", "result" and "return" offers "result" and
        // "return".
        string[] suggestions=System.Text.RegularExpressions.Regex.Matches(((System.Windows.Forms.Control)editor).Text,"[A-Za-z_][A-Za-z_0-9]*").Cast<System.Text.RegularExpressions.Match>().Select(m=>m.Value).Concat(keywords).Where(w=>w.Length>prefix.Length&&w.StartsWith(prefix,StringComparison.Ordinal)).Distinct(StringComparer.Ordinal).OrderBy(w=>w,StringComparer.Ordinal).Take(128).ToArray();
        // An empty candidate set shows nothing.
        editor.AutoCCancelAtStart=true;
        if(suggestions.Length>0)editor.AutoCShow(prefix.Length,string.Join("\n",suggestions));
    }
    private void CloseSearch() {
        searchOpen=false;AttachSearchToActiveTab();
        if(activeTab!=null)editor.Focus();else fileTree.Focus();
    }
    /// <summary>
    /// Editor shortcuts are tried before the base handling.
    /// </summary>
    protected override bool ProcessCmdKey(ref Message msg,Keys keyData) => ProcessEditorCommand(keyData)||base.ProcessCmdKey(ref msg,keyData);
    /// <summary>
    /// Handles editor-wide keys for the form and for each document page's key routing. It returns
    /// true for the keys it consumed.
    /// </summary>
    private bool ProcessEditorCommand(Keys keyData) {
        if(EditorUnavailable)return false;
        switch(keyData) {
            // Escape closes Python help first, then the search bar, and otherwise is left to the
            // base handling.
            case Keys.Escape: if(activeTab!=null&&(editor.AutoCActive||editor.CallTipActive||activeTab.SignatureRequested||ReferenceEquals(editor,memberCompletionSource))){CancelPythonAssistance(editor);return true;} if(searchOpen){CloseSearch();return true;} break;
            case Keys.Control | Keys.S: Save();return true;case Keys.Control | Keys.Shift | Keys.S:SaveAll();return true;
            case Keys.Control | Keys.W: if(activeTab!=null)CloseFile(activeTab.Binding.RelativePath);return true;
            case Keys.Control | Keys.Tab: SelectAdjacentTab(1);return true;case Keys.Control | Keys.Shift | Keys.Tab: SelectAdjacentTab(-1);return true;
            // F6 and Shift+F6 both switch between the tree and the editor; without an active tab,
            // focus goes to the tree.
            case Keys.F6: if(fileTree.ContainsFocus && activeTab!=null)editor.Focus();else fileTree.Focus();return true;
            case Keys.Shift | Keys.F6: if(fileTree.ContainsFocus && activeTab!=null)editor.Focus();else fileTree.Focus();return true;
            case Keys.Control | Keys.F:ShowSearch(false);return true;case Keys.Control | Keys.H:ShowSearch(true);return true;
            // Ctrl+Space completes only while the editor has focus; otherwise the key is not
            // consumed.
            case Keys.Control | Keys.Space:if(activeTab!=null&&editor.ContainsFocus){CompleteFromText();return true;} break;
        }
        return false;
    }
    /// <summary>
    /// One-time setup for a new Scintilla: 4-space indentation without tabs, a line-number margin
    /// resized as text changes, and a newline separator so list labels may contain spaces. Single
    /// matches are not auto-inserted. Two selection handlers run: the first may request a call tip,
    /// the second writes catalog choices. Leaving the control closes its assistance.
    /// </summary>
    private void ConfigureTextEditor(Scintilla source) { source.WrapMode=wordWrap?WrapMode.Word:WrapMode.None;source.TabWidth=4;source.IndentWidth=4;source.UseTabs=false;source.IndentationGuides=IndentView.LookForward;source.Styles[Style.Default].Font="Consolas";source.Styles[Style.Default].Size=11;source.Margins[0].Type=MarginType.Number;source.TextChanged+=(_,_)=>{if(!EditorUnavailable)UpdateLineNumberMargin(source);};source.AutoCChooseSingle=false;source.AutoCSeparator='\n';source.AutoCTypeSeparator='\t';source.AutoCSelection+=(_,_)=>{ClearMemberCompletion();if(ReferenceEquals(source,editor)&&activeTab!=null){var context=AnalyzePythonCompletion();if(context.Signature!=null&&!context.IsCapabilityId&&!context.IsArgumentKey)activeTab.SignatureRequested=true;}};source.AutoCSelection+=AcceptCatalogCompletion;source.AutoCCharDeleted+=(_,_)=>{RefreshMemberCompletion();if(!(EditorUnavailable||activeTab==null)&&ReferenceEquals(source,catalogCompletionSource)&&ReferenceEquals(source,editor))ShowPythonCompletions(AnalyzePythonCompletion());};source.AutoCCancelled+=(_,_)=>CompletionCancelled(source);source.CharAdded+=Editor_CharAdded;source.Leave+=(_,_)=>{if(!EditorUnavailable&&!source.IsDisposed)CancelPythonAssistance(source);};}
    /// <summary>
    /// When a file's extension changed, for example notes.txt renamed to notes.py, pending
    /// indentation is cleared, assistance is closed and the new lexer applied. The accessible name
    /// is updated every time.
    /// </summary>
    private void ReconfigureFileSyntax(FileTab tab) { string ext=Path.GetExtension(tab.Binding.RelativePath);if(!string.Equals(ext,tab.SyntaxExtension,StringComparison.OrdinalIgnoreCase)){tab.PendingNewline=false;tab.PendingClause=-1;CancelPythonAssistance(tab.Control);ConfigureFileSyntax(tab.Control,tab.Binding.RelativePath);tab.SyntaxExtension=ext;}tab.Control.AccessibleName=SourceAccessibleName(tab.Binding.RelativePath);}
    /// <summary>
    /// The root script.py is "Python source"; other files get "Python source: " or "Text source: "
    /// plus the path.
    /// </summary>
    private static string SourceAccessibleName(string path)=>path.Equals("script.py",StringComparison.OrdinalIgnoreCase)?"Python source":(IsPythonFile(path)?"Python source: ":"Text source: ")+path;
    private static bool IsPythonFile(string path)=>LexerForPath(path)=="python";
    /// <summary>
    /// Maps the lower-cased extension to a Scintilla lexer name; extensions not listed get the
    /// lexer named "null". Only the "python" lexer enables Python assistance.
    /// </summary>
    private static string LexerForPath(string path)=>Path.GetExtension(path).ToLowerInvariant() switch{".py" or ".pyw"=>"python",".json" or ".jsonc"=>"json",".xml" or ".xaml" or ".svg"=>"xml",".html" or ".htm"=>"hypertext",".css"=>"css",".sql"=>"sql",".js" or ".mjs" or ".ts" or ".cs" or ".c" or ".h" or ".cpp" or ".hpp"=>"cpp",".yaml" or ".yml"=>"yaml",".md" or ".markdown"=>"markdown",".ini" or ".properties" or ".cfg"=>"props",".sh" or ".bash"=>"bash",".ps1"=>"powershell",_=>"null"};
    /// <summary>
    /// Applies colors and the lexer for a path. It is called on open, on system color changes and
    /// when the extension changes.
    /// </summary>
    private static void ConfigureFileSyntax(Scintilla source,string path) {
        // Keyword lists are language-specific. Reset them before optional
        // syntax so text in a previous file, such as a Python keyword, cannot leak.
        string lexer=LexerForPath(path);source.AccessibleName=SourceAccessibleName(path);
        // Default colors are set before StyleClearAll, which copies the default style to every
        // style.
        source.Styles[Style.Default].BackColor=ScriptUiStyle.Content;source.Styles[Style.Default].ForeColor=ScriptUiStyle.ContentForeground;
        source.CaretForeColor=ScriptUiStyle.ContentForeground;source.SelectionTextColor=source.SelectionInactiveTextColor=SystemColors.HighlightText;source.SelectionBackColor=source.SelectionInactiveBackColor=ScriptUiStyle.Accent;
        source.StyleClearAll();source.LexerName=lexer;
        // Clears all nine keyword sets before any new ones are set.
        for(int i=0;i<9;i++)source.SetKeywords(i,"");
        // Colors the given style numbers, or uses the content foreground for all of them under
        // high contrast.
        void apply(Color color,params int[] styles){foreach(int style in styles) source.Styles[style].ForeColor=SystemInformation.HighContrast?ScriptUiStyle.ContentForeground:color;}
        switch(lexer) {
            case "python":source.SetKeywords(0,"False None True and as assert async await break class continue def del elif else except finally for from global if import in is lambda nonlocal not or pass raise return try while with yield");apply(Color.ForestGreen,1,12);apply(Color.Teal,2);apply(Color.Brown,3,4,6,7);apply(Color.Blue,5);apply(Color.DarkViolet,8,9);apply(Color.DarkMagenta,15);break;
            case "json":source.SetKeywords(0,"true false null");apply(Color.Teal,1);apply(Color.Brown,2,3,5);apply(Color.Blue,4,11,12);apply(Color.ForestGreen,6,7);break;
            case "xml" or "hypertext":apply(Color.Blue,1,2,11,12,13);apply(Color.DarkViolet,3,4);apply(Color.Teal,5);apply(Color.Brown,6,7);apply(Color.ForestGreen,9);break;
            case "css":apply(Color.Blue,1,2,3,10,12);apply(Color.DarkViolet,6,7);apply(Color.Teal,8);apply(Color.ForestGreen,9);apply(Color.Brown,13,14);break;
            case "sql":source.SetKeywords(0,"select from where join inner outer left right on as and or not null is in exists union all distinct order by group having insert into values update set delete create table drop alter primary key constraint default case when then else end limit offset");apply(Color.ForestGreen,1,2,3);apply(Color.Teal,4);apply(Color.Blue,5);apply(Color.Brown,6,7);break;
            case "cpp":source.SetKeywords(0,"abstract as async await base bool break case catch char class const continue decimal default delegate delete do double else enum event export extends false finally float for foreach from function if implements import in int interface internal is let long namespace new null object operator out override package private protected public readonly ref return sealed short sizeof static string struct super switch this throw true try typeof uint ulong unchecked unsafe unsigned using var virtual void volatile while yield");apply(Color.ForestGreen,1,2,3,15);apply(Color.Teal,4);apply(Color.Blue,5,16);apply(Color.Brown,6,7,12,13);break;
            case "yaml":source.SetKeywords(0,"true false null yes no on off");apply(Color.ForestGreen,1);apply(Color.Blue,2,3);apply(Color.Teal,4);apply(Color.Brown,7);break;
            case "markdown":apply(Color.Blue,6,7,8,9,10,11);apply(Color.Brown,17,19,20,21);break;
            case "props":apply(Color.ForestGreen,1);apply(Color.Blue,2,5);apply(Color.Brown,4);break;
            case "bash" or "powershell":apply(Color.ForestGreen,2);apply(Color.Teal,3);apply(Color.Blue,4);apply(Color.Brown,5,6);break;
        }
        // Line-number styling follows, then the whole document is recolored with the new lexer.
        source.Styles[Style.LineNumber].BackColor=ScriptUiStyle.Canvas;source.Styles[Style.LineNumber].ForeColor=ScriptUiStyle.Foreground;source.Styles[Style.LineNumber].Font="Consolas";source.Styles[Style.LineNumber].Size=10;source.Colorize(0,source.TextLength);
    }
    /// <summary>
    /// Sizes the margin to at least three 9s, widening as the line count grows, plus 12 pixels.
    /// 1234 lines gives the width of "9999" plus 12.
    /// </summary>
    private void UpdateLineNumberMargin(Scintilla editor) => editor.Margins[0].Width = editor.TextWidth(Style.LineNumber,new string('9',Math.Max(3,editor.Lines.Count.ToString().Length)))+12;
    /// <summary>
    /// Ignored while restoring, so the restore's own focus changes do not overwrite the saved
    /// focus.
    /// </summary>
    private void RememberFocus(string pane) { if(!restoringWorkspace)lastWorkspaceFocus=pane; }
    /// <summary>
    /// Toolbar whose WndProc turns the activate-and-discard mouse activation result (2) into plain
    /// activation (1).
    /// </summary>
    private sealed class EditorCommandStrip:ToolStrip
    {
        protected override void WndProc(ref Message message)
        {
            var messageNumber=message.Msg;
            base.WndProc(ref message);
            // A click that activates the window also reaches the command
            // instead of being discarded.
            const int WmMouseActivate=0x0021;
            if(messageNumber==WmMouseActivate&&message.Result==(IntPtr)2) message.Result=(IntPtr)1;
        }
    }
    /// <summary>
    /// Per-document state: the binding, the Scintilla control and its page, plus cached Python
    /// analysis and signature state.
    /// </summary>
    private sealed class FileTab(ScriptEditorFileBinding binding,Scintilla control,UserControl page)
    {
        /// <summary>
        /// Not readonly because ImportFolder swaps in a freshly opened binding.
        /// </summary>
        internal ScriptEditorFileBinding Binding=binding;
        internal readonly Scintilla Control=control;
        internal readonly UserControl Page=page;
        internal bool PendingNewline,SignatureRequested;
        internal string? CompletionText;
        internal PythonCompletionResult? CompletionContext;
        internal string? ShownSignature;
        /// <summary>
        /// -1 means "none" for pending clause positions, cached carets, tip anchors and highlight
        /// bounds.
        /// </summary>
        internal int PendingClause=-1,CompletionCaret=-1,SignatureAnchor=-1,HighlightStart=-1,HighlightEnd=-1;
        internal string SyntaxExtension="";
    }

    // This private document layout is owned by this user and is never execution input.
    // Missing, corrupt, or otherwise untrusted data simply falls back to defaults.
    private const string WorkspaceFormat="devexpress-script-editor-v1";
    /// <summary>
    /// Last pane to take focus: "file", "tree", "description" or a run-pane name; SaveWorkspace
    /// stores it.
    /// </summary>
    private string lastWorkspaceFocus="file";
    /// <summary>
    /// restoringWorkspace suppresses RememberFocus during restore; workspaceRestoredFocus tells the
    /// Shown handler whether to skip the default focus.
    /// </summary>
    private bool restoringWorkspace,workspaceRestoredFocus;
    /// <summary>
    /// Serialized to JSON as the workspace's layout data: splitter distance plus the XML layouts of
    /// the tabs, the description dock and the run panes.
    /// </summary>
    private sealed record WorkspaceLayout(int SplitterDistance,string Documents,string Description,string RunPanes);
    /// <summary>
    /// Runs a stream-writing save into memory and returns it as UTF-8 text without a leading BOM.
    /// </summary>
    private static string SaveXml(Action<Stream> save) { using var stream=new MemoryStream();save(stream);return Encoding.UTF8.GetString(stream.ToArray()).TrimStart('\uFEFF'); }
    /// <summary>
    /// Checks a stored layout before it is restored. An empty string counts as valid and means
    /// nothing to restore. Otherwise the XML must parse, have an XtraSerializer root with the
    /// expected application attribute and, when names are given, list each document name exactly
    /// once.
    /// </summary>
    private static bool ValidLayoutXml(string? xml,string application,IEnumerable<string>? documentNames=null) {
        if(string.IsNullOrEmpty(xml))return true;
        try {
            // XML parsing prohibits DTDs, uses no resolver and stops beyond 48×1024 characters.
            const long MaxLayoutBytes=48*1024;
            var settings=new XmlReaderSettings{DtdProcessing=DtdProcessing.Prohibit,XmlResolver=null,MaxCharactersInDocument=MaxLayoutBytes};
            using var text=new StringReader(xml.TrimStart('\uFEFF'));
            using var reader=XmlReader.Create(text,settings);var document=new XmlDocument{XmlResolver=null};
            document.Load(reader);
            if(document.DocumentElement?.Name!="XtraSerializer"||document.DocumentElement.GetAttribute("application")!=application)return false;
            if(documentNames==null)return true;
            // Example: expected {a,b} rejects a,a (duplicate) and a alone (sets differ).
            var names=new HashSet<string>(documentNames,StringComparer.Ordinal);var restored=new HashSet<string>(StringComparer.Ordinal);
            var items=document.SelectNodes("/XtraSerializer/property[@name='Items']/property");
            if(items==null)return false;
            foreach(XmlNode child in items){
                if(child.SelectSingleNode("property[@name='TypeName']")?.InnerText!="Document")continue;
                string? name=child.SelectSingleNode("property[@name='Name']")?.InnerText;
                if(name==null||!restored.Add(name)||!names.Contains(name))return false;
            }
            return names.SetEquals(restored);
        } catch(XmlException) { return false; }
    }
    /// <summary>
    /// Saves the open files, their view positions and the pane layouts, so RestoreWorkspace can
    /// bring them back the next time this script opens.
    /// </summary>
    private bool SaveWorkspace() {
        // Only files with valid bindings are stored, with caret, first visible line and horizontal
        // offset clamped to at least 0.
        var files=fileTabs.Where(t=>t.Binding.IsValid).Select(t=>new ScriptEditorFileState(t.Binding.RelativePath,Math.Max(0,t.Control.CurrentPosition),Math.Max(0,t.Control.FirstVisibleLine),Math.Max(0,t.Control.XOffset))).ToArray();
        var layout=new WorkspaceLayout(workspaceSplit.SplitterDistance,SaveXml(stream=>tabs.View.SaveLayoutToXml(stream)),SaveXml(descriptionDock.SaveLayoutToStream),runPanes.SaveLayout());
        // The active file is recorded only if it is among the stored files.
        string? active=activeTab!=null&&files.Any(f=>f.RelativePath==activeTab.Binding.RelativePath)?activeTab.Binding.RelativePath:null;
        // Stores version 1, the files, the active file, the last focused pane, the format tag and
        // the JSON layout.
        var saved=library.SaveEditorWorkspace(context,scriptId,new ScriptEditorWorkspace(1,files,active,lastWorkspaceFocus,WorkspaceFormat,JsonSerializer.Serialize(layout)));
        if(!saved.Succeeded){prompts.ShowError(this,"The editor layout could not be saved: "+saved.Message);return false;}
        return true;
    }
    /// <summary>
    /// Rebuilds the saved workspace on first show. It returns false, changing nothing, when there
    /// is no workspace, the tag differs, the JSON is bad or any layout fails validation. After that
    /// point a failure is reported and also returns false.
    /// </summary>
    private bool RestoreWorkspace() {
        var loaded=library.ReadEditorWorkspace(context,scriptId);var saved=loaded.Succeeded?loaded.Value:null;
        if(saved==null || saved.LayoutFormat!=WorkspaceFormat)return false;
        WorkspaceLayout? layout;
        try{layout=JsonSerializer.Deserialize<WorkspaceLayout>(saved.LayoutData);}
        catch(JsonException){return false;}
        if(layout==null||layout.Documents==null||layout.Description==null||layout.RunPanes==null||
            !ValidLayoutXml(layout.Documents,"TabbedView",saved.OpenFiles.Select(f=>ScriptDocumentTabs.DocumentName(f.RelativePath)))||
            !ValidLayoutXml(layout.Description,"DockManager")||!ValidLayoutXml(layout.RunPanes,"DockManager"))return false;
        restoringWorkspace=true;
        var opened=new List<string>();
        // A non-root file already open before the restore is kept, selected and focused instead of
        // the saved active file.
        string? recovered=activeTab!=null&&!activeTab.Binding.RelativePath.Equals("script.py",StringComparison.OrdinalIgnoreCase)?activeTab.Binding.RelativePath:null;
        try {
            var original=fileTabs.ToArray();
            // Tabs not in the saved list are closed, except the kept file; CloseFile may still
            // prompt for unsaved changes.
            foreach(var tab in original)
                if(!saved.OpenFiles.Any(f=>f.RelativePath.Equals(tab.Binding.RelativePath,StringComparison.OrdinalIgnoreCase)) &&
                    !tab.Binding.RelativePath.Equals(recovered,StringComparison.OrdinalIgnoreCase))
                    CloseFile(tab.Binding.RelativePath);
            // Paths that could not be read or opened are collected in opened.
            foreach(var file in saved.OpenFiles) { var read=library.ReadFile(context,scriptId,file.RelativePath);if(!read.Succeeded||!OpenFile(file.RelativePath))opened.Add(file.RelativePath);}
            // The tab layout XML lists exactly the saved documents, so it is applied only when
            // every saved file opened.
            if(opened.Count==0 && !string.IsNullOrEmpty(layout.Documents)) {
                using var stream=new MemoryStream(Encoding.UTF8.GetBytes(layout.Documents));
                tabs.View.RestoreLayoutFromXml(stream);
            }
            // Description and run-pane layouts are restored independently of the files.
            if(!string.IsNullOrEmpty(layout.Description)){using var stream=new MemoryStream(Encoding.UTF8.GetBytes(layout.Description));descriptionDock.RestoreLayoutFromStream(stream);}
            runPanes.RestoreLayout(layout.RunPanes);
            // The splitter is clamped to the current width. At width 900 with minimums 120 and 200
            // and a 4-pixel splitter the maximum is 696, so a saved 800 becomes 696.
            int maximum=Math.Max(workspaceSplit.Panel1MinSize,workspaceSplit.ClientSize.Width-workspaceSplit.Panel2MinSize-workspaceSplit.SplitterWidth);
            workspaceSplit.SplitterDistance=Math.Clamp(layout.SplitterDistance,workspaceSplit.Panel1MinSize,maximum);
            // Restore per-file view state after the native controls exist. Apply it
            // after the first layout pass too; Scintilla may display from position
            // zero before the hosting split has its final width.
            foreach(var file in saved.OpenFiles) {
                var tab=fileTabs.FirstOrDefault(t=>t.Binding.RelativePath.Equals(file.RelativePath,StringComparison.OrdinalIgnoreCase));
                if(tab==null)continue;
                // The caret is clamped because the file may be shorter than when it was saved.
                tab.Control.GotoPosition(Math.Min(file.CaretOffset,tab.Control.TextLength));
                EventHandler<EventArgs>? restoreViewport=null;
                // A one-shot Painted handler applies the scroll position after the control has
                // laid out, then removes itself.
                restoreViewport=(_,_)=>{tab.Control.Painted-=restoreViewport;if(EditorUnavailable||tab.Control.IsDisposed)return;tab.Control.FirstVisibleLine=file.FirstVisibleLine;tab.Control.XOffset=file.HorizontalOffset;};
                tab.Control.Painted+=restoreViewport;tab.Control.Invalidate();
            }
            // The kept file wins over the saved active file.
            string? selected=recovered??saved.ActiveFile;
            var selectedTab=fileTabs.FirstOrDefault(t=>t.Binding.RelativePath.Equals(selected,StringComparison.OrdinalIgnoreCase));
            if(selectedTab!=null){tabs.SelectedPage=selectedTab.Page;SynchronizeSelectedTab();}
            // Only recover a window that is entirely off every monitor.
            foreach(var tab in fileTabs){var window=tab.Page.FindForm();if(window!=null&&!ReferenceEquals(window,this)&&!Screen.AllScreens.Any(s=>s.WorkingArea.IntersectsWith(window.Bounds)))window.Location=Screen.FromControl(this).WorkingArea.Location;}
            // A floating description pane that intersects no screen's working area moves to this
            // window's screen.
            if(descriptionPane.Dock==DockingStyle.Float&&!Screen.AllScreens.Any(s=>s.WorkingArea.IntersectsWith(new System.Drawing.Rectangle(descriptionPane.FloatLocation,descriptionPane.FloatSize))))descriptionPane.FloatLocation=Screen.FromControl(this).WorkingArea.Location;
            // Focus goes to the file when a file was kept. The result records whether focus was
            // actually placed.
            string? focus=recovered!=null?"file":saved.FocusedPane;
            workspaceRestoredFocus=focus switch{
                "file"=>activeTab!=null&&editor.Focus(),
                "tree"=>fileTree.Focus(),
                "description"=>descriptionPane.Visibility==DockVisibility.Visible&&descriptionText.Focus(),
                "Output" or "Error" or "Result"=>runPanes.FocusPane(focus!),
                _=>false
            };
            // The remembered focus falls back to "file" when none was saved.
            lastWorkspaceFocus=focus??"file";
            // Files that failed to open are reported, but the restore still counts as done.
            if(opened.Count>0)prompts.ShowError(this,"Some saved workspace files could not be opened: "+string.Join(", ",opened));
            return true;
        } catch(Exception ex) {
            // Any failure during the rebuild is reported, and false lets the Shown handler apply
            // default sizing; the restoring flag is cleared in every case.
            prompts.ShowError(this,"The saved editor layout could not be fully restored: "+ex.Message);
            return false;
        } finally { restoringWorkspace=false; }
    }
}
