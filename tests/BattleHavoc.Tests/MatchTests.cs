/*
 * Plays whole local matches in the one game that every test shares, so each test first goes back
 * to the menu and builds a fresh lobby or match through ToLocalLobby or ToLocalMatch. Tests then
 * act on game objects directly, with damage, positions and entities from the factory, or hold keys
 * the way a pad would. Then they run frames until the game shows the result. Frames are fixed at a
 * thirtieth of a second, so the seconds given to Run and RunUntil are game time, not wall time.
 */
using System.Linq;
using BattleHavoc.Game.Entities.Units;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Game.Entities.Management;
using DreamscapeEngine.Game.Entities.Objects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using States = BattleHavoc.BattleHavocModule.BattleHavocSystemStates;
using Round = BattleHavoc.BattleHavocModule.MultiPlayerStateEnum;

namespace BattleHavoc.Tests
{
    public class MatchTests
    {
        private readonly GameDriver game = GameDriver.Shared;

        /// <summary>
        /// First throws if no active tank belongs to that pad's player; pads 0 and 1 are the two
        /// keyboard pads that the lobby loads.
        /// </summary>
        private Tank TankOf(int pad) { return Tank.ActiveTanks.First(t => t.ControllingPlayer == game.Module.Players[pad]); }

        [Fact]
        public void CreatingALocalMatchLoadsTheLevelWithBothTanksAndPlatforms()
        {
            game.ToLocalLobby();
            Assert.Equal(2, Tank.ActiveTanks.Count);
            Assert.NotEmpty(game.Module.CurrentPlatforms);
            // Both local pads join the one session, so the lobby counts two gamers without any
            // network peer.
            Assert.True(game.Module.NetworkManager.ActiveSession.AllGamers.Count == 2);
        }

        [Fact]
        public void TanksLandOnPlatformsDriveAndFire()
        {
            game.ToLocalMatch();
            Assert.Equal(Round.Playing, game.Module.MultiplayerState);
            // Three seconds let the spawned tanks drop onto the platforms before their ground
            // state and height are checked.
            game.Run(3);
            Tank tank = TankOf(0);
            Assert.True(tank.IsOnGround);
            Assert.True(tank.Position.Y < 645);

            // The 5-unit margin asks for real driving, not a small drift while resting on the
            // ground.
            float x = tank.Position.X;
            game.Run(1, Keys.E);
            Assert.True(tank.Position.X > x + 5, "the right trigger drives the tank right");

            float aim = tank.Cannon.Rotation, power = tank.Cannon.Power;
            // D and S are held together for half a second, so the cannon turns and loses power in
            // the same frames.
            game.Run(0.5f, Keys.D, Keys.S);
            Assert.True(tank.Cannon.Rotation > aim, "the stick turns the cannon");
            Assert.True(tank.Cannon.Power < power, "the stick lowers the power");

            float y = tank.Position.Y;
            game.Run(0.5f, Keys.R);
            Assert.True(tank.Position.Y < y - 5, "X fires the jump jets");
            // The jump is given time to end before the shot is checked.
            game.Run(3);

            // Press holds Space for one frame and releases it on the next, so a single shot is
            // expected to raise the live projectile count.
            int shots = Projectile.LiveProjectiles;
            game.Press(Keys.Space);
            Assert.True(Projectile.LiveProjectiles > shots, "A fires the default cannon");
        }

