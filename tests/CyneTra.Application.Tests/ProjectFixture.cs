using System;
using System.Collections.Generic;
using System.IO;
using CyneTra.Core.Events;
using CyneTra.Core.Info;
using Prism.Events;
using Prism.Unity;
using Unity;
using Xunit;


namespace CyneTra.Application.Tests;

/// <summary>A project folder of its own, opened the way the add-in opens one (key and folder).</summary>
public sealed class ProjectFixture : IDisposable
{
    public string Folder { get; }
    public string Key { get; }
    public ProjectService Project { get; }
    public AssetService Assets { get; }
    /// <summary>The messages the services showed.</summary>
    public List<MsgInfo> Messages { get; } = new List<MsgInfo>();

    public ProjectFixture()
    {
        Folder = Path.Combine(Path.GetTempPath(), "cynetra-app-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Folder);
        Key = Path.Combine(Folder, "Site.aprx");

        // The services as the service module registers them.
        var container = new UnityContainer();
        container.RegisterSingleton<IEventAggregator, EventAggregator>();
        new ServiceModule().RegisterTypes(new UnityContainerExtension(container));
        container.Resolve<IEventAggregator>().GetEvent<OnMsgEvent>().Subscribe(m => Messages.Add(m));
        Project = ProjectService.GetInstance();
        Project.SetProjectKey(Key);
        Project.SetProjectPath(Folder + "\\Site");
        Assets = new AssetService(container.Resolve<IEventAggregator>());
    }

    public void Dispose()
    {
        Assets.Reset();
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}
