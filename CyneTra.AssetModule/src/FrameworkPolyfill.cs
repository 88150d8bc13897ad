/// <summary>
/// A WinForms member the module calls that .NET Framework 4.8 lacks (a static extension member);
/// the other framework members come from the shared Polyfills.cs.
/// </summary>
internal static class FrameworkPolyfill
{
    extension(System.Windows.Forms.FolderBrowserDialog dialog)
    {
        /// <summary>
        /// Whether the description is the dialog's title. The .NET Framework dialog has no such
        /// option and always shows the description inside the dialog, so the value is only kept.
        /// </summary>
        public bool UseDescriptionForTitle
        {
            get => UseDescriptionForTitleValues.TryGetValue(dialog, out var value) && (bool)value;
            set { UseDescriptionForTitleValues.Remove(dialog); UseDescriptionForTitleValues.Add(dialog, value); }
        }
    }

    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<System.Windows.Forms.FolderBrowserDialog, object> UseDescriptionForTitleValues = new();
}
