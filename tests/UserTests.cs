/*
 * Tests User login against a local server that answers /launcher.php with a launcher document.
 * Each test varies the login element or the server's response.
 */
using System.Text;
using Xunit;

namespace PrinoLin.Tests
{
    public class UserTests
    {
        private static LocalServer Launcher(string login)
        {
            return new LocalServer(context =>
            {
                Assert.Equal("/launcher.php", context.Request.Url.AbsolutePath);
                // The query sends the name as typed, "ana". The reply's userdata has "Ana", which
                // a successful login adopts.
                Assert.Equal("ana", context.Request.QueryString["login"]);
                LocalServer.Answer(context, Encoding.UTF8.GetBytes(
                    "<launcher>" + login + "<userdata username=\"Ana\"/><games/></launcher>"));
            });
        }

        [Fact]
        public void AcceptedLoginTakesTheServersUserName()
        {
            using (Launcher("<login success=\"true\" retry=\"0\" ban=\"0\"/>"))
            {
                var user = new User { Username = "ana", Password = "pw" };
                Assert.True(user.Login());
                Assert.True(user.Logged);
                Assert.Equal("Ana", user.Username);
            }
        }

        [Fact]
        public void RefusedLoginReadsTriesLeftAndBan()
        {
            using (Launcher("<login success=\"false\" retry=\"2\" ban=\"30\"/>"))
            {
                var user = new User { Username = "ana", Password = "pw" };
                Assert.False(user.Login());
                Assert.False(user.Logged);
                // retry and ban are read from the refused login element as numbers, here 2 and 30.
                Assert.Equal(2, user.Retry);
                Assert.Equal(30, user.BanTime);
            }
        }

        [Fact]
        public void UnreachableServerIsNotARefusal()
        {
            using (new LocalServer(context => context.Response.StatusCode = 500))
            {
                var user = new User { Username = "ana", Password = "pw" };
                // True here means "not refused", not "logged in". Logged stays false because no
                // launcher document was read.
                Assert.True(user.Login());
                Assert.False(user.Logged);
            }
        }

        [Fact]
        public void RememberedLoginKeepsTheProtectedPasswordUntilLogout()
        {
            using (Launcher("<login success=\"true\" retry=\"0\" ban=\"0\"/>"))
            {
                var user = new User { Username = "ana", Password = "pw" };
                Assert.True(user.Login(true));
                // The remembered password is not stored as plain text. Yet LoadSetting below
                // recovers "pw" from it.
                Assert.NotEqual("pw", Properties.Settings.Default.Password);

                var stored = new User();
                Assert.True(stored.LoadSetting());
                Assert.Equal("ana", stored.Username);
                Assert.Equal("pw", stored.Password);

                user.Logout();
                Assert.False(user.Logged);
                // After Logout, nothing is left to load, so LoadSetting reports false.
                Assert.False(new User().LoadSetting());
            }
        }
    }
}
