/*
 * Checks QueryInfo's in-memory filtering and ArcGIS where-clause text, InfoTable queries and
 * data-table export, rejection of a product key, and QueryList and CreateListClassification on
 * Inspection lists. Each test builds its own small data set, or takes pipes from
 * WaterModelTests.MakeModel, then asserts the selected IDs or values in order.
 */
using System.Collections.Generic;
using System.Linq;
using CyneTra.Core.Info;
using CyneTra.Core.Risk;
using CyneTra.Core.Survey;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using Xunit;

namespace CyneTra.Core.Tests;

public class QueryAndLicenceTests
{
    [Fact]
    public void AttributeQuery_SelectsThePipesAndRendersTheWhereClause()
    {
        // Value1 and Value2 are filled from user-style input: text for the comparison, a list for
        // Contains.
        QueryInfo q = new QueryInfo(5) { Field1 = "Diameter", Field2 = "AssetId", IsAnd = true };
        q.SetValue1FromUserInput(CompareFieldOperation.GreaterEqual, "8");
        q.SetValue2FromUserInput(CompareFieldOperation.Contains, new List<string> { "P1", "P3", "P5" });

        List<Pipe> pPipes = WaterModelTests.MakeModel().Pipes;
        // P5 is in the ID list but is not selected, so it must fail Diameter >= 8 while P1 and P3
        // pass both conditions.
        Assert.Equal(new[] { "P1", "P3" }, pPipes.Where(p => q.InMemoryPredicateEvaluator(p)).Select(p => p.AssetId));
        Assert.Equal("Diameter>=8 and AssetId IN ('P1','P3','P5')", q.GetArcGISWhereClause());

        q.IsAnd = false;
        q.QueryExpression = null;
        // With or, every pipe passes, so P2 and P4 must meet the diameter test even though they
        // are outside the ID list.
        Assert.Equal(new[] { "P1", "P2", "P3", "P4", "P5" }, pPipes.Where(p => q.InMemoryPredicateEvaluator(p)).Select(p => p.AssetId));
        Assert.Equal("Diameter>=8 or AssetId IN ('P1','P3','P5')", q.GetArcGISWhereClause());
    }

    [Fact]
    public void AttributeTableQuery_OrdersTextAndSkipsBlankDates()
    {
        var pTable = new InfoTable
        {
            TableInfo = new TableInfo { Fields = new List<FieldInfo> { new FieldInfo { Name = "BUILT", DataType = FieldDataType.DateTime } } },
            ElmInfos = new Dictionary<string, ElementInfo>
            {
                ["P1"] = new ElementInfo { ElmInfo = new Dictionary<string, object> { ["ZONE"] = "B", ["BUILT"] = new System.DateTime(2020, 1, 1) } },
                ["P2"] = new ElementInfo { ElmInfo = new Dictionary<string, object> { ["ZONE"] = "A", ["BUILT"] = System.DBNull.Value } },
            }
        };
        // ZONE has no column in TableInfo, and the comparison is on text: "B" is greater than "A",
        // so only P1 qualifies and P2's equal "A" does not.
        QueryInfo q = new QueryInfo(5) { Field1 = "ZONE" };
        q.SetValue1FromUserInput(CompareFieldOperation.Greater, "A");
        Assert.Equal(new[] { "P1" }, pTable.GetQueryIDList(q));

        q = new QueryInfo(5) { Field1 = "BUILT" };
        // The text is parsed as a date because BUILT is typed DateTime; P2's DBNull is skipped
        // rather than failing the query.
        q.SetValue1FromUserInput(CompareFieldOperation.Greater, "01/01/2010");
        Assert.Equal(new[] { "P1" }, pTable.GetQueryIDList(q));
    }

    [Fact]
    public void AttributeTable_KeepsEveryRecordWhenOneHoldsAnAttributeWithoutAColumn()
    {
        var pTable = new InfoTable
        {
            TableInfo = new TableInfo { Fields = new List<FieldInfo> { new FieldInfo { Name = "DIAM", DataType = FieldDataType.Double } } },
            ElmInfos = new Dictionary<string, ElementInfo>
            {
                ["P1"] = new ElementInfo { ElmInfo = new Dictionary<string, object> { ["DIAM"] = "150", ["OLD"] = "x" } },
                ["P2"] = new ElementInfo { ElmInfo = new Dictionary<string, object> { ["DIAM"] = "200" } },
            }
        };
        // P1's extra OLD attribute has no column, yet both rows appear; DIAM text becomes double
        // per its field type, and the ID column holds the dictionary key.
        Assert.Equal(new object[] { "P1", 150d, "P2", 200d }, pTable.GetDataTable().Rows.Cast<System.Data.DataRow>().SelectMany(r => new[] { r["ID"], r["DIAM"] }));
    }

    [Fact]
    public void LicenceKey_IsRefused()
    {
        AppInfo pInfo = new AppInfo();
        // A well-formed-looking key is refused, and afterwards no water key is stored and the
        // water product stays invalid.
        Assert.False(pInfo.ValidateWaterProductKey("AAAAA-BBBBB-CCCCC-DDDDD"));
        Assert.False(pInfo.WaterIsValid);
        Assert.Null(pInfo.WaterProductKey);
        Assert.False(pInfo.ProductValid(CyneTra.Core.License.ProductType.Water));
    }

    [Fact]
    public void QueryList_ComparesDoesNotContainAndQuickScoreOnTheirTextValues()
    {
        List<Inspection> pList = new List<Inspection> { new Inspection { Material = "PVC", QuickScore = "5A43" }, new Inspection { Material = "DI", QuickScore = "4300" } };
        QueryInfo q = new QueryInfo(5) { Field1 = "Material" };
        // DoesNotContain with the list removes the PVC inspection and keeps DI.
        q.SetValue1FromUserInput(CompareFieldOperation.DoesNotContain, new List<string> { "PVC" });
        Assert.Equal(new[] { "DI" }, pList.QueryList(q).Select(p => p.Material));

        q = new QueryInfo(5) { Field1 = "QuickScore" };
        // QuickScore is compared as text character by character: "5A43" beats "4B00" on its first
        // character, while "4300" loses because '3' sorts before 'B'.
        q.SetValue1FromUserInput(CompareFieldOperation.Greater, "4B00");
        Assert.Equal(new[] { "PVC" }, pList.QueryList(q).Select(p => p.Material));
    }

    [Fact]
    public void CreateListClassification_GivesEachTextValueOneClass()
    {
        COFItemInfo pInfo = new COFItemInfo();
        List<Inspection> pList = new List<Inspection> { new Inspection { Material = "PVC" }, new Inspection { Material = "DI" }, new Inspection { Material = "PVC" } };
        // The duplicate PVC collapses into one class, and classes keep the order in which each
        // value first appears.
        Assert.True(pList.CreateListClassification(pInfo, 3, "Material"));
        Assert.Equal(new[] { "PVC", "DI" }, pInfo.Classes.Select(c => c.Class));
    }
}
