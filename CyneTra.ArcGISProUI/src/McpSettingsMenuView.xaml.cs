/*
 * A WPF menu and its view model let the user switch MCP server auto-start on project launch and
 * choose one of three automation modes: read-only, assisted or full access. The view opens the
 * permissions submenu on hover and asks the view model to re-read state whenever that submenu
 * opens. The view model wraps four async actions in McpMenuCommand objects, and RefreshState is
 * the one place that reads the stored mode and auto-start setting, sets the caption and the three
 * selection flags, and enables or disables all four commands together. While a mode change is
 * being awaited, a flag keeps every command disabled and makes further selections return at once.
 */
using System.ComponentModel;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using ArcGIS.Desktop.Framework.Contracts;
using AquaTwinAPI.ApiSurface.Capabilities.Configuration;
using CyneTra.ArcGISProUI.Mcp;

namespace CyneTra.ArcGISProUI;

public partial class McpSettingsMenuView : UserControl
{
    public McpSettingsMenuView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Opens the submenu as soon as the pointer enters, so no click is needed to reveal the mode
    /// choices.
    /// </summary>
    private void PermissionsMenuItem_OnMouseEnter(object sender, MouseEventArgs e)
    {
        PermissionsMenuItem.IsSubmenuOpen = true;
    }

    /// <summary>
    /// Re-reads settings just before the submenu shows, so the check marks match the stored mode
    /// even if it changed after the view model was built.
    /// </summary>
    private void PermissionsMenuItem_OnSubmenuOpened(object sender, RoutedEventArgs e)
    {
        if (DataContext is McpSettingsMenuViewModel viewModel)
            viewModel.RefreshState();
    }
}

internal sealed class McpSettingsMenuViewModel : CustomControl
{
    private readonly McpMenuCommand _toggleAutoStartCommand;
    private readonly McpMenuCommand _selectReadOnlyCommand;
    private readonly McpMenuCommand _selectAssistedCommand;
    private readonly McpMenuCommand _selectFullAccessCommand;
    private bool _isReadOnlySelected;
    private bool _isAssistedSelected;
    private bool _isFullAccessSelected;
    /// <summary>
    /// True only while SelectModeAsync awaits the controller; RefreshState reads it to disable
    /// every command, and SelectModeAsync reads it to ignore overlapping selections.
    /// </summary>
    private bool _isSelectingMode;
    private string _autoStartCaption = string.Empty;

    /// <summary>
    /// The commands must be created before RefreshState runs, because RefreshState calls
    /// SetCanExecute on each of them and would hit null fields otherwise.
    /// </summary>
    public McpSettingsMenuViewModel()
    {
        _toggleAutoStartCommand = new McpMenuCommand(ToggleAutoStartAsync);
        _selectReadOnlyCommand = new McpMenuCommand(() => SelectModeAsync(AiAutomationMode.ReadOnly));
        _selectAssistedCommand = new McpMenuCommand(() => SelectModeAsync(AiAutomationMode.Assisted));
        _selectFullAccessCommand = new McpMenuCommand(() => SelectModeAsync(AiAutomationMode.FullAccess));
        RefreshState();
    }

    public string AutoStartCaption
    {
        get => _autoStartCaption;
        // SetProperty stores the value and raises change notification for the named property, so
        // the bound menu caption updates.
        private set => SetProperty(ref _autoStartCaption, value, () => AutoStartCaption);
    }

    public bool IsReadOnlySelected
    {
        get => _isReadOnlySelected;
        private set => SetProperty(ref _isReadOnlySelected, value, () => IsReadOnlySelected);
    }

    public bool IsAssistedSelected
    {
        get => _isAssistedSelected;
        private set => SetProperty(ref _isAssistedSelected, value, () => IsAssistedSelected);
    }

    public bool IsFullAccessSelected
    {
        get => _isFullAccessSelected;
        private set => SetProperty(ref _isFullAccessSelected, value, () => IsFullAccessSelected);
    }

