/*
 * Saves risk results through AssetService and writes inspection and condition rows directly
 * through CyneTraDbContext, then reads both back through AssetService, which shows that they share
 * the project's database file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyneTra.Core.Risk;
using CyneTra.Core.Survey;
using CyneTra.EntityFrameworkCore;
using Xunit;

namespace CyneTra.Application.Tests;

public class ProjectDatabaseTests
{
    [Fact]
    public void RiskInspectionAndConditionRowsAreKeptInTheProjectDatabase()
    {
        using var fixture = new ProjectFixture();
        var assets = fixture.Assets;

        var first = new RiskResult { AssetId = "P-1", RiskScore = 12.5f, COF3 = 2f, COF30 = 9f };
        Assert.True(assets.SaveRiskResultToDB(new List<RiskResult> { first, new RiskResult { AssetId = "P-2", RiskScore = 3f } }), string.Join("; ", fixture.Messages.Select(m => m.Description)));
        // Each save replaces the stored run.
        Assert.True(assets.SaveRiskResultToDB(new List<RiskResult> { new RiskResult { AssetId = "P-3", RiskScore = 7f, COF3 = 1.5f } }));
        // A save that fails keeps the stored run.
        Assert.False(assets.SaveRiskResultToDB(null));

        // The context is opened on the same connection string that the project service builds, so
        // these rows are what GetInspectionData and GetConditionData read.
        using (var db = new CyneTraDbContext(fixture.Project.GetProjectDBConnectionString()))
        {
            db.Inspections.Add(new Inspection { InspectionID = 41, PipeID = "P-3", Date = new DateTime(2024, 5, 2), TotalScore = 18 });
            db.Conditions.Add(new Condition { ConditionID = 1, InspectionID = 41, Distance = 3.5, PACP_Code = "FL" });
            db.Conditions.Add(new Condition { ConditionID = 2, InspectionID = 41, Distance = 7.25, PACP_Code = "RFJ" });
            db.SaveChanges();
        }
        // The database lives at Site\CyneTraDB.db under the fixture folder.
        Assert.True(File.Exists(Path.Combine(fixture.Folder, "Site", "CyneTraDB.db")));

        var risks = assets.GetOldRiskResults();
        // One row, P-3, because the second save replaced the first run and the null save changed
        // nothing.
        var risk = Assert.Single(risks);
        Assert.Equal("P-3", risk.AssetId);
        Assert.Equal(7f, risk.RiskScore);
        Assert.Equal(1.5f, risk.COF3);

        var inspection = Assert.Single(assets.GetInspectionData());
        Assert.Equal("P-3", inspection.PipeID);
        Assert.Equal(18, inspection.TotalScore);
        // Ordering by Distance, 3.5 before 7.25, fixes the expected code order.
        Assert.Equal(new[] { "FL", "RFJ" }, assets.GetConditionData().Where(c => c.InspectionID == 41).OrderBy(c => c.Distance).Select(c => c.PACP_Code));
    }
}
