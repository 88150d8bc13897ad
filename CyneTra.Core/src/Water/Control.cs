using System;
using System.ComponentModel;
using System.Globalization;
using CyneTra.Core.Utl;
using Newtonsoft.Json;

namespace CyneTra.Core.Water;

/// <summary>
/// A simple control of the water model: the link it sets (AssetId) and to what (Setting: 0 closed,
/// 1 open, any other value a setting), and when: the level of a node falling below or rising
/// above NodeSetting, or a time (Time, in seconds) since the start or of the day.
/// </summary>
public class Control
{
    public virtual Guid UID { get; set; } = Guid.NewGuid();

    [DisplayName("Link ID")]
    public string AssetId { get; set; }

    public bool Enable { get; set; } = true;

    public ControlType ControlType { get; set; }

    public float Setting { get; set; }

    [DisplayName("Node ID")]
    public string NodeId { get; set; }

    public float NodeSetting { get; set; }

    /// <summary>Seconds from the start (Timer) or after midnight (TimeOfDay).</summary>
    public int Time { get; set; }

    /// <summary>The comment written on the line before the control's statement.</summary>
    public string Comments { get; set; }

    [JsonIgnore]
    public string LinkDescription { get; set; }

    [JsonIgnore]
    public string NodeDescription { get; set; }

    [JsonIgnore]
    public string Hours => ModelUtl.GetTime(Time, true);

    [JsonIgnore]
    public string Statement => GetStatement();

    /// <summary>The control as a line of the [CONTROLS] section; empty when it is disabled or names no link.</summary>
    public string GetStatement()
    {
        if (!Enable || string.IsNullOrEmpty(AssetId)) return "";
        string sStatus = Setting == 0 ? "CLOSED" : Setting == 1 ? "OPEN" : Setting.ToString(CultureInfo.InvariantCulture);
        string sLine = "LINK " + AssetId + " " + sStatus + " ";
        switch (ControlType)
        {
            case ControlType.LowLevel:
                return sLine + "IF NODE " + NodeId + " BELOW " + NodeSetting.ToString(CultureInfo.InvariantCulture);
            case ControlType.HiLevel:
                return sLine + "IF NODE " + NodeId + " ABOVE " + NodeSetting.ToString(CultureInfo.InvariantCulture);
            case ControlType.Timer:
                return sLine + "AT TIME " + ModelUtl.GetTime(Time, true);
            default:
                return sLine + "AT CLOCKTIME " + ModelUtl.GetClockTime(Time);
        }
    }

    public override string ToString()
    {
        return GetStatement();
    }
}
