using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace CyneTra.Core.UDF;

/// <summary>
/// A flushing hydrant and its lateral: the pipe it hangs on, the lateral's length, diameter,
/// roughness and minor loss, the hydrant's elevation, location and emitter coefficient.
/// </summary>
public class UDFHydrant
{
    public string AssetId { get; set; }
    public string PipeID { get; set; }
    public double X { get; set; }
    public double Y { get; set; }
    public float Elevation { get; set; }
    public float Length { get; set; }
    public float Diameter { get; set; }
    public float Roughness { get; set; } = 130;
    public float MinorLoss { get; set; }
    public float EmitterCoeff { get; set; }

    public UDFHydrant()
    {
    }

    /// <summary>A hydrant with the given emitter coefficient and a 6 in, 10 ft lateral (150 mm, 3 m in SI units).</summary>
    public UDFHydrant(float rEmitterCoeff, bool bUSUnit = true)
    {
        EmitterCoeff = rEmitterCoeff;
        Diameter = bUSUnit ? 6 : 150;
        Length = bUSUnit ? 10 : 3;
    }
}

/// <summary>A pipe's flushing group and the highest velocity allowed in it.</summary>
public class UDFPipe
{
    public string AssetId { get; set; }
    public string Group { get; set; }
    public double MaxVel { get; set; }
}

/// <summary>The highest velocity allowed in the pipes of one pipe group.</summary>
public class UDFVelocityConstraint
{
    public string Group { get; set; }
    public double MaxVel { get; set; }
}

/// <summary>The project's flushing hydrants by ID and pipe limits; Dirty marks unsaved changes.</summary>
public class UDFAssetModelInfo
{
    public Dictionary<string, UDFHydrant> Hydrants { get; set; } = new Dictionary<string, UDFHydrant>();

    public List<UDFPipe> Pipes { get; set; } = new List<UDFPipe>();

    /// <summary>The pipe layer's field that holds each pipe's group.</summary>
    public string PipeGroupField { get; set; }

    public List<UDFVelocityConstraint> VelocityConstraints { get; set; } = new List<UDFVelocityConstraint>();

    [JsonIgnore]
    public bool Dirty { get; set; }

    public List<UDFHydrant> GetHydrantList()
    {
        return Hydrants == null ? new List<UDFHydrant>() : Hydrants.Values.ToList();
    }

    /// <summary>The pipes by asset ID; a later entry for the same ID wins.</summary>
    public Dictionary<string, UDFPipe> GetPipeDictionary()
    {
        var dict = new Dictionary<string, UDFPipe>();
        if (Pipes == null) return dict;
        foreach (var pipe in Pipes)
        {
            if (pipe?.AssetId != null) dict[pipe.AssetId] = pipe;
        }
        return dict;
    }

    /// <summary>The velocity constraints by group; a later entry for the same group wins.</summary>
    public Dictionary<string, UDFVelocityConstraint> GetGroupDictionary()
    {
        var dict = new Dictionary<string, UDFVelocityConstraint>();
        if (VelocityConstraints == null) return dict;
        foreach (var constraint in VelocityConstraints)
        {
            if (constraint?.Group != null) dict[constraint.Group] = constraint;
        }
        return dict;
    }
}
