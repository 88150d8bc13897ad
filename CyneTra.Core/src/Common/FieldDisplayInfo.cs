namespace CyneTra.Core;

/// <summary>How one field shows in a table or report: its caption, category, visibility and decimals.</summary>
public class FieldDisplayInfo
{
    public string Name { get; set; }
    public string Caption { get; set; }
    public bool Visible { get; set; } = true;
    public string Category { get; set; }
    public int DecimalPlaces { get; set; } = 2;

    public FieldDisplayInfo()
    {
    }

    public FieldDisplayInfo(string sName, string sCaption, bool bVisible, string sCategory)
    {
        Name = sName;
        Caption = sCaption;
        Visible = bVisible;
        Category = sCategory;
    }
}
