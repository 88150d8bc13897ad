/*
 * Holds only plain get/set properties with no logic, so every value comes from the caller. Because
 * the columns are matched by position, the order of declarations fixes which column each value
 * lands in. Renaming a property does not move its column, but inserting, removing or reordering
 * one shifts every later column.
 */
namespace CyneTra.Core.ML;

/// <summary>
/// One asset row of the failure prediction model's input, in the column order the ML tool's
/// ModelInput reads from model.csv (properties are written in declaration order): twenty numeric
/// and twenty text features.
/// </summary>
public class MLModelInput
{
    /// <summary>
    /// ID and AssetId are the only text columns before the features, and they and the three columns
    /// after them keep their positions ahead of Feature1.
    /// </summary>
    public string ID { get; set; }
    public string AssetId { get; set; }
    public float InstallYear { get; set; }
    /// <summary>
    /// Label is the single bool column. Under the usual ML.NET convention a column named Label is
    /// the one a binary classifier learns to predict, so a row carries its true/false outcome next
    /// to its features.
    /// </summary>
    public bool Label { get; set; }
    public float AssetAge { get; set; }
    public float Feature1 { get; set; }
    public float Feature2 { get; set; }
    public float Feature3 { get; set; }
    public float Feature4 { get; set; }
    public float Feature5 { get; set; }
    public float Feature6 { get; set; }
    public float Feature7 { get; set; }
    public float Feature8 { get; set; }
    public float Feature9 { get; set; }
    public float Feature10 { get; set; }
    public float Feature11 { get; set; }
    public float Feature12 { get; set; }
    public float Feature13 { get; set; }
    public float Feature14 { get; set; }
    public float Feature15 { get; set; }
    public float Feature16 { get; set; }
    public float Feature17 { get; set; }
    public float Feature18 { get; set; }
    public float Feature19 { get; set; }
    public float Feature20 { get; set; }
    /// <summary>
    /// From Feature21 on, the type changes from float to string. Feature1 to Feature20 must stay
    /// numeric and Feature21 to Feature40 text, or the row no longer lines up with the model's
    /// numeric and text split.
    /// </summary>
    public string Feature21 { get; set; }
    public string Feature22 { get; set; }
    public string Feature23 { get; set; }
    public string Feature24 { get; set; }
    public string Feature25 { get; set; }
    public string Feature26 { get; set; }
    public string Feature27 { get; set; }
    public string Feature28 { get; set; }
    public string Feature29 { get; set; }
    public string Feature30 { get; set; }
    public string Feature31 { get; set; }
    public string Feature32 { get; set; }
    public string Feature33 { get; set; }
    public string Feature34 { get; set; }
    public string Feature35 { get; set; }
    public string Feature36 { get; set; }
    public string Feature37 { get; set; }
    public string Feature38 { get; set; }
    public string Feature39 { get; set; }
    public string Feature40 { get; set; }
}
