/*
 * Tests the updater against a local HTTP server that serves two files and records the name of each
 * one requested. A file list built from those same bytes, with each file's size and MD5, is passed
 * to engine.Update; the tests then check the final status, the request log and the files on disk.
 * Every test starts from a fresh temporary game folder that holds only an old bin/game.exe.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using Xunit;

namespace PrinoLin.Tests
{
    public class UpdaterEngineTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder, and Dispose
        /// removes it.
        /// </summary>
        private readonly string gamePath = Path.Combine(Path.GetTempPath(), "prinolin-" + Guid.NewGuid());
        private readonly UpdaterEngine engine = new UpdaterEngine { tag = "mygame" };
        /// <summary>
        /// Each key is both the file name in the list and the tail of the URL the engine must
        /// request.
        /// </summary>
        private readonly Dictionary<string, byte[]> served = new Dictionary<string, byte[]>
        {
            { "bin/game.exe", Encoding.UTF8.GetBytes("new game") },
            { "data/levels.dat", Encoding.UTF8.GetBytes("levels") },
        };
        private readonly List<string> requested = new List<string>();

        public UpdaterEngineTests()
        {
            engine.GamePath = gamePath;
            Directory.CreateDirectory(Path.Combine(gamePath, "bin"));
            // "old game" and "new game" are both 8 bytes, so the sizes match while the MD5 values
            // differ.
            File.WriteAllText(Path.Combine(gamePath, "bin", "game.exe"), "old game");
        }

        public void Dispose()
        {
            Directory.Delete(gamePath, true);
        }

        private XmlDocument List()
        {
            var xml = new StringBuilder("<updater>");
            foreach (var file in served)
            {
                // Hex digest with the dashes removed, so "0A-1B" becomes "0A1B".
                string md5 = BitConverter.ToString(MD5.Create().ComputeHash(file.Value)).Replace("-", "");
                xml.AppendFormat("<file name=\"{0}\" size=\"{1}\" md5=\"{2}\"/>", file.Key, file.Value.Length, md5);
            }
            var list = new XmlDocument();
            list.LoadXml(xml.Append("</updater>").ToString());
            return list;
        }

        private LocalServer Portal(Action onRequest = null)
        {
            return new LocalServer(context =>
            {
                string path = context.Request.Url.AbsolutePath;
                // Requests must go under the app path, the engine's tag "mygame" and "files/".
                // Whatever follows that prefix is the file name.
                Assert.StartsWith("/app123456/games/mygame/files/", path);
                string name = path.Substring("/app123456/games/mygame/files/".Length);
                requested.Add(name);
                // Runs before the answer is sent, so an action passed here happens while a
                // download is in progress.
                onRequest?.Invoke();
                LocalServer.Answer(context, served[name]);
            });
        }

        [Fact]
        public void QuickCheckPassesASameSizeChangeThatAFullCheckDownloads()
        {
            using (Portal())
            {
                engine.Update(List(), CancellationToken.None, false);
                Assert.Equal(UpdateStatus.task.none, engine.DownloadProgress().status);
                // Only levels.dat is fetched in the quick pass. It is missing locally, while
                // game.exe has the expected 8 bytes and is kept.
                Assert.Equal(new[] { "data/levels.dat" }, requested);
                Assert.Equal("levels", File.ReadAllText(Path.Combine(gamePath, "data", "levels.dat")));
                Assert.Equal("old game", File.ReadAllText(Path.Combine(gamePath, "bin", "game.exe")));

                // The full pass compares hashes, so it fetches the changed game.exe as well. The
                // request log keeps growing across both calls.
                engine.Update(List(), CancellationToken.None, true);
                Assert.Equal(UpdateStatus.task.none, engine.DownloadProgress().status);
                Assert.Equal(new[] { "data/levels.dat", "bin/game.exe" }, requested);
                Assert.Equal("new game", File.ReadAllText(Path.Combine(gamePath, "bin", "game.exe")));
                Assert.Equal(100, engine.DownloadProgress().CheckProgress);
                Assert.Equal(100, engine.DownloadProgress().DownloadProgress);
            }
        }

        [Fact]
        public void CancelDuringADownloadAborts()
        {
            // Cancel is called on the first request. Assert.Single then shows that no second file
            // was requested after the abort.
            using (Portal(engine.Cancel))
            {
                engine.Update(List(), CancellationToken.None, true);
                Assert.Equal(UpdateStatus.task.aborted, engine.DownloadProgress().status);
                Assert.Single(requested);
            }
        }

        [Fact]
        public void AFailingServerEndsInError()
        {
            // Every request gets status 500, and the engine is expected to finish with an error
            // status.
            using (new LocalServer(context => context.Response.StatusCode = 500))
            {
                engine.Update(List(), CancellationToken.None, false);
                Assert.Equal(UpdateStatus.task.error, engine.DownloadProgress().status);
            }
        }
    }
}
