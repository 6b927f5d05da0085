namespace MeltdownReactor.Json;

public static class MTFOUtil
{
    /// <summary>
    /// The rundown's custom folder.
    /// </summary>
    public static string CustomPath => MTFO.API.MTFOPathAPI.CustomPath;
}
