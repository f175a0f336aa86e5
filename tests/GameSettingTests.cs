/*
 * Checks that GameSetting gives defaults for an id with no file and reads back what it saved,
 * using the real settings folder.
 */
using System;
using System.IO;
using Xunit;

namespace PrinoLin.Tests
{
    public class GameSettingTests
    {
        [Fact]
        public void SavedValuesComeBackAndAnUnknownIdIsEmpty()
        {
            // A random id from one million up makes a clash with an existing game file unlikely.
            int id = new Random().Next(1000000, int.MaxValue);
            string file = Path.Combine(Utils.AppFolder, "game" + id + ".xml");
            try
            {
                var unknown = new GameSetting();
                unknown.Load(id);
                Assert.Equal("", unknown.GamePath);
                Assert.Equal(0, unknown.LocalVersion);

                unknown.GamePath = "/games/Some Game";
                unknown.LocalVersion = 7;
                unknown.Save();

                var loaded = new GameSetting();
                loaded.Load(id);
                Assert.Equal("/games/Some Game", loaded.GamePath);
                Assert.Equal(7, loaded.LocalVersion);
            }
            finally
            {
                // Runs even when an assertion fails, so no test file is left behind.
                File.Delete(file);
            }
        }
    }
}
