global using Xunit;
using HarmonyLib;
using MeltdownReactor.Json;
using MeltdownReactor.ReactorData;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MeltdownReactor.Tests;

/// <summary>
/// The loader's part: a fresh override folder, EntryPoint.Load as BepInEx calls it, and the console it logs to.
/// </summary>
internal static class Host
{
    private static readonly StringWriter s_console = new();
    private static readonly TextWriter s_synchronized = TextWriter.Synchronized(s_console);

    static Host() => Console.SetOut(s_synchronized);

    public static string Log
    {
        get { lock (s_synchronized) return s_console.ToString(); }
    }

    public static string NewFolder()
    {
        return EntryPoint.REACTOR_OVERRIDE_DATA_PATH = Path.Combine(Path.GetTempPath(), "meltdown-tests", Guid.NewGuid().ToString("N"), "MeltdownReactor");
    }

    public static void Write(string file, ReactorOverrideData data)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, JSON.Serialize(data));
    }

    /// <summary>Every Load patches again, so the patches of the previous one are taken off first.</summary>
    public static void Load()
    {
        new Harmony(EntryPoint.GUID).UnpatchAll(EntryPoint.GUID);
        EntryPoint.ReactorOverrideDatas.Clear();
        new EntryPoint().Load();
    }

    public static void WaitFor(Func<bool> condition)
    {
        for (var waited = 0; !condition() && waited < 10000; waited += 50) Thread.Sleep(50);
        Assert.True(condition());
    }
}
