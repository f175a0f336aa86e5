// Stand-in for the SevenZipSharp library (not served by NuGet here): only the members the
// launcher calls. Extraction is handed on to SharpCompress.
using System;
using System.Linq;
using System.Threading;
using SharpCompress.Archives.SevenZip;
using SharpCompress.Common;
using SharpCompress.Readers;

namespace SevenZip
{
    public class FileInfoEventArgs : EventArgs
    {
        /// <summary>Set to true to stop before the next file.</summary>
        public bool Cancel { get; set; }
    }

    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(int percentDelta)
        {
            PercentDelta = percentDelta;
        }

        /// <summary>Growth in whole percent since the last event.</summary>
        public int PercentDelta { get; private set; }
    }

    public class SevenZipExtractor : IDisposable
    {
        private readonly string archivePath;

        public event EventHandler<FileInfoEventArgs> FileExtractionStarted;
        public event EventHandler<ProgressEventArgs> Extracting;
        public event EventHandler<EventArgs> ExtractionFinished;

        public SevenZipExtractor(string archive)
        {
            archivePath = archive;
        }

        /// <summary>
        /// Extracts every entry into folder on a worker thread. The events are raised on the
        /// SynchronizationContext current at the call, when there is one.
        /// </summary>
        public void BeginExtractArchive(string folder)
        {
            var context = SynchronizationContext.Current;
            Action<Action> raise = action =>
            {
                if (context == null) action();
                else context.Send(_ => action(), null);
            };
            new Thread(() => Extract(folder, raise)) { IsBackground = true }.Start();
        }

        private void Extract(string folder, Action<Action> raise)
        {
            // The arguments of the file being extracted: Cancel set on them stops the run before
            // the next file.
            var started = new FileInfoEventArgs();
            using (var archive = SevenZipArchive.Open(archivePath))
            using (var reader = archive.ExtractAllEntries())
            {
                long total = Math.Max(1, archive.Entries.Where(entry => !entry.IsDirectory).Sum(entry => Math.Max(1, entry.Size)));
                long done = 0;
                int percent = 0;
                while (!started.Cancel && reader.MoveToNextEntry())
                {
                    if (reader.Entry.IsDirectory) continue;
                    started = new FileInfoEventArgs();
                    raise(() => FileExtractionStarted?.Invoke(this, started));
                    if (started.Cancel) break;

                    reader.WriteEntryToDirectory(folder, new ExtractionOptions { ExtractFullPath = true, Overwrite = true });
                    done += Math.Max(1, reader.Entry.Size);
                    int now = (int)(done * 100 / total);
                    if (now > percent)
                    {
                        var progress = new ProgressEventArgs(now - percent);
                        percent = now;
                        raise(() => Extracting?.Invoke(this, progress));
                    }
                }
            }
            if (started.Cancel) return;
            raise(() => ExtractionFinished?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>The archive is already closed when a run ends.</summary>
        public void Dispose()
        {
        }
    }
}
