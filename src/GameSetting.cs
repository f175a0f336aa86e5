/*
 * Keeps one game's installed version and folder as the two attributes of a single game element, in
 * an XML file named after the game's id. Load must run before Save, because only Load sets that
 * id.
 */
using System.IO;
using System.Xml;

namespace PrinoLin
{
    /// <summary>
    /// What is stored locally for one game: its installed version and folder, kept in
    /// PrinoLin\game{id}.xml under the user's application data.
    /// </summary>
    class GameSetting
    {
        public int LocalVersion { get; set; }

        public string GamePath { get; set; } = "";

        private int id;

        private string FilePath
        {
            get { return Path.Combine(Utils.AppFolder, "game" + id + ".xml"); }
        }

        public void Load(int id)
        {
            this.id = id;
            // With no file yet, the defaults stay: version 0 and an empty path.
            if (!File.Exists(FilePath)) return;

            var xml = new XmlDocument();
            xml.Load(FilePath);
            // GetAttribute gives an empty string for a missing attribute, and int.Parse rejects
            // that, so a file without a version throws here.
            LocalVersion = int.Parse(xml.DocumentElement.GetAttribute("version"));
            GamePath = xml.DocumentElement.GetAttribute("path");
        }

        public void Save()
        {
            var xml = new XmlDocument();
            var game = xml.CreateElement("game");
            game.SetAttribute("version", LocalVersion.ToString());
            game.SetAttribute("path", GamePath);
            xml.AppendChild(game);

            Directory.CreateDirectory(Utils.AppFolder);
            xml.Save(FilePath);
        }
    }
}
