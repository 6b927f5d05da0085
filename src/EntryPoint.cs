/*
 * Sets up the plugin when it loads. On first run it only creates the override folder with a
 * default template, then stops. Otherwise it injects the MeltdownReactor type and applies Harmony
 * patches. It then fills a static table of reactor overrides from every JSON file under the
 * folder, and keeps that table updated as the files are edited.
 */
using BepInEx;
using BepInEx.Unity.IL2CPP;
using GTFO.API.Utilities;
using HarmonyLib;
using Il2CppInterop.Runtime.Injection;
using MeltdownReactor.Json;
using MeltdownReactor.ReactorData;
using System.Collections.Generic;
using System.IO;

namespace MeltdownReactor;

[BepInPlugin(GUID, PLUGIN_NAME, VERSION)]
[BepInDependency("dev.gtfomodding.gtfo-api")]
[BepInDependency("com.dak.MTFO")]
[BepInDependency("MTFO.Extension.PartialBlocks", BepInDependency.DependencyFlags.SoftDependency)]
public class EntryPoint : BasePlugin
{
    public const string PLUGIN_NAME = "MeltdownReactor";
    public const string AUTHOR = "Dalnenex";
    public const string GUID = "Dalnenex.MeltdownReactor";
    public const string VERSION = "2.1.4";

    public static string REACTOR_OVERRIDE_DATA_PATH = Path.Combine(MTFOUtil.CustomPath, "MeltdownReactor");

    /// <summary>
    /// Keyed by ObjectiveDataID, with one entry per ID; when two files share an ID, the first file
    /// read keeps the slot.
    /// </summary>
    public static readonly Dictionary<uint, ReactorOverrideData> ReactorOverrideDatas = new();

    private Harmony? m_Harmony;

    private LiveEditListener? listener;

    public override void Load()
    {
        MeltdownReactorLogger.Debug($"This plugin is dev-ed based on {GUID}, which is only used in rundowns Dalnenex.Modulation and Dalnenex.Paradigm");
        MeltdownReactorLogger.Debug("All credits belong to Dalnenex.");
        if (!Directory.Exists(REACTOR_OVERRIDE_DATA_PATH)) {
            Directory.CreateDirectory(REACTOR_OVERRIDE_DATA_PATH);
            var temp = File.CreateText(Path.Combine(REACTOR_OVERRIDE_DATA_PATH, "Template.json"));
            temp.WriteLine(JSON.Serialize(new ReactorOverrideData()));
            temp.Flush();
            temp.Close();
            // Returning here skips type injection, patching and loading, so nothing else happens
            // until a later start finds the folder present.
            return;
        }
        ClassInjector.RegisterTypeInIl2Cpp<MeltdownReactor>();
        m_Harmony = new Harmony(GUID);
        m_Harmony.PatchAll();
        // AllDirectories also loads files in nested subfolders, and enumeration order decides
        // which of two duplicates is kept.
        foreach (var file in Directory.EnumerateFiles(REACTOR_OVERRIDE_DATA_PATH, "*.json", SearchOption.AllDirectories)) {
            JSON.Load(file, out ReactorOverrideData data);
            if (ReactorOverrideDatas.ContainsKey(data.ObjectiveDataID)) {
                MeltdownReactorLogger.Error($"Duplicate ObjectiveDataID {data.ObjectiveDataID}"); 
                continue;
            }
            ReactorOverrideDatas.Add(data.ObjectiveDataID, data);
        }
        listener = LiveEdit.CreateListener(REACTOR_OVERRIDE_DATA_PATH, "*.json", true);
        listener.FileChanged += (e) => {
            MeltdownReactorLogger.Warning($"LiveEdit File Changed: {e.FullPath}.");
            LiveEdit.TryReadFileContent(e.FullPath, (content) => {
                var data = JSON.Deserialize<ReactorOverrideData>(content);
                // An edit may only replace an entry whose ID was loaded at start, so an ID cannot
                // be added or renamed while running.
                if (!ReactorOverrideDatas.ContainsKey(data.ObjectiveDataID)) {
                    MeltdownReactorLogger.Error("Changing ObjectiveDataID is not allowed, will not update.");
                    return;
                }
                // The entry is swapped for the newly deserialized object rather than edited in
                // place.
                ReactorOverrideDatas[data.ObjectiveDataID] = data;
                MeltdownReactorLogger.Warning($"Updated override data with ObjectiveDataID {data.ObjectiveDataID}");
            });
        };
    }
}
