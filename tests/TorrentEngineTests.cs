/*
 * Runs a whole torrent download through TorrentEngine against LocalServer. The .torrent comes from
 * the portal host and the archive from the web seed, and the test waits for Seeding and then
 * compares the saved bytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using MonoTorrent.Common;
using Xunit;

namespace PrinoLin.Tests
{
    public class TorrentEngineTests
    {
        [Fact]
        public void ATorrentIsFetchedThroughItsWebSeedIntoTheSavePath()
        {
            // 300000 bytes take several 81920-byte reads, so the download loop runs more than
            // once.
            byte[] archive = Enumerable.Range(0, 300000).Select(i => (byte)i).ToArray();
            string torrent = "d8:url-list26:http://seed.example/files/4:infod6:lengthi" + archive.Length +
                             "e4:name7:game.7z12:piece lengthi16384e6:pieces0:ee";
            string folder = Path.Combine(Path.GetTempPath(), "prinolin-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            using (new LocalServer(context =>
            {
                string path = context.Request.Url.AbsolutePath;
                if (path == "/app123456/torrent/game.torrent") LocalServer.Answer(context, Encoding.ASCII.GetBytes(torrent));
                else if (path == "/files/game.7z") LocalServer.Answer(context, archive);
                else context.Response.StatusCode = 404;
            }))
            try
            {
                var engine = new TorrentEngine();
                var manager = engine.LoadTorrent("https://www.gameportal.example/app123456/torrent/game.torrent",
                    Path.Combine(folder, "game.torrent"), Path.Combine(folder, "games"));
                Assert.Equal("game.7z", manager.Torrent.Name);

                engine.StartTorrents();
                // Polls every 100 ms for at most 10 seconds.
                for (int i = 0; i < 100 && manager.State != TorrentState.Seeding; i++) Thread.Sleep(100);

                Assert.Equal(TorrentState.Seeding, manager.State);
                Assert.True(manager.Complete);
                // 300000 * 100.0 / 300000 gives exactly 100.
                Assert.Equal(100, manager.Progress);
                Assert.Equal(archive, File.ReadAllBytes(Path.Combine(folder, "games", "game.7z")));
                engine.RemoveTorrent(manager);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
