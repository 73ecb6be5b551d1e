/*
 * Tests the static Config class with xUnit, restoring defaults and deleting config.xml around each
 * test. The tests check that the data folders get created, that settings and users load from
 * hand-written XML, that defaults survive when there is no file, and that a save followed by a
 * load brings the same values back.
 */
namespace GatewayConfig.Tests
{
    using System;
    using System.IO;
    using Xunit;

    public class ConfigTests : IDisposable
    {
        /// <summary>
        /// Joined with a backslash, matching the path form the data-path test expects.
        /// </summary>
        private readonly string file = Config.GetDataPath() + @"\config.xml";

        // Config's fields are static: every test starts and ends on the defaults, with no config.xml.
        public ConfigTests()
        {
            // Cleaning up at construction too removes anything a previous test or run left behind.
            Dispose();
        }

        public void Dispose()
        {
            Reset();
            // File.Delete raises no error when the file is absent, so a fresh start needs no
            // check.
            File.Delete(file);
        }

        private static void Reset()
        {
            Config.AcceptTCPPort = 33399;
            Config.AcceptUDPPort = 33399;
            Config.AnonymousLogin = true;
            Config.users.Clear();
        }

        private static UserInfo User(string name, string hash)
        {
            UserInfo info = new UserInfo();
            info.Name = name;
            info.PasswordHash = hash;
            return info;
        }

        // The values that the Load and Save tests write: ports 4000 and 5000, AnonymousLogin off, ann and bob.
        private static void AssertLoaded()
        {
            Assert.Equal(4000, Config.AcceptTCPPort);
            Assert.Equal(5000, Config.AcceptUDPPort);
            Assert.False(Config.AnonymousLogin);
            Assert.Equal(2, Config.users.Count);
            Assert.Equal("h1", ((UserInfo) Config.users["ann"]).PasswordHash);
            Assert.Equal("h2", ((UserInfo) Config.users["bob"]).PasswordHash);
        }

        [Fact]
        public void GetDataPathCreatesTheFolderChain()
        {
            string path = Config.GetDataPath();
            // The folders must exist after the call, so GetDataPath is expected to create the
            // whole chain.
            Assert.EndsWith(@"\EsarWorks\EsarControl\Gateway", path);
            Assert.True(Directory.Exists(path));
        }

        [Fact]
        public void LoadReadsParamsAndUsersAndKeepsValuesWithoutAFile()
        {
            // With no file present, Load must keep the reset defaults rather than fail or clear
            // them.
            Config.Load();
            Assert.Equal(33399, Config.AcceptTCPPort);
            Assert.True(Config.AnonymousLogin);
            Assert.Empty(Config.users);

            // Entries with empty names sit between valid ones, so the later checks (all values
            // read, exactly two users) show that blank-named entries are skipped without ending
            // the read.
            File.WriteAllText(file,
                "<Gateway><Params>" +
                "<Param Name=\"ListenTCPport\" Value=\"4000\" />" +
                "<Param Name=\"\" Value=\"x\" />" +
                "<Param Name=\"ListenUDPport\" Value=\"5000\" />" +
                "<Param Name=\"AnonymousLogin\" Value=\"0\" />" +
                "</Params><Users>" +
                "<User Name=\"ann\" PwdHash=\"h1\" />" +
                "<User Name=\"\" PwdHash=\"h0\" />" +
                "<User Name=\"bob\" PwdHash=\"h2\" />" +
                "</Users></Gateway>");
            Config.Load();
            AssertLoaded();
        }

        [Fact]
        public void LoadReadsUsersAfterAUserWithItsOwnEndTag()
        {
            // ann has a separate end tag, bob is self-closing: reading must continue past the
            // first User element.
            File.WriteAllText(file,
                "<Gateway><Users><User Name=\"ann\" PwdHash=\"h1\"></User><User Name=\"bob\" PwdHash=\"h2\" /></Users></Gateway>");
            Config.Load();
            Assert.Equal(2, Config.users.Count);
            Assert.Equal("h2", ((UserInfo) Config.users["bob"]).PasswordHash);
        }

        [Fact]
        public void SaveThenLoadBringsBackPortsFlagAndUsers()
        {
            Config.AcceptTCPPort = 4000;
            Config.AcceptUDPPort = 5000;
            Config.AnonymousLogin = false;
            Config.users["ann"] = User("ann", "h1");
            Config.users["bob"] = User("bob", "h2");
            Config.Save();
            // Resetting between Save and Load proves that the values come from the file, not from
            // memory.
            Reset();
            Config.Load();
            AssertLoaded();
        }
    }
}
