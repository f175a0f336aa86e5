/*
 * Brings a game folder in line with a file list in two passes. The first checks every listed file
 * by size, and on a full check also by MD5. The second downloads the stale files from the portal.
 * Phase and progress go into one UpdateStatus that DownloadProgress hands out, so another thread
 * can poll it during the run. Cancel or the token stops the run between files or download chunks
 * with status aborted, and any other exception is logged and leaves status error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Xml;

namespace PrinoLin
{
    /// <summary>
    /// Keeps a game's files in line with its updater.xml:
    /// &lt;updater&gt;&lt;file name="bin/game.exe" size="1234" md5="hex"/&gt;...&lt;/updater&gt;,
    /// names relative to GamePath. Stale files are downloaded from the game's files folder on the
    /// portal.
    /// </summary>
    class UpdaterEngine
    {
        public string GamePath { get; set; }
        public string tag { get; set; }

        /// <summary>
        /// The same instance serves every run; Update resets its two progress values at the start.
        /// </summary>
        private readonly UpdateStatus Status = new UpdateStatus();
        /// <summary>
        /// volatile so that the running loop sees a Cancel made from another thread.
        /// </summary>
        private volatile bool cancelled;

        public UpdateStatus DownloadProgress()
        {
            return Status;
        }

        public void Cancel()
        {
            cancelled = true;
        }

        public void Update(XmlDocument list, CancellationToken token, bool doFullCheck)
        {
            // Clearing the flag here means a Cancel made before the run starts has no effect on
            // it.
            cancelled = false;
            Status.CheckProgress = 0;
            Status.DownloadProgress = 0;
            try
            {
                Status.status = UpdateStatus.task.checking;
                var files = list.SelectNodes("/updater/file").Cast<XmlElement>().ToList();
                var stale = new List<XmlElement>();
                for (int i = 0; i < files.Count; i++)
                {
                    ThrowIfCancelled(token);
                    if (IsStale(files[i], doFullCheck)) stale.Add(files[i]);
                    // With three files this gives 33, 66 and 100; an empty list skips the loop and
                    // leaves 0.
                    Status.CheckProgress = (i + 1) * 100 / files.Count;
                }

                Status.status = UpdateStatus.task.downloading;
                // Math.Max keeps the divisor at least 1 when nothing is stale or all sizes are 0;
                // stale sizes of 1000 and 3000 give 4000.
                long total = Math.Max(1, stale.Sum(file => long.Parse(file.GetAttribute("size"))));
                long done = 0;
                var buffer = new byte[81920];
                foreach (var file in stale)
                {
                    string name = file.GetAttribute("name");
                    string local = Path.Combine(GamePath, name);
                    // Names may hold subfolders, such as bin/game.exe, whose folders may not exist
                    // yet.
                    Directory.CreateDirectory(Path.GetDirectoryName(local));
                    using (var client = new WebClient())
                    using (Stream input = client.OpenRead("https://www.gameportal.example/app123456/games/" + tag + "/files/" + name))
                    using (Stream output = File.Create(local))
                    {
                        int read;
                        while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            // A cancel here leaves a partly written file, which the next check
                            // finds stale by its size.
                            ThrowIfCancelled(token);
                            output.Write(buffer, 0, read);
                            done += read;
                            // With a total of 200000 bytes, the first full 81920-byte chunk gives
                            // 40.
                            Status.DownloadProgress = (int)Math.Min(100, done * 100 / total);
                        }
                    }
                }
                // Set to 100 even when nothing was stale, so a run with no downloads still ends at
                // 100.
                Status.DownloadProgress = 100;
                Status.status = UpdateStatus.task.none;
            }
            catch (OperationCanceledException)
            {
                Status.status = UpdateStatus.task.aborted;
            }
            catch (Exception e)
            {
                Utils.LogException(e, "Updater " + tag);
                Status.status = UpdateStatus.task.error;
            }
        }

        private void ThrowIfCancelled(CancellationToken token)
        {
            if (cancelled) throw new OperationCanceledException();
            token.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// A file is stale when it is missing or of another size, and on a full check also when
        /// its MD5 differs.
        /// </summary>
        private bool IsStale(XmlElement file, bool doFullCheck)
        {
            var local = new FileInfo(Path.Combine(GamePath, file.GetAttribute("name")));
            if (!local.Exists || local.Length != long.Parse(file.GetAttribute("size"))) return true;
            if (!doFullCheck) return false;

            using (var md5 = MD5.Create())
            using (var stream = local.OpenRead())
            {
                string hash = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "");
                return !hash.Equals(file.GetAttribute("md5"), StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
