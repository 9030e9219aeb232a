/*
 * Covers multiplayer over System Link and Xbox LIVE with the game that every test shares. The
 * tests walk the menus with the keyboard and watch the session, the screen in front and the
 * message box text. They also write the four network messages into one packet and read them back.
 * Server types, filters and trial mode persist between tests in the same game. So each test sets
 * what it needs by name, and the LIVE test puts trial mode back in a finally block.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BattleHavoc.Game.Module.Menu;
using BattleHavoc.Networking;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace BattleHavoc.Tests
{
    public class NetworkTests
    {
        private readonly GameDriver game = GameDriver.Shared;

        /// <summary>Right on the selected select item until it shows the named value.</summary>
        private void Select(MainMenuView menu, string name)
        {
            // At most five presses of D cycle the select item; the assert fails the test if the
            // value never shows.
            for (int i = 0; i < 5 && ((SimpleSelectItem)menu.Selected).SelectedName != name; i++) game.Press(Keys.D);
            Assert.Equal(name, ((SimpleSelectItem)menu.Selected).SelectedName);
        }

        /// <summary>Main menu > Multiplayer with the named server type.</summary>
        private MainMenuView ToServerType(string name)
        {
            MainMenuView menu = game.ToMainMenu();
            menu.Choose("Multiplayer");
            // The multiplayer screen opens on its Server Type item, so Select acts on that item.
            Assert.Equal("Server Type", menu.SelectedText);
            Select(menu, name);
            return menu;
        }

        [Fact]
        public void SystemLinkCreateHostsTheMatchAndItsLobbyWaitsForMorePlayers()
        {
            MainMenuView menu = ToServerType("System Link");
            menu.Choose("Create Match");
            menu.Choose("Create Game");
            game.RunUntil(() => game.Module.SystemState == BattleHavocModule.BattleHavocSystemStates.Lobby && game.Field<bool>("IsMissionLoaded"), 20);

            NetworkSession session = game.Module.NetworkManager.ActiveSession;
            Assert.Equal(NetworkSessionType.SystemLink, session.SessionType);
            // The first four session properties, in order, are the mission's ID, 5, 0 and the
            // Elimination game type as an int.
            Assert.Equal(new int?[] { game.Module.CurrentMissionInformation.MissionID, 5, 0, (int)MultiplayerGameTypeEnum.Elimination },
                new[] { session.SessionProperties[0], session.SessionProperties[1], session.SessionProperties[2], session.SessionProperties[3] });

            // Both keyboard pads are in it: the host's A asks whether to start without the other slots
            // (a lobby of one says "More players must join"); No keeps waiting, B leaves.
            game.Run(0.5f);
            game.Press(Keys.Space);
            Assert.Equal("There are currently only 2 players in your 4 player game. Are you sure you would like to start the game?", GameDriver.MessageText);
            // Escape answers No, so the session stays in its lobby and the game stays in the Lobby
            // state.
            game.Press(Keys.Escape);
            game.Run(0.5f);
            Assert.Equal(NetworkSessionState.Lobby, session.SessionState);
            Assert.Equal(BattleHavocModule.BattleHavocSystemStates.Lobby, game.Module.SystemState);
            // A second Escape leaves the lobby, which ends the session and returns to the menu.
            game.Press(Keys.Escape);
            game.RunUntil(() => game.Module.SystemState == BattleHavocModule.BattleHavocSystemStates.Menu, 10);
            Assert.Null(game.Module.NetworkManager.ActiveSession);
        }

        [Fact]
        public void SystemLinkSearchesRetryForAHundredSecondsThenSayNoneWasFoundAndBCancels()
        {
            MainMenuView menu = ToServerType("System Link");
            menu.Choose("Custom Match");
            // The selected item on the custom match screen is set to Platforms before the search
            // starts.
            Select(menu, "Platforms");
            menu.Choose("Find Match");
            ConnectScreen connect = Assert.IsType<ConnectScreen>(menu.Active);
            // Custom Match passes its map choice to the connect screen as a filter, and no game
            // type filter.
            Assert.Equal(MultiplayerMapType.Platform, connect.FilterMapType);
            Assert.Null(connect.FilterGameType);
            game.Run(3);
            game.Press(Keys.Escape);
            Assert.IsType<CustomMatchScreen>(menu.Active);

            game.Press(Keys.Escape);
            menu.Choose("Quick Match");
            // Quick Match reuses the same connect screen object and clears its map filter.
            Assert.Same(connect, menu.Active);
            Assert.Null(connect.FilterMapType);
            // For 99 seconds no message shows; the next 6 seconds must bring the not-found
            // message, so the search gives up between 99 and 105 seconds.
            game.Run(99);
            Assert.Null(GameDriver.MessageText);
            game.RunUntil(() => GameDriver.MessageText != null, 6);
            Assert.Equal("Could not find a valid network session to join.", GameDriver.MessageText);
            // Dismissing the message returns to the multiplayer screen with no session left open.
            game.Press(Keys.Space);
            Assert.IsType<MultiplayerScreen>(menu.Active);
            Assert.Null(game.Module.NetworkManager.ActiveSession);
        }

        [Fact]
        public void XboxLiveChoicesAreRefusedInTrialAndToGamersNotOnLive()
        {
            MainMenuView menu = ToServerType("Xbox LIVE");
            menu.Choose("Quick Match");
            // In trial mode, LIVE is refused with a message before any search or session starts.
            Assert.Equal("You cannot play over Xbox LIVE while in Trial Mode. Please purchase the game to unlock this feature.", GameDriver.MessageText);
            game.Press(Keys.Space);

            // Trial mode is switched off to reach the membership checks, and finally turns it back
            // on, because later tests in the same game expect trial mode.
            Guide.IsTrialMode = false;
            try
            {
                foreach (string choice in new[] { "Quick Match", "Custom Match", "Create Match" })
                {
                    menu.Choose(choice);
                    // Custom Match and Create Match need a second choice on their own screen
                    // before LIVE is checked.
                    if (choice != "Quick Match") menu.Choose(choice == "Custom Match" ? "Find Match" : "Create Game");
                    game.RunUntil(() => GameDriver.MessageText != null, 2);
                    // Hosting fails on whether the gamer may play online; searching fails on LIVE
                    // membership.
                    Assert.Contains(choice == "Create Match" ? "is not allowed to play in online sessions" : "does not have a valid Xbox LIVE membership", GameDriver.MessageText);
                    game.Press(Keys.Space);
                    Assert.IsNotType<ConnectScreen>(menu.Active);
                    // After the refusal, Escape backs out of any screen the loop entered, so the
                    // next choice starts from the multiplayer screen.
                    if (!(menu.Active is MultiplayerScreen)) game.Press(Keys.Escape);
                }

                // An invite the engine accepts for gamers not on LIVE is refused once, not every frame.
                typeof(DreamscapeEngine.Game.GameModule).GetField("AcceptedInvitePending", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(game.Module, true);
                // The pending invite flag is set through reflection on the engine's GameModule, as
                // if an invite had been accepted.
                game.Run(0.2f);
                Assert.Contains("Failed to join invited session", GameDriver.MessageText);
                // The flag is cleared after the refusal, so the same message is not raised again
                // on later frames.
                Assert.False(game.Field<bool>("AcceptedInvitePending"));
                while (DreamscapeEngine.MessageBox.IsVisible) game.Press(Keys.Space);
                // Refusing the invite keeps the game in the menu with no session.
                Assert.Equal(BattleHavocModule.BattleHavocSystemStates.Menu, game.Module.SystemState);
                Assert.Null(game.Module.NetworkManager.ActiveSession);
            }
            finally { Guide.IsTrialMode = true; }
        }

        /// <summary>
        /// Copies every byte the writer produced into a new reader and rewinds it, as if the packet
        /// had arrived; the cast expects the writer to be backed by a MemoryStream.
        /// </summary>
        private static PacketReader Received(PacketWriter writer)
        {
            PacketReader reader = new PacketReader();
            reader.BaseStream.Write(((MemoryStream)writer.BaseStream).ToArray());
            reader.BaseStream.Position = 0;
            return reader;
        }

        [Fact]
        public void TheFourMessagesKeepTheirIdsAndReadBackWhatTheyWrite()
        {
            // Each message type and its handler report the same ID, 1001 to 1004 in the same
            // order.
            Assert.Equal(new ushort[] { 1001, 1002, 1003, 1004 }, new[] { new NM_Announcement().MessageID, new NM_EMPAction().MessageID,
                new NM_ShareFastestTimes().MessageID, new NM_RespawnTank().MessageID });
            Assert.Equal(new ushort[] { 1001, 1002, 1003, 1004 }, new[] { new MH_Announcement(game.Module).MessageID, new MH_EMPAction(game.Module).MessageID,
                new MH_ShareFastestTimes(game.Module).MessageID, new MH_RespawnTank(game.Module).MessageID });

            PacketWriter writer = new PacketWriter();
            // All four messages go into one packet, so each Read must stop exactly where its Write
            // ended.
            new NM_Announcement { GlobalAnnouncement = true, Announcement = "Tank Killer!", Color = new Color(255, 128, 0), Position = new Vector2(123.4f, -56.6f) }.Write(writer);
            new NM_EMPAction { Position = new Vector2(10.2f, 20.7f), Radius = 300, Attenuation = true, Duration = 2.37f }.Write(writer);
            new NM_RespawnTank { GamerID = 3, Position = new Vector2(-400.4f, 250) }.Write(writer);
            new NM_ShareFastestTimes { FastestTimes = new List<List<FastestTimeRecord>> {
                new List<FastestTimeRecord> { new FastestTimeRecord("A", 61.5f, true), new FastestTimeRecord("B", 70, false), new FastestTimeRecord("C", 80, true) },
                new List<FastestTimeRecord> { new FastestTimeRecord("D", 90, false) } } }.Write(writer);

            PacketReader reader = Received(writer);
            NM_Announcement announcement = new NM_Announcement();
            announcement.Read(reader);
            Assert.True(announcement.GlobalAnnouncement);
            Assert.Equal("Tank Killer!", announcement.Announcement);
            Assert.Equal(new Color(255, 128, 0), announcement.Color);
            // Positions come back as whole numbers rounded to the nearest: 123.4 becomes 123 and
            // -56.6 becomes -57.
            Assert.Equal(new Vector2(123, -57), announcement.Position);

            NM_EMPAction emp = new NM_EMPAction();
            emp.Read(reader);
            // 10.2 rounds down to 10 and 20.7 rounds up to 21, by the same rounding.
            Assert.Equal(new Vector2(10, 21), emp.Position);
            Assert.Equal(300, emp.Radius);
            Assert.True(emp.Attenuation);
            // The duration keeps only tenths and drops the rest: 2.37 comes back as 2.3, not 2.4.
            Assert.Equal(2.3f, emp.Duration, 3);

            NM_RespawnTank respawn = new NM_RespawnTank();
            respawn.Read(reader);
            Assert.Equal(3, respawn.GamerID);
            // -400.4 comes back as -400, and the gamer ID as written.
            Assert.Equal(new Vector2(-400, 250), respawn.Position);

            // Only live times are shared; each level's count is patched in place after its times.
            NM_ShareFastestTimes times = new NM_ShareFastestTimes();
            times.Read(reader);
            Assert.Equal(2, times.FastestTimes.Count);
            // In the first level, A and C are live and B is not, so only A and C return, with
            // their times.
            Assert.Equal(new[] { "A", "C" }, times.FastestTimes[0].ConvertAll(r => r.GamerTag));
            Assert.Equal(new[] { 61.5f, 80f }, times.FastestTimes[0].ConvertAll(r => r.Time));
            // The second level's only time, D, is not live, so that level returns empty; the level
            // itself is kept.
            Assert.Empty(times.FastestTimes[1]);
            // The reader ends exactly at the stream's end, so the four reads used every byte that
            // was written.
            Assert.Equal(reader.BaseStream.Length, reader.BaseStream.Position);
        }
    }
}
