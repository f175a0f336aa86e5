// Stand-in for the MonoTorrent library (not served by NuGet here): only the members the launcher
// calls. Peers cannot be reached, so a single-file torrent is fetched through its web seed
// (url-list) over HTTP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using MonoTorrent.Common;

namespace MonoTorrent.Common
{
    public enum TorrentState
    {
        Stopped,
        Paused,
        Downloading,
        Seeding,
        Hashing,
        Error,
        Metadata
    }

    public class Torrent
    {
        public string Name { get; private set; }

        /// <summary>info.length: the size of the single file in bytes.</summary>
        public long Size { get; private set; }

        /// <summary>The web seed from url-list, or null when there is none.</summary>
        public string WebSeed { get; private set; }

        /// <summary>
        /// Reads only the name, info.length and the first url-list entry. A torrent with no
        /// info.length, as multi-file torrents have, gets Size 0 here, unlike MonoTorrent, whose
        /// Torrent reads the file list and gives the total size.
        /// </summary>
        public static Torrent Load(string path)
        {
            byte[] data = File.ReadAllBytes(path);
            int position = 0;
            var root = (Dictionary<string, object>)Decode(data, ref position);
            var info = (Dictionary<string, object>)root["info"];
            var torrent = new Torrent
            {
                Name = Encoding.UTF8.GetString((byte[])info["name"]),
                Size = info.ContainsKey("length") ? (long)info["length"] : 0
            };
            object seeds;
            if (root.TryGetValue("url-list", out seeds))
            {
                var list = seeds as List<object>;
                byte[] first = list == null ? (byte[])seeds : list.Count > 0 ? (byte[])list[0] : null;
                if (first != null) torrent.WebSeed = Encoding.UTF8.GetString(first);
            }
            return torrent;
        }

        /// <summary>Bencode: integers as long, strings as byte[], lists and dictionaries.</summary>
        private static object Decode(byte[] data, ref int position)
        {
            switch ((char)data[position])
            {
                case 'i':
                    int end = Array.IndexOf(data, (byte)'e', position);
                    long number = long.Parse(Encoding.ASCII.GetString(data, position + 1, end - position - 1));
                    position = end + 1;
                    return number;
                case 'l':
                    position++;
                    var list = new List<object>();
                    while (data[position] != 'e') list.Add(Decode(data, ref position));
                    position++;
                    return list;
                case 'd':
                    position++;
                    var dictionary = new Dictionary<string, object>();
                    while (data[position] != 'e')
                    {
                        string key = Encoding.UTF8.GetString((byte[])Decode(data, ref position));
                        dictionary[key] = Decode(data, ref position);
                    }
                    position++;
                    return dictionary;
                default:
                    int colon = Array.IndexOf(data, (byte)':', position);
                    int length = int.Parse(Encoding.ASCII.GetString(data, position, colon - position));
                    var text = new byte[length];
                    Array.Copy(data, colon + 1, text, 0, length);
                    position = colon + 1 + length;
                    return text;
            }
        }
    }
}

namespace MonoTorrent.Client
{
    public class ConnectionMonitor
    {
        /// <summary>Bytes per second over the last second.</summary>
        public int DownloadSpeed { get; internal set; }
    }

    public class TorrentManager
    {
        private readonly ManualResetEvent running = new ManualResetEvent(true);
        private volatile bool stopped;
        private Thread worker;
        private readonly string savePath;

        public TorrentManager(Torrent torrent, string savePath)
        {
            Torrent = torrent;
            this.savePath = savePath;
            State = TorrentState.Stopped;
            Monitor = new ConnectionMonitor();
        }

        public Torrent Torrent { get; private set; }

        public TorrentState State { get; private set; }

        /// <summary>0 to 100.</summary>
        public double Progress { get; private set; }

        public bool Complete { get; private set; }

        public ConnectionMonitor Monitor { get; private set; }

        /// <summary>Starts the download, or goes on with a paused one.</summary>
        public void Start()
        {
            if (State == TorrentState.Paused)
            {
                State = TorrentState.Downloading;
                running.Set();
                return;
            }
            if (Complete || (worker != null && worker.IsAlive)) return;
            stopped = false;
            running.Set();
            State = TorrentState.Downloading;
            worker = new Thread(Download) { IsBackground = true };
            worker.Start();
        }

        public void Pause()
        {
            if (State != TorrentState.Downloading) return;
            running.Reset();
            State = TorrentState.Paused;
            Monitor.DownloadSpeed = 0;
        }

        public void Stop()
        {
            stopped = true;
            running.Set();
            if (State != TorrentState.Error) State = TorrentState.Stopped;
            Monitor.DownloadSpeed = 0;
        }

        /// <summary>
        /// Writes the web seed's bytes straight to the file, with no peers and no piece hashing,
        /// unlike MonoTorrent, which checks pieces against the torrent's hashes. So State never
        /// becomes Hashing here.
        /// </summary>
        private void Download()
        {
            try
            {
                string url = Torrent.WebSeed;
                if (url == null) throw new InvalidOperationException("The torrent has no web seed");
                if (url.EndsWith("/")) url += Uri.EscapeDataString(Torrent.Name);

                Directory.CreateDirectory(savePath);
                using (var client = new WebClient())
                using (Stream input = client.OpenRead(url))
                using (Stream output = File.Create(Path.Combine(savePath, Torrent.Name)))
                {
                    var buffer = new byte[81920];
                    long received = 0, windowBytes = 0;
                    DateTime windowStart = DateTime.UtcNow;
                    int read;
                    while (received < Torrent.Size && (read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        running.WaitOne();
                        if (stopped) return;
                        output.Write(buffer, 0, read);
                        received += read;
                        windowBytes += read;
                        Progress = received * 100.0 / Torrent.Size;
                        double seconds = (DateTime.UtcNow - windowStart).TotalSeconds;
                        if (seconds >= 1)
                        {
                            Monitor.DownloadSpeed = (int)(windowBytes / seconds);
                            windowBytes = 0;
                            windowStart = DateTime.UtcNow;
                        }
                    }
                    if (received < Torrent.Size) throw new IOException("The web seed ended early");
                }
                Monitor.DownloadSpeed = 0;
                Complete = true;
                State = TorrentState.Seeding;
            }
            catch (Exception)
            {
                if (!stopped) State = TorrentState.Error;
            }
        }
    }

    public class ClientEngine
    {
        private readonly List<TorrentManager> torrents = new List<TorrentManager>();

        public void Register(TorrentManager manager)
        {
            // A manager registered twice is simply added twice, unlike MonoTorrent, which throws
            // when the manager is already registered.
            torrents.Add(manager);
        }

        public void Unregister(TorrentManager manager)
        {
            torrents.Remove(manager);
        }

        public void StartAll()
        {
            foreach (var manager in torrents) manager.Start();
        }
    }
}
