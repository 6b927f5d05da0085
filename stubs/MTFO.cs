// Stand-in for MTFO: only the rundown's custom folder, which the host sets.
namespace MTFO.API
{
    public static class MTFOPathAPI
    {
        public static string CustomPath = "";
    }
}
