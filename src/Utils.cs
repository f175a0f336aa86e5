using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.Xml;

namespace PrinoLin
{
    /// <summary>
    /// Downloads, logging and text helpers shared by the launcher. Downloads go through WebClient.
    /// </summary>
    static class Utils
    {
        /// <summary>The launcher's own folder under the user's application data.</summary>
        public static string AppFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PrinoLin"); }
        }

        /// <summary>An empty postData is a GET; any other is sent as the body of a POST.</summary>
        public static XmlDocument GetXMLFromUrl(string url, string postData)
        {
            using (var client = new WebClient())
            {
                return ToXml(postData == "" ? client.DownloadData(url) : client.UploadData(url, StrToByte(postData)));
            }
        }

        public static async Task<XmlDocument> GetHttpContent(string url, string postData)
        {
            using (var client = new WebClient())
            {
                return ToXml(postData == "" ? await client.DownloadDataTaskAsync(url) : await client.UploadDataTaskAsync(url, StrToByte(postData)));
            }
        }

        private static XmlDocument ToXml(byte[] data)
        {
            var xml = new XmlDocument();
            xml.Load(new MemoryStream(data));
            return xml;
        }

        public static BitmapImage DownloadResource(string url)
        {
            using (var client = new WebClient())
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(client.DownloadData(url));
                image.EndInit();
                image.Freeze();
                return image;
            }
        }

        /// <summary>Appends the time, the message and the exception to PrinoLin\error.log.</summary>
        public static void LogException(Exception e, string message)
        {
            Directory.CreateDirectory(AppFolder);
            File.AppendAllText(Path.Combine(AppFolder, "error.log"), DateTime.Now + " " + message + Environment.NewLine + e + Environment.NewLine);
        }

        public static byte[] StrToByte(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        public static string ByteToStr(byte[] data)
        {
            return Encoding.UTF8.GetString(data);
        }
    }
}
