/*
 * Opens the fixture's project and checks the key, folder, location, database string and file lock
 * it derives, and when ContextRevision moves.
 */
using System;
using System.IO;
using Xunit;

namespace CyneTra.Application.Tests;

public class ProjectServiceTests
{
    [Fact]
    public void OpeningAProjectSetsKeyFolderDatabaseAndLock()
    {
        using var fixture = new ProjectFixture();
        var project = fixture.Project;
        Assert.Same(project, ProjectService.GetInstance());
        long revision = project.ContextRevision;

        // A backup copy's folder points at the project's own folder.
        project.SetProjectPath(fixture.Folder + "\\.backups\\Site");
        // Setting a path does not bump ContextRevision.
        Assert.Equal(revision, project.ContextRevision);

        string folder = project.GetProjectFolder();
        // The backup path resolves to the Site folder directly under the fixture folder.
        Assert.Equal(fixture.Folder + "\\Site", folder);
        Assert.True(Directory.Exists(folder));
        Assert.Equal(fixture.Key, project.GetProjectKey());
        Assert.Equal(fixture.Folder, project.GetProjectLocation());
        Assert.EndsWith("\\CyneTraDB.db;", project.GetProjectDBConnectionString());

        string file = fixture.Key;
        Assert.True(Locker.LockFileForEditing(file));
        Assert.Equal(Environment.UserName, Locker.GetLockingUser(file));
        Locker.UnlockFile(file);
        // Once the file is unlocked, no locking user is reported.
        Assert.Null(Locker.GetLockingUser(file));

        project.SetProjectKey(Path.Combine(fixture.Folder, "Other.aprx"));
        // Switching the key to another .aprx raises ContextRevision and clears ProjectFilePath.
        Assert.True(project.ContextRevision > revision);
        Assert.Null(project.ProjectFilePath);
    }
}
