/*
 * Checks that asking for meter service areas without a licence publishes the licence message on
 * the event aggregator and opens no Thiessen polygon form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using Xunit;

namespace CyneTra.AssetModule.Tests;

/// <summary>The meter service area (Thiessen polygon) tool, behind its licence check.</summary>
[Collection("Risk")]
public class ServiceAreaTests
{
    [Fact]
    public void CreatingMeterServiceAreasIsRefusedWithoutALicence()
    {
        // Starts the host only if no earlier test has already started it.
        if (AssetService.GetInstance() == null) TestBootstrapper.Start();
        AssetService.GetInstance().AssetRegInfo = new AssetRegInfo { AssetDataPath = Path.Combine(Path.GetTempPath(), "cynetra-area-" + Guid.NewGuid().ToString("N")), AssetCategory = AssetCategory.Water };
        var messages = new List<string>();
        var events = (Prism.Events.IEventAggregator)BaseService.Container.Resolve(typeof(Prism.Events.IEventAggregator), null);
        // The lock guards the list because messages can be published from another thread.
        events.GetEvent<Core.Events.OnMsgEvent>().Subscribe(m => { lock (messages) messages.Add(m.Description); });

        ToolUtl.CreateServiceArea();

        Assert.Contains("It requires an AquaTwin Water license to run this tool.", messages);
        Assert.DoesNotContain(System.Windows.Forms.Application.OpenForms.Cast<Form>(), f => f is frmCreateThiessenPolygons);
    }
}