        [Fact]
        public void AKillPaysTheKillerAndTheLastTankEndsTheRoundIntoTheBuyRound()
        {
            game.ToLocalMatch();
            Tank killer = TankOf(0), victim = TankOf(1);
            int money = killer.ControllingPlayer.TotalMoney, score = killer.ControllingPlayer.TotalScore, wins = killer.ControllingPlayer.RoundWins;
            // The shared game can keep award 1 from an earlier test, so it is locked again here;
            // only then does the later check prove this kill unlocked it.
            killer.ControllingPlayer.Awards.First(a => a.ID == 1).Unlocked = false;

            // 10000 damage is far above a tank's hitpoints, so the tank is destroyed at once and
            // the killer gets credit through the second argument.
            victim.DamageModule.ApplyDamage(10000, killer);
            Assert.True(victim.IsDestroyed);
            Assert.Equal(money + 50, killer.ControllingPlayer.TotalMoney);
            Assert.Equal(score + 50, killer.ControllingPlayer.TotalScore);
            Assert.True(killer.ControllingPlayer.Awards.First(a => a.ID == 1).Unlocked, "Tank Killer");
            // One tenth of a second lets the award announcer pick up the unlock and show its
            // panel.
            game.Run(0.1f);
            Assert.True(GameDriver.Private<bool>(game.Module.AwardAnnouncer, "DisplayInUse"), "the award panel shows");

            game.RunUntil(() => game.Module.MultiplayerState == Round.BuyRound, 30);
            Assert.False(GameDriver.Private<bool>(game.Module.AwardAnnouncer, "DisplayInUse"), "the award panel has gone");
            Assert.Equal(wins + 1, killer.ControllingPlayer.RoundWins);

            // The buy round: player one moves to the grenade, buys it with A and is done with Start.
            money = killer.ControllingPlayer.TotalMoney;
            // Four presses of S move the cursor down the buy list to the item that costs 30, and
            // Space buys it.
            for (int i = 0; i < 4; i++) game.Press(Keys.S);
            game.Press(Keys.Space);
            Assert.Equal(money - 30, killer.ControllingPlayer.TotalMoney);
            game.Press(Keys.Tab);
            game.Press(Keys.Back);
            // The next round must reach Playing with every tank free to move before the bought
            // weapon can be selected.
            game.RunUntil(() => game.Module.MultiplayerState == Round.Playing && game.Module.CurrentRound == 2
                && !Tank.ActiveTanks.Exists(t => t.FreezeInput), 40);
            game.Press(Keys.C);
            Assert.Equal("icon_bouncingbomb", TankOf(0).ActiveWeaponIcon);
        }

        [Fact]
        public void ATankThatFallsBelowThePlatformsDiesAndTheLastToHurtItGetsTheKill()
        {
            game.ToLocalMatch();
            Tank tank = TankOf(1), enemy = TankOf(0);
            int kills = enemy.ControllingPlayer.RoundKills;
            // Ten damage from the enemy records it as the last tank to hurt this one, so the fall
            // that follows is credited to it.
            tank.DamageModule.ApplyDamage(10, enemy);
            // The point (640, 700) lies below the platforms, and falling there destroys the tank
            // within the 0.2 seconds run next.
            tank.SetPosition(new Vector2(640, 700));
            game.Run(0.2f);
            Assert.True(tank.IsDestroyed);
            Assert.Equal(kills + 1, enemy.ControllingPlayer.RoundKills);
        }

        [Fact]
        public void KillingYourselfCostsPointsMoneyAndAKill()
        {
            game.ToLocalMatch();
            Tank tank = TankOf(1);
            Player p = tank.ControllingPlayer;
            // The player is given 100 first, so there is money to take before the 50 is checked.
            p.GiveMoney(100, false);
            int score = p.TotalScore, money = p.TotalMoney, kills = p.RoundKills;
            // The tank passes itself as the attacker, which makes this a self-kill and not a kill
            // for someone else.
            tank.DamageModule.ApplyDamage(10000, tank);
            Assert.Equal(score - 50, p.TotalScore);
            Assert.Equal(money - 50, p.TotalMoney);
            Assert.Equal(kills - 1, p.RoundKills);
        }

        [Fact]
        public void StartPausesTheMatchAndLeaveGameReturnsToTheMenu()
        {
            game.ToLocalMatch();
            game.Press(Keys.Tab);
            Assert.True(game.Module.IsGamePaused);
            // With the game paused, Space resumes play from the pause menu.
            game.Press(Keys.Space);
            Assert.False(game.Module.IsGamePaused);

            game.Press(Keys.Tab);
            // The pause menu lives in the module's GameMenu screen set, not in MainMenu, so a view
            // is opened on that field.
            new MainMenuView(game, "GameMenu").Choose("Leave Game");
            game.RunUntil(() => game.Module.SystemState == States.Menu, 10);
        }

        [Fact]
        public void TheLastRoundEndsTheMatchOnTheScoreBoardThenTheMenu()
        {
            game.ToLocalMatch();
            // Each round waits until it is Playing and the tanks can move, then one kill ends it;
            // the last round breaks out because no buy round follows it.
            for (int round = 1; round <= game.Module.MaxRounds; round++)
            {
                game.RunUntil(() => game.Module.CurrentRound == round && game.Module.MultiplayerState == Round.Playing
                    && !Tank.ActiveTanks.Exists(t => t.FreezeInput), 60);
                TankOf(1).DamageModule.ApplyDamage(10000, TankOf(0));
                if (round == game.Module.MaxRounds) break;
                game.RunUntil(() => game.Module.MultiplayerState == Round.BuyRound, 30);
                // In each buy round the player presses Tab and then Back, so the next round can
                // start.
                game.Press(Keys.Tab);
                game.Press(Keys.Back);
            }
            game.RunUntil(() => game.Module.MultiplayerState == Round.ShowingScore, 30);
            game.RunUntil(() => game.Module.SystemState == States.Menu, 30);
        }

