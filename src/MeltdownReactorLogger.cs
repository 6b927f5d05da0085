/*
 * Thin wrappers that prefix each message with the plugin name and " >> " before passing it on at
 * the matching level.
 */
using BepInEx.Logging;

namespace MeltdownReactor;

public static class MeltdownReactorLogger
{
    public static void Error(string message)
    {
        // For example, Error("x") passes "MeltdownReactor >> x".
        StandaloneLogger.Error(EntryPoint.PLUGIN_NAME + " >> " + message);
    }

    public static void Warning(string message)
    {
        StandaloneLogger.Warning(EntryPoint.PLUGIN_NAME + " >> " + message);
    }

    public static void Info(string message)
    {
        StandaloneLogger.Info(EntryPoint.PLUGIN_NAME + " >> " + message);
    }

    public static void Debug(string message)
    {
       StandaloneLogger.Debug(EntryPoint.PLUGIN_NAME + " >> " + message);
    }
}
