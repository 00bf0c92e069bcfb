using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace BifrostGateway.Tests
{
    public sealed class GatewayTests : IDisposable
    {
        private const string TwoServers = @"{""Servers"":[
            {""Name"":""Home"",""Address"":""home.test"",""Port"":2480,""Password"":""secret""},
            {""Name"":""Wild"",""Address"":""wild.test"",""Port"":2490}]}";

        private readonly Host _host = new Host();

        public void Dispose()
        {
            // The panel keeps its editor open across plug-ins, as it keeps all its state in statics.
            if (_host.Texts().Contains("Cancel")) _host.Click("Cancel");
            _host.Dispose();
        }

        // 1. Start

        [Fact]
        public void StartWritesDefaultSettingsLoadsUsableServersAndLogsReady()
        {
            _host.WriteServers(@"{""Servers"":[{""Address"":""home.test""},{""Address"":""""},{""Address"":""wild.test"",""Port"":2490}]}");
            _host.Start();

            Assert.Contains("[Info:Bifrost Gateway] Bifrost Gateway 1.0.1 ready with 2 server(s).", _host.Log);
            string settings = File.ReadAllText(_host.SettingsFile);
            foreach (string line in new[] { "[General]", "Enabled = True", "RefreshSeconds = 30", "[Layout]", "PanelWidth = 460", "PanelLeft = 40", "PanelTop = 60" })
                Assert.Contains(line, settings);
            string[] texts = _host.Texts();
            Assert.Contains("home.test:2480", texts);
            Assert.Contains("wild.test:2490", texts);
        }

        [Fact]
        public void ServersFileThatIsNotJsonGivesAWarningAndAnEmptyList()
        {
            _host.WriteServers("this is not json");
            _host.Start();

            Assert.Contains("[Warning:Bifrost Gateway] Could not read bifrost_config.json:", _host.Log);
            Assert.Contains("ready with 0 server(s)", _host.Log);
            Assert.Contains("No servers yet. Add one below.", _host.Texts());
        }

        // 2. The panel

        [Fact]
        public void PanelIsDrawnOnTheMainMenuAndOnCharacterSelectOnly()
        {
            _host.Start();
            Assert.Contains("Add server", _host.Texts());

            FejdStartup.instance.m_mainMenu.SetActive(false);
            FejdStartup.instance.m_characterSelectScreen.SetActive(true);
            Assert.Contains("Add server", _host.Texts());

            FejdStartup.instance.m_characterSelectScreen.SetActive(false);
            Assert.Empty(_host.Frame());
        }

        [Fact]
        public void PanelIsNotDrawnWhenDisabledInTheSettingsFile()
        {
            _host.WriteSettings("[General]\nEnabled = false\n");
            _host.Start();

            Assert.Empty(_host.Frame());
        }

        [Fact]
        public void PanelIsNotDrawnOnceInTheWorld()
        {
            _host.WriteServers(TwoServers);
            _host.Start();
            _host.Click("home.test:2480");
            FejdStartup.instance.JoinServer();

            Assert.Empty(_host.Frame());
        }

        [Fact]
        public void PanelWidthIsHeldToNineHundred()
        {
            _host.WriteSettings("[Layout]\nPanelWidth = 2000\n");
            _host.Start();

            Assert.Equal(900f - 48f, _host.Frame().First(d => d.Text.StartsWith("Click a realm")).Rect.width);
        }

        // 3. Live status

        [Fact]
        public void RefreshReadsTheBackendAgain()
        {
            _host.WriteServers(TwoServers);
            _host.Start();
            _host.Report("wild.test:2490", OnlineStatus.Online, 3, 10, Version.CurrentVersion);
            _host.Click("Refresh");
            Assert.Contains("3/10", _host.Texts());

            _host.Report("wild.test:2490", OnlineStatus.Online, 4, 10, Version.CurrentVersion);
            Assert.Contains("3/10", _host.Texts());
            _host.Click("Refresh");
            Assert.Contains("4/10", _host.Texts());
        }

        [Fact]
        public void StatusShowsFullOfflineVersionWarningAndTheGoldDotOfASavedPassword()
        {
            _host.WriteServers(@"{""Servers"":[{""Address"":""full.test""},{""Address"":""down.test""},
                {""Address"":""new.test""},{""Address"":""locked.test"",""Password"":""pw""}]}");
            _host.Start();
            _host.Report("full.test:2480", OnlineStatus.Online, 10, 10);
            _host.Report("down.test:2480", OnlineStatus.Offline);
            _host.Report("new.test:2480", OnlineStatus.Online, 0, 10, new GameVersion(9, 8, 7));
            _host.Report("locked.test:2480", OnlineStatus.Online, 1, 10, Version.CurrentVersion);
            _host.Click("Refresh");

            var drawn = _host.Frame();
            Assert.Equal(GatewayTheme.RedText, drawn.Single(d => d.Text == "10/10  full").Color);
            Assert.Equal(GatewayTheme.RedText, drawn.Single(d => d.Text == "offline").Color);
            Assert.Contains(drawn, d => d.Text == "0/10");
            Assert.Contains(drawn, d => d.Text == "\u26A0 v9.8.7");
            Assert.Equal(GatewayTheme.GoldText, drawn.Single(d => d.Text == "\u25CF 1/10").Color);
            Assert.Single(drawn, d => d.Text.StartsWith("\u26A0"));
        }

        [Fact]
        public void StatusSaysMatchmakingNotReadyBeforeTheBackendIsUp()
        {
            MultiBackendMatchmaking.Instance = null;
            _host.WriteServers(TwoServers);
            _host.Start();
            _host.Click("Refresh");

            Assert.Equal(2, _host.Texts().Count(t => t.EndsWith("matchmaking not ready")));
        }

        // 4. Join

        [Fact]
        public void RowClickSuppliesTheSavedPasswordAndOpensCharacterSelect()
        {
            _host.WriteServers(TwoServers);
            _host.Start();
            _host.Click("home.test:2480");

            Assert.Equal("secret", FejdStartup.ServerPassword);
            Assert.False(FejdStartup.instance.m_mainMenu.activeSelf);
            Assert.True(FejdStartup.instance.m_characterSelectScreen.activeSelf);
            Assert.Contains("Select your character to join Home with its saved password...", _host.Texts());
        }

        // 5. Add

        [Fact]
        public void AddServerTypedFieldsAndSavePutTheServerIntoTheFile()
        {
            _host.WriteServers(TwoServers);
            _host.Start();
            _host.Click("Add server");
            _host.Type(0, "Third");
            _host.Type(1, "third.test");
            _host.Type(2, "2500");
            _host.Type(3, "pw");
            _host.Click("Save");

            var saved = _host.SavedServers();
            Assert.Equal(new[] { "Home", "Wild", "Third" }, saved.Select(s => s.Name));
            Assert.Equal("third.test:2500", saved[2].Endpoint);
            Assert.Equal("pw", saved[2].Password);
            Assert.Contains("third.test:2500", _host.Texts());
        }

        [Theory]
        [InlineData("", "2480", "Address is required.")]
        [InlineData("third.test", "70000", "Port must be between 1 and 65535.")]
        public void SaveOfAnUnusableServerKeepsTheEditorOpenAndWritesNothing(string address, string port, string problem)
        {
            _host.WriteServers(TwoServers);
            _host.Start();
            _host.Click("Add server");
            _host.Type(1, address);
            _host.Type(2, port);
            _host.Click("Save");

            string[] texts = _host.Texts();
            Assert.Contains(problem, texts);
            Assert.Contains("Save", texts);
            Assert.Equal(2, _host.SavedServers().Count);
        }

        [Fact]
        public void SaveThatCannotWriteTheFileSaysSoAndKeepsTheEditorOpen()
        {
            Directory.CreateDirectory(BepInEx.Paths.PluginPath);
            File.WriteAllText(Path.Combine(BepInEx.Paths.PluginPath, "BifrostGateway"), "a file where the folder goes");
            _host.Start();
            _host.Click("Add server");
            _host.Type(1, "third.test");
            _host.Click("Save");

            string[] texts = _host.Texts();
            Assert.Contains(texts, t => t.StartsWith("Added, but could not write bifrost_config.json: "));
            Assert.Contains("Save", texts);
        }

        // 6. Edit

        [Fact]
        public void PencilAndSaveReplaceThatServerInTheFile()
        {
            _host.WriteServers(TwoServers);
            _host.Start();
            _host.Click("\u270E", 1);
            _host.Type(0, "Wilder");
            _host.Click("Save");

            Assert.Equal(new[] { "Home", "Wilder" }, _host.SavedServers().Select(s => s.Name));
            Assert.Equal("wild.test:2490", _host.SavedServers()[1].Endpoint);
        }

        [Fact]
        public void CancelLeavesTheListAndTheFileAsTheyWere()
        {
            _host.WriteServers(TwoServers);
            _host.Start();
            _host.Click("Edit first");
            _host.Type(0, "Changed");
            _host.Click("Cancel");

            Assert.Equal(TwoServers, File.ReadAllText(_host.ServersFile));
            string[] texts = _host.Texts();
            Assert.DoesNotContain("Save", texts);
            Assert.Contains("<color=#EAF2FA>Home</color>", texts);
        }

        // 7. Delete

        [Fact]
        public void DeleteTakesTheServerOutOfTheFile()
        {
            _host.WriteServers(TwoServers);
            _host.Start();
            _host.Click("Edit first");
            _host.Click("Delete");

            Assert.Equal(new[] { "Wild" }, _host.SavedServers().Select(s => s.Name));
            Assert.DoesNotContain("home.test:2480", _host.Texts());
        }

        // 8. The saved password is cleared

        [Fact]
        public void SavedPasswordIsSentWithTheHandshakeAndClearedAfterIt()
        {
            _host.WriteServers(TwoServers);
            _host.Start();
            _host.Click("home.test:2480");
            FejdStartup.instance.JoinServer();

            Assert.Contains("Handshake with home.test:2480: password \"secret\" sent", _host.Log);
            Assert.Equal("", FejdStartup.ServerPassword);
        }

        [Fact]
        public void SavedPasswordIsClearedOnGoingBackFromCharacterSelect()
        {
            _host.WriteServers(TwoServers);
            _host.Start();
            _host.Click("home.test:2480");
            FejdStartup.instance.OnSelelectCharacterBack();

            Assert.Equal("", FejdStartup.ServerPassword);
            Assert.True(FejdStartup.instance.m_mainMenu.activeSelf);
        }
    }
}
