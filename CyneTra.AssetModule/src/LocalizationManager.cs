namespace CyneTra.AssetModule
{
    /// <summary>
    /// The module's user-interface texts by key; a key with no text gives the key itself.
    /// </summary>
    public static class LocalizationManager
    {
        static readonly Dictionary<string, string> s_pTexts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["l_AssetModuleQueryUI_ValueList_Empty"] = "(No values)",
        };

        public static string GetString(string sKey)
        {
            return sKey != null && s_pTexts.TryGetValue(sKey, out string sText) ? sText : sKey;
        }
    }
}
