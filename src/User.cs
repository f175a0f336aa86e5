/*
 * Manages a launcher account. Login sends the username and password as query parameters to a
 * remote launcher page, reads the XML reply, and then either marks the user logged in or records
 * the retry and ban counts. SaveSetting and LoadSetting persist the credentials in application
 * settings, with the password protected by Windows DPAPI, and Logout clears them.
 */
using System.Xml;
using System.Windows;
using System.ComponentModel;
using System.Security.Cryptography;

namespace PrinoLin
{
    public class User : INotifyPropertyChanged
    {
        public int Retry { get; set; }

        public int BanTime { get; set; }
        
        public bool Logged { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        static bool UseEncryption = true;

        XmlDocument xml = new XmlDocument();

        public User()
        {
            Logged = false;
        }

        public string GetUrl()
        {
            // Null fields become empty strings and each value is percent-escaped; for example,
            // Username "a b" with Password "x&y" yields "&login=a%20b&loginhash=x%26y".
            return "&login=" + System.Uri.EscapeDataString(Username ?? "") +
                   "&loginhash=" + System.Uri.EscapeDataString(Password ?? "");
        }

        public void SaveSetting()
        {
            var crypto = Password;

            if (UseEncryption && Password.Length > 0)
            {
                // Protect ties the ciphertext to the current Windows user, so only that account
                // can decrypt it; Base64 turns the bytes into a string the setting can hold. An
                // empty password is stored as it is.
                crypto = System.Convert.ToBase64String(ProtectedData.Protect(Utils.StrToByte(Password), null, DataProtectionScope.CurrentUser));
            }

            Properties.Settings.Default.Username = Username;
            Properties.Settings.Default.Password = crypto;
            Properties.Settings.Default.Save();
        }

        public void Logout()
        {
            Properties.Settings.Default.Username = "";
            Properties.Settings.Default.Password = "";
            Properties.Settings.Default.Save();
            Logged = false;
        }

        public bool LoadSetting()
        {
            Username = Properties.Settings.Default.Username;
            Password = Properties.Settings.Default.Password;

            // Reverses SaveSetting: a non-empty stored password is Base64-decoded and unprotected
            // back to plain text.
            if (Password.Length > 0 && UseEncryption)
            {
                Password = Utils.ByteToStr(ProtectedData.Unprotect(System.Convert.FromBase64String(Password), null, DataProtectionScope.CurrentUser));
            }
            
            return (Username.Length > 0 && Password.Length > 0);
        }

        public bool Login(bool Remember=false)
        {
            try
            {
                xml = Utils.GetXMLFromUrl("http://www.launcher-site.example/launcher.php?" + GetUrl(), ""); 
                // Only the first launcher/login element is read, and its success attribute must
                // equal the lowercase text true exactly.
                XmlNode login = xml.DocumentElement.SelectNodes("/launcher/login").Item(0);

                if (login.Attributes["success"].Value.Equals("true"))
                {
                    // SaveSetting runs before Username is overwritten below, so the stored name is
                    // the one the user typed, not the one the server returns.
                    if (Remember)
                        SaveSetting();

                    this.Username = xml.DocumentElement.SelectNodes("/launcher/userdata").Item(0).Attributes["username"].Value;
                    this.Logged = true;
                    return true;
                }

                // A refused login leaves Logged unchanged and returns false, with the server's
                // retry and ban figures kept for the caller.
                this.Retry = int.Parse(login.Attributes["retry"].Value);
                this.BanTime = int.Parse(login.Attributes["ban"].Value);
            }
            catch (System.Exception err)
            {
                Utils.LogException(err, "Login Error");
                this.Logged = false;
                return true;
            }

            return false;
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        
    }
}
