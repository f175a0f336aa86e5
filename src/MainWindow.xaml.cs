using System.Collections.ObjectModel;
using System.Windows;

namespace PrinoLin
{
    /// <summary>
    /// The launcher's one window: it holds the signed-in user, the torrent engine and the games
    /// of the server's list.
    /// </summary>
    partial class MainWindow : Window
    {
        public User User = new User();
        public TorrentEngine TorrentEngine = new TorrentEngine();
        public ObservableCollection<Game> Games = new ObservableCollection<Game>();

        public MainWindow()
        {
            InitializeComponent();
        }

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
            Games.Clear();
        }
    }
}
