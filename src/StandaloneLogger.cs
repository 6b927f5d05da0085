using BepInEx.Logging;

namespace MeltdownReactor;

internal static class StandaloneLogger
{
    private static readonly ManualLogSource _logger = Logger.CreateLogSource("MeltdownReactor");

    private static string Format(object msg)
    {
        return msg.ToString();
    }

    public static void Info(object data)
    {
        _logger.LogMessage(Format(data));
    }

    public static void Verbose(object data)
    {
#if DEBUG
        _logger.LogInfo(Format(data));
#endif
    }

    public static void Debug(object data)
    {
        _logger.LogDebug(Format(data));
    }

    public static void Error(object data)
    {
        _logger.LogError(Format(data));
    }

    public static void Warning(object data)
    {
        _logger.LogWarning(Format(data));
    }
}
