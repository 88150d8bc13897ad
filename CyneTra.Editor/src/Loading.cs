/*
 * Holds a list of pollutant buildup entries for a property grid, edited through LoadingEditor.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;

namespace CyneTra.Editor.SWMM;

[Editor(typeof(LoadingEditor), typeof(UITypeEditor))]
public class Loading
{
    public List<LoadItem> Buildups { get; set; }

    public Loading()
    {
        Buildups = new List<LoadItem>();
    }

    /// <summary>
    /// Shows the entry count, or "None" when the list is null.
    /// </summary>
    public override string ToString()
    {
        if (Buildups == null) return "None";
        return Buildups.Count.ToString();
    }
}

public class LoadItem
{
    public string Pollut { get; set; }

    public double InitBuildup { get; set; }

}
