using System.Collections.Generic;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.Risk;
using Xunit;

namespace CyneTra.AssetModule.Tests;

/// <summary>
/// Values that one part of the program saves under one name and another part reads under
/// another name stand for one value.
/// </summary>
public class EnumNameTests
{
    private sealed class Record { public double Value { get; set; } = 2; }

    [Fact]
    public void RiskGroupsSavedAsWeightedByLengthAreWeightedByLength()
    {
        // The grouping options form saves "Length" as ByLength.
        var group = new RiskGroupResult { RiskResults = new List<RiskResult> { new() { RiskScore = 4, Length = 30 }, new() { RiskScore = 8, Length = 10 } } };
        var info = new RiskGroupInfo { RiskNormMethod = GroupRiskNormMethod.ByLength, RiskGroupResults = new List<RiskGroupResult> { group } };
        info.GroupRisks();
        Assert.Equal(5, group.AvgRisk, 3);
    }

    [Fact]
    public void FieldCalculatorEqualsWritesTheValue()
    {
        // The calculate field form saves its first item "=" as index 0.
        var record = new Record();
        AssetModule.CalculateRecord(record, new CalculateFieldInfo { IsDouble = true, FieldOperation = 0, CalculateValue = 7.0 }, "Value");
        Assert.Equal(7, record.Value);
    }

    [Fact]
    public void PipeRehabCostDefaultsToCostPerSizeByLength()
    {
        var cost = new RehabCost { CostEach = 1000, CostPerSize = 5, CostPerLength = 40 };
        var option = (RehabCostOption)new AssetRegInfo().RehabCostCalculationMethod;
        Assert.Equal(5 * 8 * 10, AssetModule.GetRehabCost(cost, "", 8, 10, 0, option));
    }
}
