/*
 * Runs the launcher window: it signs the user in, fetches the server's game list and hands each
 * button of the game panel to the selected game. A one-second dispatcher timer refreshes every
 * listed game. The MultiContext set as DataContext carries the user, the selected game and its
 * theme, so the bindings follow the selection. A sign-in stored in settings is used at startup,
 * and Logout empties the list and brings back the sign-in form.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml;

namespace PrinoLin
{
    /// <summary>
    /// The launcher's one window: it holds the signed-in user, the torrent engine and the games
    /// of the server's list, and joins them to the sign-in form, the game list and the game panel.
    /// </summary>
    partial class MainWindow : Window
    {
        public User User = new User();
        public TorrentEngine TorrentEngine = new TorrentEngine();
        /// <summary>
        /// Set as GameList's item source, so each Add or Clear shows in the list at once.
        /// </summary>
        public ObservableCollection<Game> Games = new ObservableCollection<Game>();

        private readonly MultiContext Context = new MultiContext();
        private readonly DispatcherTimer RefreshTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };

        public MainWindow()
        {
            InitializeComponent();
            Context.User = User;
            DataContext = Context;
            GameList.ItemsSource = Games;

            // Refresh moves downloads and updates on screen and finishes them.
            RefreshTimer.Tick += (sender, e) =>
            {
                // DispatcherTimer raises Tick on the window's dispatcher, so each Refresh call
                // runs on the UI thread.
                foreach (Game game in Games)
                {
                    game.Refresh();
                }
            };
            RefreshTimer.Start();

            // When LoadSetting returns true, sign-in goes ahead at startup without the form, with
            // remember passed as false.
            if (User.LoadSetting())
            {
                SignIn(false);
            }
        }

        private void Login_Click(object sender, RoutedEventArgs e)
        {
            User.Username = UserName.Text;
            User.Password = Password.Password;
            // IsChecked is a nullable bool, so only a ticked box asks to remember.
            SignIn(Remember.IsChecked == true);
        }

        private async void SignIn(bool remember)
        {
            // Two failures are told apart. A false return from Login is shown as access denied,
            // with the retries and ban time left. A true return with Logged still false is shown
            // as no connection to the server.
            if (!User.Login(remember))
            {
                Message.Text = "Acceso denegado. Intentos restantes: " + User.Retry + ". Tiempo de bloqueo: " + User.BanTime;
                return;
            }
            if (!User.Logged)
            {
                Message.Text = "No se pudo conectar con el servidor.";
                return;
            }

            // The form gives way to the session and game area before the list arrives.
            Message.Text = "";
            LoginForm.Visibility = Visibility.Collapsed;
            Session.Visibility = Visibility.Visible;
            GameArea.Visibility = Visibility.Visible;
            await LoadGames();
        }

        private async Task LoadGames()
        {
            // The empty postData makes GetXMLFromUrl send a GET, with the user's query string from
            // GetUrl appended to the address.
            XmlDocument xml = Utils.GetXMLFromUrl("http://www.launcher-site.example/launcher.php?" + User.GetUrl(), "");
            foreach (XmlNode node in xml.SelectNodes("/launcher/games/game"))
            {
                Game game = new Game();
                try
                {
                    // A game whose Load throws is skipped, so only games that loaded are added, in
                    // the server's order.
                    await game.Load(node);
                }
                catch (Exception)
                {
                    // Load has logged it; the game is left out.
                    continue;
                }
                Games.Add(game);
            }
        }

        private void GameList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The previous game's browser is hidden before the selection moves on.
            if (Context.Game != null)
            {
                Context.Game.HideBrowser();
            }

            Game game = GameList.SelectedItem as Game;
            Context.Game = game;
            // A cleared selection also clears the theme, so no game's theme stays bound.
            Context.Theme = game == null ? null : game.Theme;
            if (game != null)
            {
                game.Selected();
            }
        }

        /// <summary>
        /// Each handler acts on Context.Game, so these buttons rely on a game being selected.
        /// </summary>
        private void Install_Click(object sender, RoutedEventArgs e) { Context.Game.Install(TorrentEngine); }
        private void Browse_Click(object sender, RoutedEventArgs e) { Context.Game.Browse(); }
        private void Play_Click(object sender, RoutedEventArgs e) { Context.Game.Play(); }
        private void Update_Click(object sender, RoutedEventArgs e) { Context.Game.Update(); }
        private void FullCheck_Click(object sender, RoutedEventArgs e) { Context.Game.Update(true); }
        private void Remove_Click(object sender, RoutedEventArgs e) { Context.Game.Uninstall(); }
        private void Pause_Click(object sender, RoutedEventArgs e) { Context.Game.PauseTorrent(); }
        private void Resume_Click(object sender, RoutedEventArgs e) { Context.Game.ResumeTorrent(); }
        private void CancelInstallation_Click(object sender, RoutedEventArgs e) { Context.Game.CancelInstallation(); }
        private void CancelUpdate_Click(object sender, RoutedEventArgs e) { Context.Game.CancelUpdate(); }

        public void SaveGameData()
        {
            foreach (Game game in Games)
            {
                game.LocalData.Save();
            }
        }

        public void Logout()
        {
            User.Logout();
            // Clearing the selection first runs GameList_SelectionChanged, which hides the current
            // game's browser and nulls Context.Game and Context.Theme before the games are
            // removed.
            GameList.SelectedItem = null;
            Games.Clear();

            // Only the password box is emptied; the user name stays in the form.
            Password.Clear();
            GameArea.Visibility = Visibility.Collapsed;
            Session.Visibility = Visibility.Collapsed;
            LoginForm.Visibility = Visibility.Visible;
        }
    }
}
