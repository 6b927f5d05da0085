// Stand-in for GTFO-API: the level-entry event (raised by the host) and live edit, which watches files with a
// real FileSystemWatcher and reads a changed file.
namespace GTFO.API
{
    public static class LevelAPI
    {
        public static event Action? OnEnterLevel;

        public static void InvokeEnterLevel() => OnEnterLevel?.Invoke();
    }
}

namespace GTFO.API.Utilities
{
    public class LiveEditEventArgs
    {
        public string FullPath = "";
    }

    public delegate void LiveEditEventHandler(LiveEditEventArgs e);

    public class LiveEditListener
    {
        private readonly FileSystemWatcher m_watcher;

        public event LiveEditEventHandler? FileChanged;

        internal LiveEditListener(string path, string filter, bool includeSubDirectories)
        {
            m_watcher = new FileSystemWatcher(path, filter) { IncludeSubdirectories = includeSubDirectories };
            // A file written in place, or saved by renaming a temporary file over it, counts as changed.
            m_watcher.Changed += (_, e) => OnFileChanged(e.FullPath);
            m_watcher.Renamed += (_, e) => OnFileChanged(e.FullPath);
            m_watcher.EnableRaisingEvents = true;
        }

        private void OnFileChanged(string fullPath)
        {
            // As in the game, an exception in a handler is logged and does not end the program.
            try { FileChanged?.Invoke(new LiveEditEventArgs { FullPath = fullPath }); }
            catch (Exception ex) { Console.WriteLine($"[Error  :GTFO.API] LiveEdit handler failed: {ex.Message}"); }
        }
    }

    public static class LiveEdit
    {
        private static readonly List<LiveEditListener> s_listeners = new();

        public static LiveEditListener CreateListener(string path, string filter, bool includeSubDirectories)
        {
            var listener = new LiveEditListener(path, filter, includeSubDirectories);
            lock (s_listeners) s_listeners.Add(listener);
            return listener;
        }

        /// <summary>The file may still be held by its writer, so reading is tried a few times.</summary>
        public static void TryReadFileContent(string path, Action<string> onReaded)
        {
            for (int attempt = 0; attempt < 10; attempt++)
            {
                string content;
                try { content = File.ReadAllText(path); }
                catch (IOException) { Thread.Sleep(50); continue; }
                onReaded(content);
                return;
            }
        }
    }
}