        [Fact]
        public void CratesDropInARoundAndAHealthKitRepairsTheTankThatTouchesIt()
        {
            game.ToLocalMatch();
            // Up to 45 seconds are allowed for the round to drop its first crate.
            game.RunUntil(() => PowerupContainer.LivePowerups > 0, 45);

            Tank tank = TankOf(0);
            // The null attacker damages the tank without giving a kill to anyone.
            tank.DamageModule.ApplyDamage(30, null);
            Entity kit = game.Module.EntityFactory.Request(EntityTypeLibrary.GetType("HealthKit"), null, 0, true, true);
            // The kit appears 40 units above the tank, so it comes down onto it.
            kit.SetPosition(tank.Position - new Vector2(0, 40));
            game.RunUntil(() => tank.DamageModule.Hitpoints == tank.DamageModule.MaxHitpoints, 5);

            // A destroyed tank's wreck picks up no health.
            Tank wreck = TankOf(1);
            wreck.DamageModule.ApplyDamage(10000, null);
            kit = game.Module.EntityFactory.Request(EntityTypeLibrary.GetType("HealthKit"), null, 0, true, true);
            kit.SetPosition(wreck.Position - new Vector2(0, 40));
            // Two seconds give the kit time to reach the wreck before the check that it stayed
            // destroyed.
            game.Run(2);
            Assert.True(wreck.IsDestroyed);
        }

        [Fact]
        public void PlayingAHundredMatchesUnlocksGetALife()
        {
            game.ToLocalLobby();
            // With setting 1 at 99, starting this match makes the hundredth, which should unlock
            // award 12.
            GameModule.MasterPlayer.SetSetting(1, 99);
            game.Run(0.5f);
            game.Press(Keys.Space);
            game.RunUntil(() => game.Module.SystemState == States.MultiPlayer, 10);
            Assert.True(GameModule.MasterPlayer.Awards.First(a => a.ID == 12).Unlocked);
        }

        [Fact]
        public void DeathmatchRespawnsAfterFifteenSecondsAndEndsAtTimeOut()
        {
            game.ToLocalMatch(deathmatch: true);
            Tank victim = TankOf(1);
            victim.DamageModule.ApplyDamage(10000, TankOf(0));
            // After 14 seconds the tank is still down; the next 2 seconds must bring it back, so
            // the respawn lands at about fifteen seconds.
            game.Run(14);
            Assert.True(victim.IsDestroyed);
            game.RunUntil(() => !victim.IsDestroyed, 2);
            Assert.Equal(Round.Playing, game.Module.MultiplayerState);
            // The one-minute deathmatch must then leave Playing on its own when time runs out,
            // within the 50 seconds allowed.
            game.RunUntil(() => game.Module.MultiplayerState != Round.Playing, 50);
        }

        [Fact]
        public void AnEliminationRoundPastItsTimeTurnsOnRapidFire()
        {
            game.ToLocalMatch(oneMinute: true);
            // Device cooldowns start at normal speed in a fresh match.
            Assert.Equal(1.0f, DreamscapeEngine.Game.Objects.Devices.Device.CooldownMultiplier);
            game.RunUntil(() => DreamscapeEngine.Game.Objects.Devices.Device.CooldownMultiplier == 5, 62);
            // Past its one minute, an elimination round keeps playing with the faster cooldowns
            // and does not end.
            Assert.Equal(Round.Playing, game.Module.MultiplayerState);
        }

        [Fact]
        public void AShellFallsOntoATankAndItsHitPointsDrop()
        {
            game.ToLocalMatch();
            Tank shooter = TankOf(0), target = TankOf(1);
            float hitpoints = target.DamageModule.Hitpoints;
            Projectile shell = (Projectile)game.Module.EntityFactory.Request(EntityTypeLibrary.GetType("DefaultProjectile"), shooter.ControllingPlayer, 0, true, true);
            // The shell starts 80 units above the target with no velocity, so it can only fall
            // onto the tank.
            shell.Launch(shooter, target.Position - new Vector2(0, 80), Vector2.Zero);
            game.RunUntil(() => target.DamageModule.Hitpoints < hitpoints, 3);
        }
    }
}
