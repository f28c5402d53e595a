/*
 * Raises Changed when one watched file is created, changed, deleted or renamed, or when its folder
 * is renamed so that the file appears at or leaves its path. Two FileSystemWatcher instances are
 * rooted at the folder above the file's folder and include subdirectories, so a rename of the
 * file's own folder is still reported. Start recreates both watchers and Stop tears them down,
 * both under _eventLock, which the file callback also takes. Subscribers are added and removed
 * without locking.
 */
using System;
    using System.IO;
    using System.Threading;
    using Finkit.ManicTime.Shared.Logging;

    namespace Plugins.CustomTitle;

    public class CustomTitleFileWatcher
    {
        private readonly object  _eventLock = new();
        private          EventHandler _changed;

        private readonly string            _initialPath;
        private          FileSystemWatcher _fileWatcher;

        private readonly string _filename;

        private          FileSystemWatcher _directoryWatcher;
        private readonly string            _directory;
        private readonly string            _grandParentDirectory;

        /// <summary>
        /// Splits the path once: "C:\a\b\t.txt" gives the filename "t.txt", the directory "C:\a\b"
        /// and the grandparent "C:\a".
        /// </summary>
        public CustomTitleFileWatcher(string path)
        {
            // The empty delegate has no outside reference and can't be removed by subscribers, so
            // OnChanged can invoke _changed without a null check.
            _changed    = delegate { };
            _initialPath  = path;
            _filename =  Path.GetFileName(path);
            _directory    = Path.GetDirectoryName(path);
            _grandParentDirectory = Path.GetDirectoryName(_directory);
        }

        public void Start()
        {
            lock (_eventLock)
            {
                try
                {
                    // Stop runs first so that a repeated Start replaces the watchers. The lock is
                    // re-entrant, so the nested lock in Stop does not block.
                    Stop();
                    _fileWatcher = new FileSystemWatcher(_grandParentDirectory, _filename);
                    _fileWatcher.Created += FileChanged;
                    _fileWatcher.Renamed += FileChanged;
                    _fileWatcher.EnableRaisingEvents = true;
                    _fileWatcher.Deleted += FileChanged;
                    _fileWatcher.IncludeSubdirectories =true;
                    _fileWatcher.Changed += FileChanged;
                    // This watcher has no name filter, so it reports renames of every file and
                    // folder below the grandparent. DirectoryChanged picks out the relevant ones.
                    _directoryWatcher = new FileSystemWatcher(_grandParentDirectory);
                    _directoryWatcher.EnableRaisingEvents = true;
                    _directoryWatcher.Renamed +=DirectoryChanged;
                    _directoryWatcher.IncludeSubdirectories =true;
                }
                catch (Exception ex)
                {
                    ApplicationLog.WriteError(ex);
                }
            }
        }

        public void Stop()
        {
            lock (_eventLock)
            {
                if (_fileWatcher != null)
                {
                    _fileWatcher.EnableRaisingEvents = false;
                    _fileWatcher.Deleted             -= FileChanged;
                    _fileWatcher.Created             -= FileChanged;
                    _fileWatcher.Dispose();
                    _fileWatcher.Changed -= FileChanged;
                    _fileWatcher.Renamed -= FileChanged;
                    _fileWatcher         =  null;
                }

                if (_directoryWatcher != null)
                {
                    _directoryWatcher.EnableRaisingEvents = false;
                    _directoryWatcher.Renamed             -= DirectoryChanged;
                    _directoryWatcher.Dispose();
                    _directoryWatcher = null;
                }
            }
        }

        public event EventHandler Changed
        {
            add
            {
                // A compare-and-swap loop stores the combined handler only if _changed still
                // equals the snapshot. Otherwise it retries with the newer value, so concurrent
                // subscriptions are not lost.
                var initial = _changed;
                EventHandler combinedEventHandler;
                do
                {
                    combinedEventHandler = initial;
                    initial              = Interlocked.CompareExchange(ref _changed, combinedEventHandler + value, combinedEventHandler);
                } while (initial != combinedEventHandler);
            }
            remove
            {
                var initial = _changed;
                EventHandler combinedEventHandler;
                do
                {
                    combinedEventHandler = initial;
                    initial              = Interlocked.CompareExchange(ref _changed, combinedEventHandler - value, combinedEventHandler);
                } while (initial != combinedEventHandler);
            }
        }

        private void FileChanged(object source, FileSystemEventArgs e)
        {
            lock (_eventLock)
            {
                // The filter also matches "t.txt" in other subfolders, so only the exact original
                // path, compared case-insensitively, raises Changed. A null _fileWatcher means
                // Stop has run, and late events are dropped.
                if (_fileWatcher != null &&
                    string.Compare(e.FullPath, _initialPath, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    OnChanged();
                }
            }
        }

        private void DirectoryChanged(object source, RenamedEventArgs e)
        {
            // Fires in three cases: the file's folder was renamed away while still holding the
            // file, some folder was renamed to the file's folder and contains the file, or the
            // file itself was renamed from its watched path.
            if ((
                    string.Compare(e.OldFullPath, _directory, StringComparison.OrdinalIgnoreCase) == 0
                    && File.Exists(Path.Combine(e.FullPath, _filename))
                )

                || (
                    string.Compare(e.FullPath, _directory, StringComparison.OrdinalIgnoreCase) == 0
                    && File.Exists(Path.Combine(e.FullPath, _filename))
                )
                ||
                (
                    string.Compare(e.OldFullPath, _initialPath, StringComparison.OrdinalIgnoreCase) == 0
                )
            )
            {
                OnChanged();
            }
        }

        private void OnChanged()
        {
            // Handlers run synchronously on the watcher's callback thread, and file events hold
            // _eventLock while they run.
            _changed(this, EventArgs.Empty);
        }
    }
