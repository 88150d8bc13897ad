/*
 * Holds the settings for one flushing zone: identification, an optional saved selection, the
 * hydrant operation method, and flush constraint limits, all described by attributes for display
 * in a property grid. It also owns an ordered list of sequences that starts out null. AddSequence
 * and InsertSequence create the list when needed and then renumber each Order to its 1-based
 * position. Changing Sequences directly skips that renumbering unless SetSequenceOrder is called
 * afterwards. GetSequenceOrder finds a sequence's position by name.
 */
using System.ComponentModel;
using System.Collections.Generic;

namespace CyneTra.Core.UDF;

public class UDFZoneInfo
{
    [Category("(ID)")]
    [ReadOnly(true)]
    [DisplayName("Name")]
    public string Name { get; set; }

    [Category("(ID)")]
    public string Description { get; set; }

    /// <summary>
    /// Selection Name of Flushing Zone.
    /// </summary>
    [Category("Flush Area")]
    [DisplayName("Saved Selection")]
    [Description("Optional saved selection to define the flush zone.")]
    public string SavedSelection { get; set; }

    /// <summary>
    /// System valves that stay closed in the flush zone (SystemValve1:SystemValve2:...).
    /// </summary>
    [Category("Flush Area")]
    [DisplayName("Closed Valves")]
    [Description("System valves stay closed in the flush zone.")]
    [Browsable(false)]
    public string ClosedZoneValves { get; set; }

    /// <summary>
    /// Appending renumbers the whole list, so with two sequences already present the new one gets
    /// Order 3.
    /// </summary>
    public void AddSequence(UDFSequenceInfo pSeq)
    {
        if (Sequences == null)
            Sequences = new List<UDFSequenceInfo>();

        Sequences.Add(pSeq);

        SetSequenceOrder();
    }

    /// <summary>
    /// nIndex must lie between 0 and Count, otherwise List.Insert throws. Inserting at 0 moves the
    /// existing Orders 1 and 2 to 2 and 3, and the new sequence gets 1.
    /// </summary>
    public void InsertSequence(int nIndex, UDFSequenceInfo pSeq)
    {
        if (Sequences == null)
            Sequences = new List<UDFSequenceInfo>();

        Sequences.Insert(nIndex, pSeq);

        SetSequenceOrder();
    }

    /// <summary>
    /// Automatically Set every Sequences order up to its Zone.
    /// </summary>
    public void SetSequenceOrder()
    {
        if (Sequences == null)
            return;

        int nTotal = Sequences.Count;
        if (nTotal < 1)
            return;

        for (int i = 0; i < nTotal; i++)
        {
            // Order is 1-based and follows list position, not the order in which sequences were
            // added.
            Sequences[i].Order = i + 1;
        }
    }

    /// <summary>
    /// Returns the 1-based position of the first sequence whose Name equals sSeq, using an ordinal,
    /// case-sensitive comparison. It returns 0 when Sequences is null or empty.
    /// </summary>
    public int GetSequenceOrder(string sSeq)
    {
        int ni = 0;

        if (Sequences != null)
        {
            int nCount = Sequences.Count;

            bool bFound = false;

            for (int i = 0; i < nCount; i++)
            {
                // ni is set before the comparison so that it already holds i + 1 when the loop
                // breaks on a match.
                ni = i + 1;

                string s = Sequences[i].Name;

                if (sSeq == s)
                {
                    bFound = true;
                    break;
                }
            }

            // A missing name yields the count, for example 3 with three sequences, which is the
            // same result as a match on the last one.
            if (!bFound)
                ni = nCount;
        }

        return ni;
    }

    [Category("Hydrant Operation")]
    [DisplayName("Hydrant Operation Method")]
    [Description("Operate the flushing hydrant based on the nozzle size (with emitter coefficient assigned) or the target flow.")]
    [TypeConverter(typeof(HydrantOperationMethodConverter))]
    public HydrantOperationMethod HydrantOperationMethod { get; set; } = HydrantOperationMethod.NozzleSize;


    [Category("Flush Constraints")]
    [DisplayName("Minimum Velocity")]
    [Description("Minimum flush velocity required. (ft/s or m/s)")]
    public double MinVel { get; set; } = 3.0;

    [Category("Flush Constraints")]
    [DisplayName("Maximum/Target Velocity")]
    [Description("Maximum velocity allowed for the system. (ft/s or m/s)")]
    public double MaxSysVel { get; set; } = 7.0;

    [Category("Flush Constraints")]
    [DisplayName("Maximum Volume")]
    [Description("Maximum flush volume allowed. (ft3 or m3)")]
    public double MaxVol { get; set; } = 10;


    [Category("Flush Constraints")]
    [DisplayName("Maximum Length")]
    [Description("Maximum flush pipe length allowed. (ft or m)")]
    public double MaxLen { get; set; } = 3000;

    [Category("Flush Constraints")]
    [DisplayName("Minimum Residual Pressure")]
    [Description("Minimum residual pressure required of the flushing hydrant. (psi or m)")]
    public double MinResPress { get; set; } = 20;

    [Category("Flush Constraints")]
    [DisplayName("Minimum System Pressure")]
    [Description("Minimum pressure required for the system. (psi or m)")]
    public double MinSysPress { get; set; } = 20;

    [Category("Flush Constraints")]
    [DisplayName("Minimum Shear Stress")]
    [Description("Minimum shear stress required to clean the flushing pipes.")]
    public double MinShearStress { get; set; } = 0.5;

    /// <summary>
    /// Starts as null and is created only by AddSequence or InsertSequence, so code that reads it
    /// directly must handle null.
    /// </summary>
    [Browsable(false)]
    public List<UDFSequenceInfo> Sequences { get; set; } = null;
}
