/*
 * Holds one junction's demand data as a flat object that is copied to and from Junction by
 * reflection, using a fixed list of property names. The constructor fills it from a junction.
 * ConvertDemand goes through a temporary Junction and back, so it reuses the junction's own
 * conversion logic.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CyneTra.Core.Water;

/// <summary>
/// The demands of one junction (up to ten demand and pattern pairs and the demand categories), as
/// the demand alternative saves and reads them.
/// </summary>
public class Demand
{
    /// <summary>
    /// The list holds twenty-two names: BaseDemandName, Category, then Demand1 and Pattern1 through
    /// Demand10 and Pattern10. AssetId is not in the list, so Copy never moves it.
    /// </summary>
    private static readonly string[] m_pFields = new[] { "BaseDemandName", "Category" }
        .Concat(Enumerable.Range(1, 10).SelectMany(i => new[] { "Demand" + i, "Pattern" + i })).ToArray();

    public string AssetId { get; set; }
    public string BaseDemandName { get; set; }
    public List<Category> Category { get; set; }
    public float Demand1 { get; set; }
    public string Pattern1 { get; set; }
    public float Demand2 { get; set; }
    public string Pattern2 { get; set; }
    public float Demand3 { get; set; }
    public string Pattern3 { get; set; }
    public float Demand4 { get; set; }
    public string Pattern4 { get; set; }
    public float Demand5 { get; set; }
    public string Pattern5 { get; set; }
    public float Demand6 { get; set; }
    public string Pattern6 { get; set; }
    public float Demand7 { get; set; }
    public string Pattern7 { get; set; }
    public float Demand8 { get; set; }
    public string Pattern8 { get; set; }
    public float Demand9 { get; set; }
    public string Pattern9 { get; set; }
    public float Demand10 { get; set; }
    public string Pattern10 { get; set; }

    public Demand()
    {
    }

    public Demand(Junction pJunction)
    {
        AssetId = pJunction.AssetId;
        Copy(pJunction, this);
    }

    /// <summary>Moves the demand categories into the demand slots, as Junction.ConvertDemand does.</summary>
    public void ConvertDemand()
    {
        // The temporary junction gets no AssetId. Only the listed fields pass through it and back,
        // so this object's AssetId stays as it is.
        Junction pJunction = new Junction();
        Copy(this, pJunction);
        pJunction.ConvertDemand();
        Copy(pJunction, this);
    }

    private static void Copy(object pFrom, object pTo)
    {
        foreach (string sName in m_pFields)
        {
            // Both types must expose a public property under each name with assignable types. If a
            // name is missing, pGet or pSet is null and the call throws.
            PropertyInfo pGet = pFrom.GetType().GetProperty(sName), pSet = pTo.GetType().GetProperty(sName);
            pSet.SetValue(pTo, pGet.GetValue(pFrom));
        }
    }
}
