/*
 * Plays the tutorial step by step on the shared game, placing by hand the waypoints, doors and
 * targets each step expects. PlayTo starts the tutorial, widens the level and adds both doors,
 * then moves through Steps in order with Advance. Advance acts, waits for Step to become the next
 * entry, and clears the panels that step opens. Reach, LookAtTheTargets, SelectTheChainGun and
 * DestroyTargets are the acts for the steps in turn, so a test can stop at any step and then check
 * what the next act changes.
 */
using System.Linq;
using BattleHavoc.Game.Entities;
using BattleHavoc.Game.Entities.Units;
using BattleHavoc.Game.Module.Menu;
using BattleHavoc.Game.Objects.Devices.Types;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Game.Entities.Management;
using DreamscapeEngine.Game.Objects.Devices.Management;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using MessageBox = DreamscapeEngine.MessageBox;

namespace BattleHavoc.Tests
{
    /// <summary>
    /// The tutorial (Root > Tutorial). Its level is not written (an empty 1280x720 level, where the tank
    /// falls from the middle), so the waypoints, doors and targets the level would place are made
    /// through the game's entity plugin where the tank is.
    /// </summary>
    public class TutorialTests
    {
        private readonly GameDriver game = GameDriver.Shared;

        private BattleHavocModule Module { get { return game.Module; } }
        private Tank Tank { get { return game.Field<Tank>("TutorialTank"); } }
        private string Step { get { return game.Field<object>("CurrentTutorialStep").ToString(); } }
        private bool JumpJets { get { return GameDriver.Private<bool>(Tank, "JumpJetsEnabled"); } }
        /// <summary>
        /// The order the tutorial moves through; Advance takes the next step from here. The index
        /// matches a waypoint's or target's TriggerStep, so step 1 is Shooting.
        /// </summary>
        private static readonly string[] Steps = { "Driving", "Shooting", "Flying", "FlyingMeter", "UseCamera", "SelectChainGun", "DestroyTargets", "Complete" };

        /// <summary>Root > Tutorial, until the level is loaded and its first panel shows.</summary>
        private void StartTutorial()
        {
            MainMenuView menu = game.ToMainMenu();
            // Clears any panel still showing before the menu is moved, so the W presses reach the
            // menu.
            ReadPanels();
            // Moves up at most 10 times, until Tutorial is the selected entry.
            for (int i = 0; i < 10 && menu.SelectedText != "Tutorial"; i++) game.Press(Keys.W);
            game.Press(Keys.Space);
            game.RunUntil(() => Module.SystemState == BattleHavocModule.BattleHavocSystemStates.Tutorial && !Module.IsLoadingActive
                && Module.ImageOverlayManager.IsOverlayActive, 30);
        }

        /// <summary>A on each panel shown until none is left.</summary>
        private void ReadPanels()
        {
            // At most 20 panels are dismissed, 0.3 s apart, before waiting up to 2 s for the
            // overlay to close.
            for (int i = 0; i < 20 && Module.ImageOverlayManager.IsOverlayActive; i++)
            {
                game.Run(0.3f);
                game.Press(Keys.Space);
            }
            game.RunUntil(() => !Module.ImageOverlayManager.IsOverlayActive, 2);
        }

        private T Place<T>(string name, Vector2 at) where T : Entity
        {
            T e = (T)Module.EntityFactory.Request(EntityTypeLibrary.GetType(name), null);
            e.SetPosition(at);
            return e;
        }

        /// <summary>The tank comes down on the step's waypoint (each step's in its own place), which reports it.</summary>
        private TutorialCheckpoint Reach(byte step)
        {
            // Step 3's waypoint goes to (600, 500) and the tank to (600, 480), just above it, so
            // the tank comes down onto it.
            TutorialCheckpoint waypoint = Place<TutorialCheckpoint>("TutorialCheckpoint", new Vector2(300 + step * 100, 500));
            waypoint.TriggerStep = step;
            Tank.SetPosition(new Vector2(300 + step * 100, 480));
            // Zeroing the velocity makes the tank drop straight onto the waypoint instead of
            // carrying its previous motion past it.
            Tank.LinearVelocity = Vector2.Zero;
            game.Run(0.2f);
            return waypoint;
        }

        private void Advance(System.Action act)
        {
            // Advance must not be called on Complete: Complete is the last entry, so there is no
            // next step.
            string next = Steps[System.Array.IndexOf(Steps, Step) + 1];
            act();
            game.RunUntil(() => Step == next, 2);
            // Each new step opens its panels, which are dismissed so the game is not paused for
            // the next act.
            ReadPanels();
        }

        /// <summary>The targets sit where the camera looks, right of the screen on a level wider than it.</summary>
        private void LookAtTheTargets()
        {
            Tank.SetPosition(new Vector2(1650, 440));
        }

        private void SelectTheChainGun()
        {
            // Cycles weapons with C at most five times, stopping once the machine gun is current.
            for (int i = 0; i < 5 && !(Tank.Inventory.CurrentWeapon is MachineGunWeapon); i++) game.Press(Keys.C);
        }