    public ICommand ToggleAutoStartCommand => _toggleAutoStartCommand;
    public ICommand SelectReadOnlyCommand => _selectReadOnlyCommand;
    public ICommand SelectAssistedCommand => _selectAssistedCommand;
    public ICommand SelectFullAccessCommand => _selectFullAccessCommand;
    public string AutoStartTooltip => "Toggle whether the local AquaTwin MCP server starts when this project launches.";
    public string ReadOnlyTooltip => ArcGisMcpAutomationModeSettings.Description(AiAutomationMode.ReadOnly);
    public string AssistedTooltip => ArcGisMcpAutomationModeSettings.Description(AiAutomationMode.Assisted);
    public string FullAccessTooltip => ArcGisMcpAutomationModeSettings.Description(AiAutomationMode.FullAccess);

    /// <summary>
    /// Framework update callback; refreshing here also picks up mode or auto-start changes made
    /// outside this menu.
    /// </summary>
    protected override void OnUpdate()
    {
        RefreshState();
    }

    /// <summary>
    /// Toggling is synchronous, and the completed task only satisfies the Func&lt;Task&gt; shape
    /// McpMenuCommand expects.
    /// </summary>
    private Task ToggleAutoStartAsync()
    {
        McpAutoStartOnProjectLaunch.Toggle();
        RefreshState();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Example: a second click on Assisted while a ReadOnly selection is still awaited returns here
    /// without doing anything.
    /// </summary>
    private async Task SelectModeAsync(AiAutomationMode mode)
    {
        if (_isSelectingMode)
            return;

        _isSelectingMode = true;
        // Refreshing before the await disables all commands for the whole duration of the
        // selection.
        RefreshState();
        try
        {
            await McpAutomationModeController.SelectAsync(mode);
        }
        finally
        {
            // Runs even if SelectAsync throws, so the commands are not left disabled.
            _isSelectingMode = false;
            RefreshState();
        }
    }

    internal void RefreshState()
    {
        // When the current mode is one of the three values, exactly one flag becomes true; any
        // other value leaves all three false.
        AiAutomationMode currentMode = ArcGisMcpAutomationModeSettings.Current;
        AutoStartCaption = McpServerButtonText.ForAutoStartCaption(McpServerButtonText.IsAutoStartEnabled());
        IsReadOnlySelected = currentMode == AiAutomationMode.ReadOnly;
        IsAssistedSelected = currentMode == AiAutomationMode.Assisted;
        IsFullAccessSelected = currentMode == AiAutomationMode.FullAccess;

        // The auto-start toggle uses the same gate as the mode commands, so it is also blocked
        // during a mode change or when the controller reports it cannot select.
        bool canSelect = !_isSelectingMode && McpAutomationModeController.CanSelect;
        _toggleAutoStartCommand.SetCanExecute(canSelect);
        _selectReadOnlyCommand.SetCanExecute(canSelect);
        _selectAssistedCommand.SetCanExecute(canSelect);
        _selectFullAccessCommand.SetCanExecute(canSelect);
    }
}

/// <summary>
/// ICommand that runs an async delegate; its enabled state is pushed in from outside through
/// SetCanExecute instead of being computed.
/// </summary>
internal sealed class McpMenuCommand : ICommand
{
    private readonly Func<Task> _executeAsync;
    /// <summary>
    /// Starts enabled, so the command can run until the first SetCanExecute call says otherwise.
    /// </summary>
    private bool _canExecute = true;

    public McpMenuCommand(Func<Task> executeAsync)
    {
        _executeAsync = executeAsync ?? throw new ArgumentNullException(nameof(executeAsync));
    }

    public event EventHandler? CanExecuteChanged;

    public bool CanExecute(object? parameter) => _canExecute;

    /// <summary>
    /// Declared async void because ICommand.Execute returns void, so the caller cannot await the
    /// delegate's task.
    /// </summary>
    public async void Execute(object? parameter)
    {
        if (!CanExecute(parameter))
            return;

        await _executeAsync();
    }

    /// <summary>
    /// Raises CanExecuteChanged only on a real change, so bound controls re-query once per
    /// transition.
    /// </summary>
    public void SetCanExecute(bool canExecute)
    {
        if (_canExecute == canExecute)
            return;

        _canExecute = canExecute;
        CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
