/*
 * Checks how the plug-in loads override files. A first run with no overrides writes a template
 * holding the default values and loads nothing. Files in subfolders are read too, and a later file
 * repeating an ObjectiveDataID is reported as an error and not added. Live edit replaces the data
 * for a known ID but refuses a new file with an unknown ID.
 */
using MeltdownReactor.Json;
using MeltdownReactor.ReactorData;

namespace MeltdownReactor.Tests;

public class LoadTests
{
    [Fact]
    public void FirstRunWritesTheTemplate()
    {
        var folder = Host.NewFolder();
        Host.Load();
        JSON.Load(Path.Combine(folder, "Template.json"), out ReactorOverrideData template);
        Assert.Equal(1, template.ReactorTerminal.TerminalPassword.PasswordPartCount);
        Assert.Empty(EntryPoint.ReactorOverrideDatas);
    }

    [Fact]
    public void LoadReadsSubfoldersAndSkipsDuplicateIds()
    {
        var folder = Host.NewFolder();
        Host.Write(Path.Combine(folder, "a.json"), new() { ObjectiveDataID = 11 });
        Host.Write(Path.Combine(folder, "sub", "b.json"), new() { ObjectiveDataID = 12 });
        Host.Write(Path.Combine(folder, "c.json"), new() { ObjectiveDataID = 11 });
        Host.Load();
        // Order() is used because dictionary key order is not guaranteed.
        Assert.Equal(new uint[] { 11, 12 }, EntryPoint.ReactorOverrideDatas.Keys.Order());
        Assert.Contains("[Error  :MeltdownReactor] MeltdownReactor >> Duplicate ObjectiveDataID 11", Host.Log);
    }

    [Fact]
    public void LiveEditReplacesKnownIdsAndRejectsUnknownOnes()
    {
        var folder = Host.NewFolder();
        var file = Path.Combine(folder, "a.json");
        Host.Write(file, new() { ObjectiveDataID = 21 });
        Host.Load();
        Host.Write(file, new() { ObjectiveDataID = 21, StartupOnDrop = true });
        // The edit is picked up in the background, so the test waits for the new value instead of
        // asserting at once.
        Host.WaitFor(() => EntryPoint.ReactorOverrideDatas[21].StartupOnDrop);
        Host.Write(Path.Combine(folder, "new.json"), new() { ObjectiveDataID = 22 });
        Host.WaitFor(() => Host.Log.Contains("Changing ObjectiveDataID is not allowed"));
        Assert.False(EntryPoint.ReactorOverrideDatas.ContainsKey(22));
    }
}