        private TutorialTarget[] DestroyTargets(int count, bool register = false, byte step = 0)
        {
            TutorialTarget[] targets = new TutorialTarget[count];
            for (int i = 0; i < count; i++)
            {
                // Targets stand in a row from x 1500, 60 apart, on y 200, past the right edge of a
                // 1280-wide screen.
                targets[i] = Place<TutorialTarget>("TutorialTarget", new Vector2(1500 + 60 * i, 200));
                targets[i].RegisterDestruction = register;
                targets[i].TriggerStep = step;
                // 20 damage from the tank destroys a target unless it registers a later step; a
                // target set to register its step stands until that step.
                targets[i].DamageModule.ApplyDamage(20, Tank);
            }
            game.Run(0.1f);
            return targets;
        }

        /// <summary>Starts the tutorial on a level wider than the screen with its doors, and plays it up to the step.</summary>
        private void PlayTo(string step)
        {
            StartTutorial();
            ReadPanels();
            // Widens the level to 2560 so the targets at x 1500 and above lie beyond the first
            // screen.
            Module.ActiveMission.Level.Layout.LayoutSize = new Vector2(2560, 720);
            // Doors get reference IDs 100 and 101 so the tests can check when each one opens.
            Place<TutorialDoor>("TutorialDoor", new Vector2(150, 360)).ReferenceID = 100;
            Place<TutorialDoor>("TutorialDoor", new Vector2(2300, 360)).ReferenceID = 101;
            // Reaching waypoints 0 to 3 moves from Driving to UseCamera. Advance runs the act at
            // once, so each lambda sees the current s.
            for (byte s = 0; s < 4 && Step != step; s++) Advance(() => Reach(s));
            if (Step != step) Advance(LookAtTheTargets);
            if (Step != step) Advance(SelectTheChainGun);
            if (Step != step) Advance(() => DestroyTargets(7));
            // The tutorial must have stopped exactly on the requested step.
            Assert.Equal(step, Step);
        }

        [Fact]
        public void TheTutorialLoadsWithItsTankAndPanelsAndYShowsTheControlsAgain()
        {
            StartTutorial();

            Assert.Equal("Driving", Step);
            Assert.Contains(Tank, Module.EntityManager.ActiveEntities);
            Assert.Same(GameModule.MasterPlayer, Tank.ControllingPlayer);
            // The tank starts at x 640, the middle of the 1280-wide level.
            Assert.Equal(640, Tank.Position.X, 1);
            Assert.True(Module.IsGamePaused);
            ReadPanels();
            Assert.False(Module.IsGamePaused);
            Assert.False(game.Field<bool>("DrawOverlay"));

            // Pressing F brings the control panels back after they were dismissed.
            game.Press(Keys.F);
            Assert.True(Module.ImageOverlayManager.IsOverlayActive);
            ReadPanels();
        }

        [Fact]
        public void StartPausesWithTheInGameMenuWhoseLeaveGameReturnsToTheMenu()
        {
            StartTutorial();
            ReadPanels();
            IGMenu menu = game.Field<IGMenu>("GameMenu");

            game.Press(Keys.Tab);
            Assert.True(menu.IsActive);
            Assert.True(Module.IsGamePaused);
            game.Press(Keys.Escape);
            Assert.False(menu.IsActive);
            Assert.False(Module.IsGamePaused);

            game.Press(Keys.Tab);
            // Two presses down pick the third entry of the in-game menu, which is Leave Game.
            game.Press(Keys.S);
            game.Press(Keys.S);
            game.Press(Keys.Space);
            game.RunUntil(() => Module.SystemState == BattleHavocModule.BattleHavocSystemStates.Menu && !Module.IsLoadingActive, 5);
            Assert.False(menu.IsActive);
            Assert.Null(Module.ActiveMission);
            Assert.Empty(Tank.ActiveTanks);
        }

        [Fact]
        public void ADestroyedTankIsRepairedThroughTheMessageBox()
        {
            StartTutorial();
            ReadPanels();

            // 1000 damage destroys the tank, and the message box that follows repairs it to full
            // hitpoints when dismissed.
            Tank.DamageModule.ApplyDamage(1000, null);
            game.Run(0.2f);
            Assert.True(Tank.IsDestroyed);
            Assert.True(MessageBox.IsVisible);
            game.Press(Keys.Space);
            Assert.False(MessageBox.IsVisible);
            Assert.False(Tank.IsDestroyed);
            Assert.Equal(Tank.DamageModule.MaxHitpoints, Tank.DamageModule.Hitpoints);
        }

