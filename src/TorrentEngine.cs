using System.Net;
using MonoTorrent.Client;
using MonoTorrent.Common;

namespace PrinoLin
{
    /// <summary>
    /// The launcher's one torrent client: every game download is registered here.
    /// </summary>
    class TorrentEngine
    {
        private readonly ClientEngine Engine = new ClientEngine();

        /// <summary>
        /// Downloads the .torrent from remote to local and registers a manager that saves into
        /// savePath.
        /// </summary>
        public TorrentManager LoadTorrent(string remote, string local, string savePath)
        {
            using (var client = new WebClient())
            {
                client.DownloadFile(remote, local);
            }
            var manager = new TorrentManager(Torrent.Load(local), savePath);
            Engine.Register(manager);
            return manager;
        }

        public void StartTorrents()
        {
            Engine.StartAll();
        }

        public void RemoveTorrent(TorrentManager manager)
        {
            manager.Stop();
            Engine.Unregister(manager);
        }
    }
}
