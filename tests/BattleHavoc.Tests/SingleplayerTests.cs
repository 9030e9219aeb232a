/*
 * Drives the single-player mode end to end through the shared game driver: stage select, a stage's
 * clock, respawn and pause menu, then finishing a stage. Each test first writes a save for the
 * master player, then goes through the main menu and hint screen with ToStageSelect, and loads the
 * selected stage with StartStage. The private properties re-read the module's state on every
 * access, so they always reflect the current frame rather than a value taken when the test began.
 * The tests share one running game, so each one leaves the game at a menu or the stage select.
 */
using System.IO;
using System.Linq;
using BattleHavoc.Game.Entities;
using BattleHavoc.Game.Entities.Units;
using BattleHavoc.Game.Module.Menu;
using BattleHavoc.Game.Module.Singleplayer;
using DreamscapeEngine;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities.Management;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace BattleHavoc.Tests
{
    public class SingleplayerTests
    {
        /// <summary>
        /// One game instance is shared by every test class, so each test must start from the menu
        /// through ToMainMenu instead of assuming a fresh game.
        /// </summary>
        private readonly GameDriver game = GameDriver.Shared;

        private StageSelector Selector { get { return game.Field<StageSelector>("SingleplayerStageSelector"); } }
        private Tank PlayerTank { get { return game.Field<Tank>("SinglePlayerTank"); } }
        private float Clock { get { return game.Field<float>("CurrentStageDuration"); } }
        private bool Loaded { get { return game.Field<bool>("IsMissionLoaded") && !game.Module.IsLoadingActive; } }

        /// <summary>Root > Singleplayer, past the hint screen, to the stage selector (with the given save of the first stage).</summary>
        private void ToStageSelect(float firstStageBestTime)
        {
            MainMenuView menu = game.ToMainMenu();
            // The save is written before entering Singleplayer so the stage selector reads it on
            // load. A best time above zero marks stage 1 complete, and 0 leaves it incomplete.
            SingleplayerSaveData save = new SingleplayerSaveData(GameModule.MasterPlayer);
            save.GetStageStatistics(0).IsComplete = firstStageBestTime > 0;
            save.GetStageStatistics(0).BestTime = firstStageBestTime;
            save.Save();

            menu.Choose("Singleplayer");
            game.RunUntil(() => game.Field<SinglePlayerLoadScreen>("SingleplayerLoadingScreen") != null && !game.Module.IsLoadingActive, 30);
            SinglePlayerLoadScreen hints = game.Field<SinglePlayerLoadScreen>("SingleplayerLoadingScreen");
            Assert.True(hints.IsActive);
            // The shown hint must be one of the stored hints once each literal backslash-n in them
            // is turned into a real newline.
            Assert.Contains(GameDriver.Private<string>(hints, "Hint"), GameDriver.Private<string[]>(hints, "Hints").Select(h => h.Replace("\\n", "\n")));
            game.Press(Keys.Space);
            game.RunUntil(() => !hints.IsActive && Selector.IsActive, 2);
            // The extra half second lets the selector settle before the first key press.
            game.Run(0.5f);
        }

        /// <summary>A on the selected stage, then until it is loaded.</summary>
        private void StartStage()
        {
            game.Press(Keys.Space);
            // Waits for both the mission flag and the end of loading, and for the selector to
            // close, with up to 30 s for the load.
            game.RunUntil(() => Loaded && !Selector.IsActive, 30);
        }

        [Fact]
        public void StageSelectShowsHintsStagesWithMedalsLocksAndTheBestTimesPanel()
        {
            // The first stage was finished in 70 s: over its 60 s bronze time, so no medal and stage 2 stays locked.
            ToStageSelect(70);
            // 70 s shows as 1:10:00 on the selector and, below, on the best-times panel.
            Assert.Equal("YOUR BEST: 1:10:00", GameDriver.Private<string>(Selector, "SelectedStageBestTime"));
            Assert.Equal(0, GameDriver.Private<int>(Selector, "SelectedStage"));

            game.Press(Keys.F);
            object panel = GameDriver.Private<object>(Selector, "BestTimesPanel");
            Assert.True(GameDriver.Private<bool>(panel, "IsActive"));
            Assert.Equal("Your Best Time: 1:10:00", GameDriver.Private<string>(panel, "YourBestTimeString"));
            // The 70 s best time is also in the level's fastest-times list under the master
            // player's name.
            Assert.Contains(FastestTimeManager.GetFastestTimesForLevel(0), r => r.Time == 70 && r.GamerTag == GameModule.MasterPlayer.Name);
            game.Run(0.5f);
            game.Press(Keys.Escape);
            game.RunUntil(() => !GameDriver.Private<bool>(panel, "IsActive"), 1);
            Assert.True(Selector.IsActive);

            // Stage 2 is locked by the medal rule and stage 3 by the trial: A gives a message and loads nothing.
            foreach (string message in new[] { "You must earn a medal in Stage 1", "not available in the trial version" })
            {
                // Each pass moves one stage right: first to stage 2, then to stage 3. The second
                // Space dismisses the message before checking that nothing was loaded.
                game.Press(Keys.D);
                game.Press(Keys.Space);
                Assert.Contains(message, GameDriver.MessageText);
                game.Press(Keys.Space);
                game.Run(0.5f);
                Assert.True(Selector.IsActive);
                Assert.False(game.Field<bool>("IsMissionLoaded"));
            }

            game.Press(Keys.Escape);
            game.RunUntil(() => game.Module.SystemState == BattleHavocModule.BattleHavocSystemStates.Menu && !game.Module.IsLoadingActive, 5);
        }

        [Fact]
        public void AStageLoadsRunsItsClockTimesOutRespawnsAndRestartsOrLeavesFromThePauseMenu()
        {
            ToStageSelect(0);
            StartStage();
            Assert.Equal(0, game.Field<int>("SingleplayerStage"));
            Assert.NotNull(game.Module.ActiveMission);
            Assert.True(Tank.ActiveTanks.Contains(PlayerTank) && PlayerTank.IsImplemented);

            // The objective panel holds the clock and the tank until A.
            game.Run(1);
            // While the objective panel shows, one second passes and the clock stays at 0 with the
            // tank's input frozen.
            Assert.Equal(0, Clock);
            Assert.True(PlayerTank.FreezeInput);
            game.Press(Keys.Space);
            Assert.False(PlayerTank.FreezeInput);
            game.Run(2);
            // Two seconds after A the clock reads about 2, with a small window for frame timing.
            Assert.InRange(Clock, 1.9f, 2.2f);

            // At the bronze time the out-of-time panel pauses the game; A carries on, B retries.
            game.RunUntil(() => game.Module.IsGamePaused, 60);
            // The pause comes at the 60 s bronze time, within one frame.
            Assert.InRange(Clock, 60, 60.1f);
            game.Press(Keys.Space);
            game.Run(1);
            Assert.InRange(Clock, 60.9f, 61.2f);
            Assert.False(game.Module.IsGamePaused);
            // Lets the clock pass 61.5 s before the tank is destroyed, so the respawn check starts
            // from a running stage.
            game.RunUntil(() => Clock >= 61.5f, 1);

            // Destroyed, the tank comes back 5 s later.
            PlayerTank.DamageModule.ApplyDamage(10000, null);
            Assert.True(PlayerTank.IsDestroyed);
            // 4.8 s still destroyed, and destroyed no longer at 5.1 s, brackets the 5 s respawn.
            game.Run(4.8f);
            Assert.True(PlayerTank.IsDestroyed);
            game.Run(0.3f);
            Assert.False(PlayerTank.IsDestroyed);

            // Start pauses; Restart Stage starts the stage again from its objective panel.
            game.Press(Keys.Tab);
            SPMenu pause = game.Field<SPMenu>("SinglePlayerMenu");
            MainMenuView pauseMenu = new MainMenuView(game, "SinglePlayerMenu");
            Assert.True(pause.IsActive && game.Module.IsGamePaused);
            float paused = Clock;
            game.Run(1);
            // A second of play while paused leaves the clock exactly where it was.
            Assert.Equal(paused, Clock);
            pauseMenu.Choose("Restart Stage");
            Assert.False(pause.IsActive);
            Assert.Equal(0, Clock);
            Assert.True(game.Field<ObjectiveDisplay>("SinglePlayerObjectiveDisplay").IsActive);
            // After a restart the tank again carries the default weapon among its primary devices.
            Assert.Contains(PlayerTank.Inventory.GetDeviceList(DreamscapeEngine.Game.Objects.Devices.DeviceUsageType.Primary).Devices,
                d => d is BattleHavoc.Game.Objects.Devices.Types.DefaultWeapon);

            // Leave Game goes back to the stage select, unloading the stage.
            game.Press(Keys.Space);
            game.Press(Keys.Tab);
            pauseMenu.Choose("Leave Game");
            // Waits for the overlay's alpha to reach 0, so the fade back to the selector has
            // finished before the mission is checked.
            game.RunUntil(() => Selector.IsActive && game.Module.OverlayColor.A == 0, 2);
            Assert.Null(game.Module.ActiveMission);
        }

        [Fact]
        public void TheExitCountsOnlyWithEveryTargetDestroyedAndRecordsTheTimeMedalAndBothFiles()
        {
            ToStageSelect(0);
            StartStage();
            // Dismisses the objective panel and lets a second pass so the clock is running before
            // the entities are placed.
            game.Press(Keys.Space);
            game.Run(1);

            EntityFactory factory = game.Module.EntityFactory;
            SinglePlayerTarget[] targets = Enumerable.Range(0, 3).Select(i =>
                (SinglePlayerTarget)factory.Request(EntityTypeLibrary.GetType("SinglePlayerTarget"), null)).ToArray();
            // Targets sit at x 300, 400 and 500 on y 100, away from the tank.
            for (int i = 0; i < 3; i++) targets[i].SetPosition(new Vector2(300 + 100 * i, 100));
            SinglePlayerExit exit = (SinglePlayerExit)factory.Request(EntityTypeLibrary.GetType("SinglePlayerExit"), null);

            // With targets left, the exit is refused.
            exit.SetPosition(PlayerTank.Position);
            game.Run(0.2f);
            Assert.False(game.Module.IsGamePaused);

            // 20 damage from the player tank destroys each target, so the count reads 3/3.
            foreach (SinglePlayerTarget t in targets) t.DamageModule.ApplyDamage(20, PlayerTank);
            Assert.Equal("3/3", game.Field<string>("CurrentStageTargetString"));
            // The exit is placed on the tank a second time so the touch is checked again now that
            // no targets are left.
            exit.SetPosition(PlayerTank.Position);
            game.RunUntil(() => game.Module.IsGamePaused, 1);
            object exitDisplay = game.Field<object>("SingleplayerExitDisplay");
            Assert.True(GameDriver.Private<bool>(exitDisplay, "IsActive"));

            // Well under the 30 s gold time: best time, gold medal, Golden Touch; the all-gold setting needs every stage.
            float time = Clock;
            Assert.InRange(time, 1, 5);
            Assert.Equal(SingleplayerMedal.MedalType.Gold, GameDriver.Private<SingleplayerMedal.MedalType>(exitDisplay, "MedalType"));
            Assert.True(GameModule.MasterPlayer.Awards.First(a => a.ID == 7).Unlocked);
            Assert.NotEqual(1, GameModule.MasterPlayer.Settings[0]);

            game.Run(0.2f);
            SingleplayerSaveData saved = SingleplayerSaveData.Load(GameModule.MasterPlayer);
            Assert.True(saved.GetStageStatistics(0).IsComplete);
            // The saved best time must equal the clock value exactly, not just closely.
            Assert.Equal(time, saved.GetStageStatistics(0).BestTime);
            string times = File.ReadAllText(Path.Combine(GlobalStorageManager.RootPath, "times_cache.dat"));
            // The "R" round-trip format with the invariant culture gives the exact text a float is
            // stored as, so the time written to the shared times file can be found.
            Assert.Contains(time.ToString("R", System.Globalization.CultureInfo.InvariantCulture), times);

            // Beaten under bronze, so A goes on to the next stage.
            game.Press(Keys.Space);
            game.RunUntil(() => Loaded, 30);
            Assert.Equal(1, game.Field<int>("SingleplayerStage"));
            // Stage index 1 starts with its own target count of 0/5.
            Assert.Equal("0/5", game.Field<string>("CurrentStageTargetString"));
        }
    }
}
