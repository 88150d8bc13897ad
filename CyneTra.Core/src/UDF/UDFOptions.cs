namespace CyneTra.Core.UDF;

/// <summary>
/// Where the flushing hydrants or valves come from. LayerAttibute is another name of Layer (their own
/// layer and ID field); Layer stays first, so it is the name Mono's ToString prints.
/// </summary>
public enum UDFHydrantDatasource { Layer, LayerAttibute = Layer, SavedSelection = 2, HydraulicModelAttribute, DigitalTwin }

public enum UDFValveDatasource { Layer, LayerAttibute = Layer }

/// <summary>The pipe result a flushing map label shows.</summary>
public enum PipeLabelField { Velocity, Flow }

/// <summary>
/// Settings of unidirectional flushing: the hydrant, valve and catch basin sources (layer or
/// saved selection, ID field, where clause, search distance), the default hydrant coefficients,
/// the labels and colours of the flushing map, and the flush book title.
/// </summary>
public class UDFOptions
{
    public UDFHydrantDatasource HydrantDatasource { get; set; } = UDFHydrantDatasource.Layer;
    public string HydrantLayer { get; set; }
    public string HydrantSelection { get; set; }
    public string HydrantIDFld { get; set; }
    public string HydrantWhereClause { get; set; }
    public double HydrantDistance { get; set; } = 50;
    public bool OverwritePipeID { get; set; }

    public UDFValveDatasource ValveDatasource { get; set; } = UDFValveDatasource.Layer;
    public string ValveLayer { get; set; }
    public string ValveSelection { get; set; }
    public string ValveIDFld { get; set; }
    public string ValveWhereClause { get; set; }
    public double ValveDistance { get; set; } = 5;

    public string CatchbasinLayer { get; set; }
    public double CatchbasinDistance { get; set; } = 50;

    public float DefaultEmitterCoeff { get; set; } = 100;
    public double OrificeFlowCoeff { get; set; } = 0.9;

    public bool LabelHydrant { get; set; }
    public HydrantLabelField LabelHydrantFld { get; set; } = HydrantLabelField.ID;
    public bool LabelPipe { get; set; }
    public PipeLabelField LabelPipeFld { get; set; } = PipeLabelField.Velocity;
    public bool LabelValveID { get; set; }

    /// <summary>Colours (ARGB) of the sequence being flushed and of the sequences already flushed.</summary>
    public int FlushingSeqColor { get; set; } = unchecked((int)0xFF0000FF);
    public int FlushedSeqColor { get; set; } = unchecked((int)0xFF00A000);

    public string FlushBookTitle { get; set; } = "Unidirectional Flushing";
}