        [Fact]
        public void WaypointsAdvanceOnlyTheirOwnStepOpenDoorOneAndSwitchTheJumpJets()
        {
            PlayTo("Driving");
            Assert.False(JumpJets);

            // A waypoint for step 1 reached during Driving does nothing; it is removed so it
            // cannot fire later in the test.
            Reach(1).Remove();
            game.Run(0.5f);
            Assert.Equal("Driving", Step);
            Advance(() => Reach(0));
            Assert.Equal(-15, Module.TutorialInstructionLocation.Y);
            Assert.False(JumpJets);
            Advance(() => Reach(1));
            Assert.True(JumpJets);
            Assert.NotNull(Module.EntityManager.GetEntityByReferenceID(100));
            Advance(() => Reach(2));
            // Door 100 is gone 0.6 s after reaching FlyingMeter, but still present at Flying.
            game.Run(0.6f);
            Assert.Null(Module.EntityManager.GetEntityByReferenceID(100));
            Advance(() => Reach(3));
            // Jump jets are on only from Flying until UseCamera.
            Assert.False(JumpJets);
        }

        [Fact]
        public void ATargetThatRegistersItsStepStandsUntilThatStep()
        {
            PlayTo("Driving");
            // Registered for step 1, Shooting, the target survives its 20 damage while the
            // tutorial is still on Driving.
            TutorialTarget early = DestroyTargets(1, true, 1)[0];
            Assert.False(early.IsDestroyed);
            Assert.Equal("Driving", Step);

            Advance(() => Reach(0));
            // Damaged during Shooting, the same target is destroyed and ends that step.
            Advance(() => early.DamageModule.ApplyDamage(20, Tank));
            Assert.Equal("Flying", Step);
            Assert.True(early.IsDestroyed);
        }

        [Fact]
        public void TheCameraOnTheTargetsHandsOutWeaponsAndTheChainGunOpensDoorTwo()
        {
            PlayTo("UseCamera");
            // At x 1000 the targets are not in view, so the step stays on UseCamera.
            Tank.SetPosition(new Vector2(1000, 440));
            game.Run(0.5f);
            Assert.Equal("UseCamera", Step);
            Advance(LookAtTheTargets);

            // Reaching the targets gives 200 machine-gun rounds and 5 of each other weapon.
            Assert.Equal(200, Tank.Inventory.Search(DeviceTypeLibrary.GetType("MachineGunWeapon")).ResourceLevel);
            foreach (string weapon in new[] { "GrenadeWeapon", "GuidedMissileWeapon", "OrbitalLaserWeapon" })
                Assert.Equal(5, Tank.Inventory.Search(DeviceTypeLibrary.GetType(weapon)).ResourceLevel);
            game.Run(0.5f);
            Assert.Equal("SelectChainGun", Step);
            Assert.NotNull(Module.EntityManager.GetEntityByReferenceID(101));

            Advance(SelectTheChainGun);
            game.Run(0.6f);
            Assert.Null(Module.EntityManager.GetEntityByReferenceID(101));
        }

        [Fact]
        public void OnlyTheSeventhTargetDestroyedInItsStepEndsIt()
        {
            PlayTo("SelectChainGun");
            // A target destroyed during SelectChainGun does not count toward the next step.
            DestroyTargets(1);
            Advance(SelectTheChainGun);
            Assert.False(JumpJets);

            TutorialTarget[] targets = DestroyTargets(6);
            game.Run(0.5f);
            // Six targets destroyed within DestroyTargets are not enough to end it; the seventh
            // does.
            Assert.Equal("DestroyTargets", Step);
            Advance(() => DestroyTargets(1));
            Assert.True(JumpJets);
            game.Run(1);
            // A second after the step ends, the six targets are no longer active entities.
            Assert.All(targets, t => Assert.DoesNotContain(t, Module.EntityManager.ActiveEntities));
        }

        [Fact]
        public void CompletingUnlocksWellEducatedAndUnderAMinuteFastLearnerShowsTheTimeAndReturnsToTheMenu()
        {
            PlayTo("Complete");
            // Waits up to 70 s for the tutorial timer to reach 60.2 s, past the one-minute mark.
            game.RunUntil(() => game.Field<float>("TutorialTimer") >= 60.2f, 70);
            // Waypoint 7 is the Complete step's waypoint, which ends the tutorial.
            Reach(7);
            Assert.True(MessageBox.IsVisible);
            // A time of 60.2 s shows as 60 seconds in the message.
            Assert.Contains("in 60 seconds", GameDriver.MessageText);
            Assert.True(GameModule.MasterPlayer.Awards.First(a => a.ID == 5).Unlocked);
            // Award 5 unlocks on the first finish, while award 6 stays locked when the run takes
            // over a minute.
            Assert.False(GameModule.MasterPlayer.Awards.First(a => a.ID == 6).Unlocked);
            game.Press(Keys.Space);
            game.RunUntil(() => Module.SystemState == BattleHavocModule.BattleHavocSystemStates.Menu && !Module.IsLoadingActive, 5);

            PlayTo("Complete");
            // The second run reaches Complete in under 59 s, so award 6 now unlocks.
            Assert.True(game.Field<float>("TutorialTimer") < 59);
            Reach(7);
            Assert.True(GameModule.MasterPlayer.Awards.First(a => a.ID == 6).Unlocked);
            game.Press(Keys.Space);
            game.RunUntil(() => Module.SystemState == BattleHavocModule.BattleHavocSystemStates.Menu && !Module.IsLoadingActive, 5);
        }
    }
}
