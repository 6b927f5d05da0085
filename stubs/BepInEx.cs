// Stand-in for the BepInEx mod loader (IL2CPP flavour): the plug-in attributes, the plug-in base class the
// loader calls Load() on, and the log sources, which write "[Level :Source] message" to the console.
namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin(string guid, string name, string version) : Attribute
    {
        public readonly string GUID = guid, Name = name, Version = version;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency(string dependencyGUID, BepInDependency.DependencyFlags flags = BepInDependency.DependencyFlags.HardDependency) : Attribute
    {
        [Flags]
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public readonly string DependencyGUID = dependencyGUID;
        public readonly DependencyFlags Flags = flags;
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        public abstract void Load();
    }
}

namespace BepInEx.Logging
{
    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) => new(sourceName);
    }

    public class ManualLogSource(string sourceName)
    {
        public string SourceName => sourceName;

        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{sourceName}] {data}");

        public void LogMessage(object data) => Log("Message", data);
        public void LogInfo(object data) => Log("Info", data);
        public void LogDebug(object data) => Log("Debug", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
    }
}
