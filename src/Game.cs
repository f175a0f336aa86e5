/*
 * Represents one game in the launcher. Load reads the game's attributes from an XML node, loads
 * the saved GameSetting for its id and, when updates are enabled, fetches an updater XML;
 * Initialize then picks a starting GameStatus. Installation runs as a chain: DownloadGame starts a
 * torrent, Refresh sees the finished torrent and calls GameDownloaded, InstallGame extracts the
 * archive with SevenZipExtractor, and extr_ExtractionFinished either marks the game Ready or
 * starts an update. Updates run UpdaterEngine on a worker task, and Refresh maps the state it
 * reports onto progress text and a final Ready or UpdateError status. The status field is what
 * CancelInstallation, CancelUpdate, Refresh and UpdateGUI branch on, and UpdateGUI turns it into
 * the bindable visibility flags.
 */
using MonoTorrent.Client;
using SevenZip;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml;

namespace PrinoLin
{
    class Game : INotifyPropertyChanged
    {
        public string AppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        /// <summary>
        /// Updater manifest fetched in Load and handed to UpdaterEngine.Update. It stays an empty
        /// document when the game's update attribute is not "1" or the fetch fails.
        /// </summary>
        XmlDocument UpdateList = new XmlDocument();
        /// <summary>
        /// One engine per game. Update, CancelUpdate and Refresh all read its DownloadProgress, so
        /// its state is what ties a running update to the UI.
        /// </summary>
        UpdaterEngine UpdaterEngine = new UpdaterEngine();

        /// <summary>
        /// Persisted per-game data loaded by id. Its GamePath and LocalVersion decide the status in
        /// Initialize and are what SaveGameData stores.
        /// </summary>
        public GameSetting LocalData;

        public int id { get; set; }
        public string name { get; set; }
        public string tag { get; set; }
        public string folder { get; set; }
        public BitmapImage icon { get; set; }
        public BitmapImage background { get; set; }        

        // game status
        public string url { get; set; }
        public string environment { get; set; }
        /// <summary>
        /// Candidate executable names from the comma-separated exe attribute. checkGameDir takes
        /// the first one that exists on disk.
        /// </summary>
        public string[] exeList { get; set; }
        /// <summary>
        /// Set only by checkGameDir, to the first exeList entry found under GamePath\environment.
        /// Play depends on it.
        /// </summary>
        public string exe { get; set; }

        //torrent or update
        public string torrentRemote { get; set; }
        /// <summary>
        /// Path.Combine with a single argument returns it as is, so this equals torrentName.
        /// </summary>
        public string torrentLocal { get; set; }
        public string torrentName { get; set; }

        public bool proxy { get; set; }

        /// <summary>
        /// Version number the server's game list gives. Initialize compares it with LocalVersion,
        /// and a finished update copies it into LocalVersion.
        /// </summary>
        public int remote_version { get; set; }        

        //Extract Game       
        public string[] settings { get; set; }
        public string args { get; set; }

        /// <summary>
        /// True only when the updater XML was fetched in Load. When false, Update goes straight to
        /// Ready and no full-check button is shown.
        /// </summary>
        private bool isUpdateable { get; set; }

        public GameStatus status { get; set; }
        public Theme Theme { get; set; }

        // Primary buttons
        public bool FullCheckVisible
        {
            get { return _FullCheckVisible; }
            set
            {
                // Returning on an equal value means PropertyChanged fires only on a real change.
                // Each bindable property in this class follows the same pattern.
                if (_FullCheckVisible == value) return;
                _FullCheckVisible = value;
                NotifyPropertyChanged("FullCheckVisible");
            }
        }
        public bool InstallButtonVisible
        {
            get { return _InstallButtonVisible; }
            set
            {
                if (_InstallButtonVisible == value) return;
                _InstallButtonVisible = value;
                NotifyPropertyChanged("InstallButtonVisible");
            }
        }
        public bool PlayButtonVisible
        {
            get { return _PlayButtonVisible; }
            set
            {
                if (_PlayButtonVisible == value) return;
                _PlayButtonVisible = value;
                NotifyPropertyChanged("PlayButtonVisible");
            }
        }
        public bool DownloadGuideTextVisible
        {
            get { return _DownloadGuideTextVisible; }
            set
            {
                if (_DownloadGuideTextVisible == value) return;
                _DownloadGuideTextVisible = value;
                NotifyPropertyChanged("DownloadGuideTextVisible");
            }
        }
        public bool InstallGuideTextVisible
        {
            get { return _InstallGuideTextVisible; }
            set
            {
                if (_InstallGuideTextVisible == value) return;
                _InstallGuideTextVisible = value;
                NotifyPropertyChanged("InstallGuideTextVisible");
            }
        }
        public bool UpdateButtonVisible
        {
            get { return _UpdateButtonVisible; }
            set
            {
                if (_UpdateButtonVisible == value) return;
                _UpdateButtonVisible = value;
                NotifyPropertyChanged("UpdateButtonVisible");
            }
        }
        public bool RemoveGameVisible
        {
            get { return _RemoveGameVisible; }
            set
            {
                if (_RemoveGameVisible == value) return;
                _RemoveGameVisible = value;
                NotifyPropertyChanged("RemoveGameVisible");
            }
        }
        //Secondary buttons
        public bool ProgressBarVisible
        {
            get { return _ProgressBarVisible; }
            set
            {
                if (_ProgressBarVisible == value) return;
                _ProgressBarVisible = value;
                NotifyPropertyChanged("ProgressBarVisible");
            }
        }
        public bool DownloadSpeedVisible
        {
            get { return _DownloadSpeedVisible; }
            set
            {
                if (_DownloadSpeedVisible == value) return;
                _DownloadSpeedVisible = value;
                NotifyPropertyChanged("DownloadSpeedVisible");
            }
        }
        public bool DownloadActionVisible
        {
            get { return _DownloadActionVisible; }
            set
            {
                if (_DownloadActionVisible == value) return;
                _DownloadActionVisible = value;
                NotifyPropertyChanged("DownloadActionVisible");
            }
        }
        public bool BrowseVisible
        {
            get { return _BrowseVisible; }
            set
            {
                if (_BrowseVisible == value) return;
                _BrowseVisible = value;
                NotifyPropertyChanged("BrowseVisible");
            }
        }
        public string DownloadInfo
        {
            get { return _DownloadInfo; }
            set
            {
                if (_DownloadInfo == value) return;
                _DownloadInfo = value;
                NotifyPropertyChanged("DownloadInfo");
            }
        }
        public string DownloaderName
        {
            get { return _DownloaderName; }
            set
            {
                if (_DownloaderName == value) return;
                _DownloaderName = value;
                NotifyPropertyChanged("DownloaderName");
            }
        }
        /// <summary>
        /// Shared progress value, in percent, for the torrent download, the archive extraction and
        /// the update check or download, depending on status.
        /// </summary>
        private double _DownloadBar;
        private string _DownloadSpeed;
        private string _DownloadInfo;
        private string _Version;
        public string DownloadSpeed
        {
            get { return _DownloadSpeed; }
            set
            {
                if (_DownloadSpeed == value) return;
                _DownloadSpeed = value;
                NotifyPropertyChanged("DownloadSpeed");
            }
        }
        public double DownloadBar
        {
            get { return _DownloadBar; }
            set
            {
                if (_DownloadBar == value) return;
                _DownloadBar = value;
                NotifyPropertyChanged("DownloadBar");
            }
        }
        private Visibility _GameBrowser;
        private bool _InstallButtonVisible;
        private bool _PlayButtonVisible;
        private bool _UpdateButtonVisible;
        private bool _ProgressBarVisible;
        private bool _RemoveGameVisible;
        private bool _BrowseVisible;
        private bool _DownloadActionVisible;
        private bool _DownloadSpeedVisible;
        private bool _FullCheckVisible;
        public string Version
        {
            get { return _Version; }
            set
            {
                if (_Version == value) return;
                _Version = value;
                NotifyPropertyChanged("Version");
            }
        }
        public Visibility GameBrowser
        {
            get { return _GameBrowser; }
            set
            {
                if (_GameBrowser == value) return;
                _GameBrowser = value;
                NotifyPropertyChanged("GameBrowser");
            }
        }
        public bool ResumeTorrentVisible
        {
            get { return _ResumeTorrentVisible; }
            set
            {
                if (_ResumeTorrentVisible == value) return;
                _ResumeTorrentVisible = value;
                NotifyPropertyChanged("ResumeTorrentVisible");
            }
        }
        public bool PauseTorrentVisible
        {
            get { return _PauseTorrentVisible; }
            set
            {
                if (_PauseTorrentVisible == value) return;
                _PauseTorrentVisible = value;
                NotifyPropertyChanged("PauseTorrentVisible");
            }
        }
        public bool CancelTorrentVisible
        {
            get { return _CancelTorrentVisible; }
            set
            {
                if (_CancelTorrentVisible == value) return;
                _CancelTorrentVisible = value;
                NotifyPropertyChanged("CancelTorrentVisible");
            }
        }
        public bool CancelUpdateVisible
        {
            get { return _CancelUpdateVisible; }
            set
            {
                if (_CancelUpdateVisible == value) return;
                _CancelUpdateVisible = value;
                NotifyPropertyChanged("CancelUpdateVisible");
            }
        }
        public bool UpdateEnable
        {
            get { return _UpdateEnable; }
            set
            {
                if (_UpdateEnable == value) return;
                _UpdateEnable = value;
                NotifyPropertyChanged("UpdateEnable");
            }
        }
        public bool InstallEnable
        {
            get { return _InstallEnable; }
            set
            {
                if (_InstallEnable == value) return;
                _InstallEnable = value;
                NotifyPropertyChanged("InstallEnable");
            }
        }
        public bool ProxyVisible
        {
            get { return _ProxyVisible; }
            set
            {
                if (_ProxyVisible == value) return;
                _ProxyVisible = value;
                NotifyPropertyChanged("ProxyVisible");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private bool _CancelTorrentVisible;
        private bool _CancelUpdateVisible;
        /// <summary>
        /// Install and update start enabled, because UpdateGUI only turns them off while
        /// downloading, installing or updating.
        /// </summary>
        private bool _UpdateEnable = true;
        private bool _InstallEnable = true;
        /// <summary>
        /// True when the settings attribute lists at least one entry. UpdateGUI shows the settings
        /// button only in Ready.
        /// </summary>
        private bool ShowSettingsButton;
        private bool _SettingsVisible;
        private bool _ResumeTorrentVisible;
        private bool _PauseTorrentVisible;
        private bool _ProxyVisible;
        private bool _WindowVisible;
        private bool _DownloadGuideTextVisible;
        private bool _InstallGuideTextVisible;
        private string _DownloaderName;

        public bool WindowVisible
        {
            get { return _WindowVisible; }
            set
            {
                if (_WindowVisible == value) return;
                _WindowVisible = value;
                NotifyPropertyChanged("WindowVisible");
            }
        }
        public bool SettingsVisible
        {
            get { return _SettingsVisible; }
            set
            {
                if (_SettingsVisible == value) return;
                _SettingsVisible = value;
                NotifyPropertyChanged("SettingsVisible");
            }
        }
        /// <summary>
        /// Either returns true or throws. A missing attribute makes its indexer return null, so
        /// .Value throws, as do bad numbers or colors. The outer catch logs the error and throws a
        /// new Exception without the original as inner exception.
        /// </summary>
        public async Task<bool> Load(XmlNode data)
        {
            try
            {
                Theme = new Theme();

                isUpdateable = false;

                // Load the game values from the xml
                this.id = int.Parse(data.Attributes["id"].Value);
                this.name = data.Attributes["name"].Value;
                this.tag = data.Attributes["tag"].Value;
                this.folder = data.Attributes["folder"].Value;
                this.environment = data.Attributes["environment"].Value;
                this.exeList = data.Attributes["exe"].Value.Split(',');
                this.remote_version = int.Parse(data.Attributes["version"].Value);
                Theme.AccentColor = (Color)ColorConverter.ConvertFromString(data.Attributes["Accent"].Value);
                Theme.AccentColorLight = (Color)ColorConverter.ConvertFromString(data.Attributes["AccentLight"].Value);
                Theme.AccentColorDark = (Color)ColorConverter.ConvertFromString(data.Attributes["AccentDark"].Value);
                Theme.AccentBackground = (Color)ColorConverter.ConvertFromString(data.Attributes["AccentBackground"].Value);
                // Empty entries are dropped, so an empty attribute gives a zero-length array and
                // no settings button, and "a,,b" gives two settings.
                this.settings = data.Attributes["settings"].Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                this.ShowSettingsButton = this.settings.Length > 0;
                this.args = data.Attributes["args"].Value;

                this.icon = Utils.DownloadResource(Path.Combine("https://www.gameportal.example/app123456/games/", tag, "images", data.Attributes["icon"].Value));
                this.background = Utils.DownloadResource(Path.Combine("https://www.gameportal.example/app123456/games/", tag, "images", data.Attributes["background"].Value));

                this.url = Path.Combine("https://www.gameportal.example//////", "game.php?id=" + tag);

                // Torrent Section
                torrentName = data.Attributes["torrent"].Value;
                torrentRemote = Path.Combine("https://www.gameportal.example/app123456", "torrent", torrentName);
                torrentLocal = Path.Combine(torrentName);                

                // LocalData is keyed by id, so this has to come after id is parsed.
                LocalData = new GameSetting();
                LocalData.Load(this.id);

                if (data.Attributes["update"].Value == "1")  //en el xml 1 or 0
                {
                    try
                    {
                        // A failure here is not fatal to Load. The message box tells the user,
                        // isUpdateable stays false and the game is treated as update-less.
                        this.UpdateList = await Utils.GetHttpContent(Path.Combine("https://www.gameportal.example/app123456/games/", tag, "updater.xml?delay=3"), "");
                        isUpdateable = true;
                    }
                    catch (Exception e)
                    {
                        Utils.LogException(e, "");
                        MessageBox.Show("Se produjo un error conectando al Updater.\nLa función de actualización no estará disponible.");
                        isUpdateable = false;
                    }
                }

                // Runs last because it needs LocalData, remote_version and isUpdateable to be set.
                Initialize();
            }
            catch (Exception e)
            {
                Utils.LogException(e, "Initializing Game");
                throw new Exception();
            }

            return true;
        }
        /// <summary>
        /// Picks the starting status without touching the visibility flags; those are applied when
        /// Selected calls UpdateGUI. Example with remote_version 5 and updates on: local 0 gives
        /// NeedInstall, local 3 gives NeedUpdate, and local 7 becomes 1 and gives NeedUpdate.
        /// Without updates and with a valid folder the result is Ready, whatever the version.
        /// </summary>
        public void Initialize()
        {
            //Initialize button and visibilidad states
            if ((LocalData.LocalVersion == 0 && isUpdateable) || !checkGameDir())
            {
                status = GameStatus.NeedInstall;
            }
            else if (LocalData.LocalVersion != remote_version && isUpdateable)
            {
                // A local version ahead of the server's is reset to 1, the installed mark, before
                // asking for an update.
                if (LocalData.LocalVersion > remote_version) { LocalData.LocalVersion = 1; }
                status = GameStatus.NeedUpdate;
            }
            else { status = GameStatus.Ready; }

            HideBrowser();
            // The downloader panel shows this game's name until Refresh writes progress text.
            DownloaderName = name;            
        }

        #region Browser
        /// <summary>
        /// Valid means GamePath is set, GamePath\environment exists and one exeList entry exists in
        /// it. As a side effect it stores that entry in exe, in list order.
        /// </summary>
        private bool checkGameDir()
        {
            // An empty GamePath means no folder is chosen. Uninstall and a rejected Browse leave
            // it empty.
            if (LocalData.GamePath.Equals("") || !Directory.Exists(Path.Combine(LocalData.GamePath, environment)))
                return false;

            foreach (string s in exeList)
            {
                if (File.Exists(Path.Combine(LocalData.GamePath, environment, s)))
                {
                    exe = s;
                    return true;
                }
            }
            return false;
        }
        public void HideBrowser()
        {
            GameBrowser = Visibility.Hidden;
        }
        /// <summary>
        /// Shows this game's panel and calls UpdateGUI with no argument, which reapplies the
        /// current status to all flags.
        /// </summary>
        public void Selected()
        {
            //Show Browser
            GameBrowser = Visibility.Visible;
            UpdateGUI();
        }
        public void Browse()
        {
            WPFFolderBrowser.WPFFolderBrowserDialog diag = new WPFFolderBrowser.WPFFolderBrowserDialog();
            diag.Title = "Select folder             " + name;
            // A cancelled dialog changes nothing. An accepted one writes GamePath at once, before
            // validation.
            if (diag.ShowDialog() == true)
            {
                LocalData.GamePath = diag.FileName;
                if (!checkGameDir())
                {
                    // Yes keeps the unvalidated folder, so the user can force a path that
                    // checkGameDir rejects. No clears GamePath and leaves the status as it was.
                    if (MessageBox.Show("Game folder was not validated           " + name + "   \n\n" + LocalData.GamePath + "\n\nSi es correcta puedes forzar la seleeción.", "Error seleccionando carpeta", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    {
                        LocalData.GamePath = "";
                        return;
                    }
                }                

                // With updates on, a full check runs first. Ready and the save then come from
                // Refresh once UpdaterEngine reports none.
                if (isUpdateable)
                {
                    //Execute checkgame files and verify before Ready                    
                    this.Update(true);
                }
                else
                {
                    UpdateGUI(GameStatus.Ready);
                    ((MainWindow)Application.Current.MainWindow).SaveGameData();
                }
            }
        }
        #endregion
        #region Instalation        
        public void Install(TorrentEngine TE)
        {
            DownloadGame(TE);
        }
        /// <summary>
        /// Remembers the engine for Refresh, Pause and Cancel. It loads the torrent into the chosen
        /// folder and starts it. Failures are only logged, and the status stays as before.
        /// </summary>
        private void DownloadGame(TorrentEngine TE)
        {
            try
            {
                this.TorrentEngine = TE;
                WPFFolderBrowser.WPFFolderBrowserDialog diag = new WPFFolderBrowser.WPFFolderBrowserDialog();
                diag.Title = " Where to downoad files  " + name + "?";
                if (diag.ShowDialog() == true)
                {
                    // This folder is where the downloaded archive lands. extr_ExtractionFinished
                    // later extends it with the game's subfolder.
                    LocalData.GamePath = diag.FileName;
                    this.TorrentManager = TorrentEngine.LoadTorrent(torrentRemote, torrentLocal, diag.FileName);
                    TorrentEngine.StartTorrents();

                    //Change the GUI accordingly
                    UpdateGUI(GameStatus.Downloading);
                }
            }
            catch (Exception e)
            {
                Utils.LogException(e, "Error downloading Torrent");
            }
        }
        //Step 1
        private void GameDownloaded()
        {
            try
            {
                // Called only from Refresh, once the torrent is complete and has been removed from
                // the engine.
                InstallGame();
            }
            catch (Exception e)
            {
                Utils.LogException(e,"Error extracting game");
            }
        }
        #endregion
        //Step 3
        private void InstallGame()
        {
            try
            {
                // Status turns Installing before extraction starts, so Refresh shows installing
                // text and CancelInstallation targets the extractor, not the torrent.
                UpdateGUI(GameStatus.Installing);
                DownloadBar = 0;
                // Expects the torrent's payload to be one archive, named after the torrent,
                // directly inside GamePath.
                GameExtractor = new SevenZipExtractor(Path.Combine(LocalData.GamePath, TorrentManager.Torrent.Name));
                GameExtractor.FileExtractionStarted += extr_FileExtractionStarted;
                GameExtractor.Extracting += extr_Extracting;
                GameExtractor.ExtractionFinished += extr_ExtractionFinished;
                // Extraction runs in the background. Progress and completion arrive through the
                // three handlers attached above, so they must be attached before this call.
                GameExtractor.BeginExtractArchive(LocalData.GamePath);
            }
            catch (Exception e)
            {
                Utils.LogException(e, "Error extracting game");
            }
        }

        SevenZipExtractor GameExtractor;
        /// <summary>
        /// Last file-started event. CancelInstallation sets Cancel on it to stop the running
        /// extraction.
        /// </summary>
        FileInfoEventArgs GameExtractorEvent;
        //Step 4

        public void extr_FileExtractionStarted(object sender, FileInfoEventArgs e)
        {
            GameExtractorEvent = e;
        }
        public void extr_Extracting(object sender, ProgressEventArgs e)
        {
            // PercentDelta is the step since the previous event, so summing it from the 0 set in
            // InstallGame drives the bar toward 100.
            DownloadBar += e.PercentDelta;
        }
        public void extr_ExtractionFinished(object sender, EventArgs ev)
        {
            try
            {                
                GameExtractorEvent = null;                
                // From here on GamePath points at the extracted game folder. For example, D:\Games
                // with folder Foo becomes D:\Games\Foo, and checkGameDir looks under
                // D:\Games\Foo\environment.
                LocalData.GamePath = Path.Combine(LocalData.GamePath, folder);
                
                (sender as SevenZipExtractor).Dispose();
                // Version 1 marks an installed base game. With updates on, the update below then
                // moves it to remote_version.
                LocalData.LocalVersion = 1;

                if (isUpdateable)
                {
                    UpdateGUI(GameStatus.NeedUpdate);
                    this.Update(true);
                }else
                {
                    UpdateGUI(GameStatus.Ready);
                }                                       
                ((MainWindow)Application.Current.MainWindow).SaveGameData();
            }
            catch (Exception e)
            {
                Utils.LogException(e, "extr_ExtractionFinished");
            }
        }
        /// <summary>
        /// Only the stored path and version are reset and saved; no files are deleted here. Version
        /// 0 means NeedInstall at the next Initialize.
        /// </summary>
        public void Uninstall()
        {
            UpdateGUI(GameStatus.NeedInstall);
            LocalData.GamePath = "";
            LocalData.LocalVersion = 0;

            ((MainWindow)Application.Current.MainWindow).SaveGameData();
        }
        
        //Step X
        public async void Update(bool doFullCheck = false)
        {
            // Games without an updater count as up to date.
            if (!isUpdateable)
            {
                UpdateGUI(GameStatus.Ready);
                return;
            }

            // A running check or download makes a second call a no-op, so repeated clicks cannot
            // start two engine runs.
            UpdateStatus Status = UpdaterEngine.DownloadProgress();
            
            //Update in the meantime.
            if (Status.status == UpdateStatus.task.checking || Status.status == UpdateStatus.task.downloading)
            {
                return;
            }

            //Main Update.
            cts = new CancellationTokenSource();
            // The engine works on whatever path and tag are set at start, so these are copied from
            // this game on every run.
            UpdaterEngine.GamePath = LocalData.GamePath;
            UpdaterEngine.tag = tag;
            Status.status = UpdateStatus.task.checking;
            UpdateGUI(GameStatus.Updating);

            // async void, so callers cannot await it. Completion, cancellation and errors are seen
            // only through DownloadProgress in Refresh.
            await Task.Run(() => this.UpdaterEngine.Update(UpdateList, cts.Token, doFullCheck), cts.Token);
        }
        private CancellationTokenSource cts;
        /// <summary>
        /// Starts the executable that checkGameDir finds under GamePath\environment, with args,
        /// in that folder, through the shell's open verb.
        /// </summary>
        public void Play()
        {
            // Refreshes exe to the first candidate that exists now; the returned flag is not used.
            checkGameDir();
            Process cmd = new Process();
            cmd.StartInfo.WorkingDirectory = Path.Combine(LocalData.GamePath, environment);
            cmd.StartInfo.FileName = Path.Combine(LocalData.GamePath, environment, exe);
            cmd.StartInfo.Arguments = args;
            cmd.StartInfo.Verb = "open";
            cmd.Start();
        }
        TorrentEngine TorrentEngine;
        TorrentManager TorrentManager;


        /// <summary>
        /// Both act on the TorrentManager that DownloadGame stored. Refresh then swaps the Pause
        /// and Resume buttons to match the torrent's state.
        /// </summary>
        public void PauseTorrent()
        {
            this.TorrentManager.Pause();
        }
        public void ResumeTorrent()
        {
            this.TorrentManager.Start();
        }

        /// <summary>
        /// Stops whichever stage is running, then returns to NeedInstall. GamePath keeps the folder
        /// chosen for the download.
        /// </summary>
        public void CancelInstallation()
        {
            if (status == GameStatus.Downloading)
            {
                TorrentEngine.RemoveTorrent(TorrentManager);
            }
            else if (status == GameStatus.Installing)
            {
                this.GameExtractorEvent.Cancel = true;
            }

            UpdateGUI(GameStatus.NeedInstall);
        }
        /// <summary>
        /// Does nothing unless an update is in progress and the engine is checking or downloading.
        /// After cancelling, Refresh sees aborted and moves to UpdateError.
        /// </summary>
        public void CancelUpdate()
        {
            if (status != GameStatus.Updating)
            {
                return;
            }

            UpdateStatus Update = UpdaterEngine.DownloadProgress();

            if (!(Update.status == UpdateStatus.task.checking || Update.status == UpdateStatus.task.downloading))
            {
                return;
            }

            // The token stops the Task.Run wrapper and any work that observes it. The engine's own
            // Cancel covers the rest.
            cts.Cancel();
            UpdaterEngine.Cancel();
        }

        /// <summary>
        /// Moves the long-running steps forward: the finished update, the finished download and the
        /// result of a download error are turned into new statuses only here. Ready needs nothing
        /// and returns at once.
        /// </summary>
        public void Refresh()
        {
            if (status ==  GameStatus.Ready)
            {
                return;
            }
            else if (status == GameStatus.Updating)
            {
                UpdateStatus Update = UpdaterEngine.DownloadProgress();
                switch (Update.status)
                {
                    // none during Updating means the engine finished. The local version is set to
                    // the server's and saved.
                    case UpdateStatus.task.none:
                        DownloadInfo = "";
                        DownloadBar = 0;
                        LocalData.LocalVersion = remote_version;
                        UpdateGUI(GameStatus.Ready);
                        ((MainWindow)Application.Current.MainWindow).SaveGameData();
                        break;

                    case UpdateStatus.task.checking:
                        CancelUpdateVisible = true;
                        DownloadInfo = "Checkingg files     ";
                        DownloadBar = Update.CheckProgress;
                        break;

                    case UpdateStatus.task.downloading:
                        CancelUpdateVisible = true;
                        DownloadInfo = "Updating     " + name;
                        DownloadBar = Update.DownloadProgress;
                        break;

                    case UpdateStatus.task.aborted:
                        DownloadInfo = "Update cancelled       ";
                        UpdateGUI(GameStatus.UpdateError);
                        break;
                    case UpdateStatus.task.error:
                        DownloadInfo = "Error updating current updater          ";
                        UpdateGUI(GameStatus.UpdateError);
                        break;


                }
            }
            else if (status == GameStatus.Downloading)
            {
                if (TorrentManager == null) { return; }
                switch (TorrentManager.State)
                {
                    case MonoTorrent.Common.TorrentState.Paused:
                        ResumeTorrentVisible = true;
                        PauseTorrentVisible = false;
                        DownloadSpeed = "";
                        DownloadInfo = "Download Paused\0";
                        break;
                    case MonoTorrent.Common.TorrentState.Downloading:
                        ResumeTorrentVisible = false;
                        PauseTorrentVisible = true;
                        // MonoTorrent reports bytes per second, and integer division turns it into
                        // KB. 512,000 gives 500, shown as "500KB/s". 3,145,728 gives 3072, which
                        // is above 1024, so it is shown as 3072/1024.00 rounded to two places:
                        // "3MB/s".
                        int value = TorrentManager.Monitor.DownloadSpeed;
                        if (value>0) { value = value / 1024; }
                        if (value <= 1024)
                        {
                            DownloadSpeed = value.ToString() + "KB/s";
                        }
                        else
                        {
                            DownloadSpeed = Math.Round(value / 1024.00,2).ToString() + "MB/s";
                        }
                        DownloadBar = TorrentManager.Progress;
                        DownloadInfo = "Downloading " + TorrentManager.Torrent.Name;
                        break;
                    case MonoTorrent.Common.TorrentState.Seeding:
                        // Seeding with an incomplete torrent is left as it is. Once complete, the
                        // torrent is removed from the engine and the game is extracted.
                        if (TorrentManager.Complete)
                        {
                            TorrentEngine.RemoveTorrent(TorrentManager);
                            GameDownloaded();
                        }
                        break;
                    case MonoTorrent.Common.TorrentState.Hashing:
                        ResumeTorrentVisible = false;
                        PauseTorrentVisible = true;
                        DownloadSpeed = "";
                        DownloadBar = TorrentManager.Progress;
                        DownloadInfo = "Verifying\0\0 " + TorrentManager.Torrent.Name;
                        break;
                    // A failed torrent is dropped and the game returns to NeedInstall. The message
                    // box blocks until dismissed.
                    case MonoTorrent.Common.TorrentState.Error:
                        TorrentEngine.RemoveTorrent(TorrentManager);
                        UpdateGUI(GameStatus.NeedInstall);
                        MessageBox.Show("Se produjo un error descargando el instalador del cliente");
                        break;
                    case MonoTorrent.Common.TorrentState.Metadata:
                        ResumeTorrentVisible = false;
                        PauseTorrentVisible = false;
                        DownloadSpeed = "";
                        DownloadBar = 0;
                        DownloadInfo = "Inicializando Descarga";
                        break;
                }
            }
            else if (status == GameStatus.Installing)
            {
                DownloadSpeed = "";
                DownloadInfo = "Installing " + name;

            }
        }
        /// <summary>
        /// 0 is not a GameStatus member, so the default argument means keep the current status and
        /// only reapply its flags. Flags a case does not set keep their old value; Installing, for
        /// example, leaves both guide texts unchanged.
        /// </summary>
        private void UpdateGUI(GameStatus newStatus = 0)
        {
            if (newStatus > 0)
            {
                status = newStatus;
            }
                        
            // The version label is rebuilt on every call, so it follows LocalVersion after
            // installs, updates and uninstalls.
            Version = "Version " + LocalData.LocalVersion;

            switch (status)
            {
                case GameStatus.NeedInstall:
                    // Primary buttons
                    ResumeTorrentVisible = false;
                    PauseTorrentVisible = false;
                    CancelTorrentVisible = false;
                    CancelUpdateVisible = false;
                    InstallEnable = true;
                    
                    RemoveGameVisible = false;

                    InstallButtonVisible = true;                    
                    BrowseVisible = true;
                    FullCheckVisible = false;
                    PlayButtonVisible = false;
                    UpdateButtonVisible = false;
                    ProgressBarVisible = false;
                    DownloadSpeedVisible = false;
                    DownloadActionVisible = false;

                    SettingsVisible = false;
                    //messages
                    InstallGuideTextVisible = false;
                    DownloadGuideTextVisible = true;
                    break;
                case GameStatus.Downloading:
                    
                    CancelTorrentVisible = true;
                    CancelUpdateVisible = false;
                    InstallEnable = false;
                    RemoveGameVisible = false;

                    InstallButtonVisible = true;
                    ProgressBarVisible = true;
                    DownloadSpeedVisible = true;
                    DownloadActionVisible = true;
                    FullCheckVisible = false;
                    BrowseVisible = false;
                    PlayButtonVisible = false;
                    UpdateButtonVisible = false;

                    SettingsVisible = false;
                    //Messages
                    DownloadGuideTextVisible = false;
                    break;
                case GameStatus.Installing:
                    InstallButtonVisible = true;
                    ProgressBarVisible = true;
                    DownloadSpeedVisible = true;
                    DownloadActionVisible = true;
                    CancelTorrentVisible = true;
                    CancelUpdateVisible = false;
                    InstallEnable = false;
                    RemoveGameVisible = false;
                    FullCheckVisible = false;
                    BrowseVisible = false;
                    PlayButtonVisible = false;
                    UpdateButtonVisible = false;
                    SettingsVisible = false;
                    ResumeTorrentVisible = false;
                    PauseTorrentVisible = false;
                    break;
                case GameStatus.NeedUpdate:
                    ResumeTorrentVisible = false;
                    PauseTorrentVisible = false;
                    CancelTorrentVisible = false;
                    UpdateEnable = true;
                    RemoveGameVisible = true;

                    UpdateButtonVisible = true;
                    InstallButtonVisible = false;                    
                    BrowseVisible = false;
                    FullCheckVisible = false;
                    PlayButtonVisible = false;
                    ProgressBarVisible = false;
                    DownloadSpeedVisible = false;
                    DownloadActionVisible = false;
                    SettingsVisible = false;
                    break;
                case GameStatus.UpdateError:
                    ResumeTorrentVisible = false;
                    PauseTorrentVisible = false;
                    CancelTorrentVisible = false;
                    CancelUpdateVisible = false;
                    UpdateEnable = true;
                    RemoveGameVisible = false;

                    UpdateButtonVisible = true;
                    InstallButtonVisible = false;
                    BrowseVisible = false;
                    FullCheckVisible = false;
                    PlayButtonVisible = false;
                    // The bar and action area stay visible after a failed or cancelled update, so
                    // the text Refresh wrote there remains on screen.
                    ProgressBarVisible = true;
                    DownloadSpeedVisible = false;
                    DownloadActionVisible = true;
                    SettingsVisible = false;
                    break;
                case GameStatus.Updating:
                    ResumeTorrentVisible = false;
                    PauseTorrentVisible = false;
                    CancelTorrentVisible = false;
                    CancelUpdateVisible = true;
                    UpdateEnable = false;
                    RemoveGameVisible = false;

                    UpdateButtonVisible = true;                    
                    ProgressBarVisible = true;
                    DownloadActionVisible = true;
                    DownloadSpeedVisible = false;
                    FullCheckVisible = false;
                    BrowseVisible = false;
                    PlayButtonVisible = false;
                    InstallButtonVisible = false;
                    SettingsVisible = false;
                    break;
                case GameStatus.Ready:
                    ResumeTorrentVisible = false;
                    PauseTorrentVisible = false;
                    CancelTorrentVisible = false;
                    CancelUpdateVisible = false;

                    BrowseVisible = false;
                    InstallButtonVisible = false;
                    ProgressBarVisible = false;
                    DownloadSpeedVisible = false;
                    DownloadActionVisible = false;
                    UpdateButtonVisible = false;

                    RemoveGameVisible = true;
                    PlayButtonVisible = true;
                    // A full check is offered only when an updater exists. Settings appear only
                    // when the game lists some.
                    FullCheckVisible = this.isUpdateable;
                    SettingsVisible = this.ShowSettingsButton;
                    
                    InstallGuideTextVisible = true;
                    DownloadGuideTextVisible = false;
                    break;
            }
        }
        protected void NotifyPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local keeps it from changing between the null check and
            // the call if a handler unsubscribes on another thread.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Values start at 1 so that 0 can serve as UpdateGUI's keep-the-current-status argument,
        /// and so the newStatus &gt; 0 test there works.
        /// </summary>
        public enum GameStatus
        {
            NeedInstall = 1,
            Downloading = 2,
            Installing = 3,
            NeedUpdate = 4,
            UpdateError = 5,
            Updating = 6,
            Ready = 7
        }
    }
}
