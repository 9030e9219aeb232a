/*
 * Checks the tank devices by playing real frames of the shared game: each test calls StartMatch,
 * which lines the platforms up and sets pad One's and pad Two's tanks on them, then equips pad
 * One's tank and fires with Space. Shots are found afterwards as live entities of their projectile
 * type. They, or the target tank, are moved into place with PlaceAt, PutInPath or Ground so each
 * hit happens where the test wants it. The asserts read hitpoints, resource levels, cooldowns and
 * private fields read through GameDriver.Private. Frame counts and timings come from
 * GameDriver.Run and RunUntil, so every wait is counted in game time.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BattleHavoc.Game.Entities.Projectiles;
using BattleHavoc.Game.Entities.Units;
using BattleHavoc.Game.Objects.Devices;
using DreamscapeEngine;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Game.Entities.Management;
using DreamscapeEngine.Game.Objects.Devices.Management;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace BattleHavoc.Tests
{
    /// <summary>The 18 devices of the device plugin, given to pad One's tank in a local match, selected with the shoulder and used with A.</summary>
    public class DeviceTests
    {
        /// <summary>
        /// One driver is shared by every test, so each test sets up its match through StartMatch
        /// rather than counting on what another test left behind.
        /// </summary>
        private readonly GameDriver game = GameDriver.Shared;
        /// <summary>
        /// a is pad One's tank, the one that is equipped and fires; b is pad Two's tank, the usual
        /// target.
        /// </summary>
        private Tank a, b;

        private void StartMatch()
        {
            game.ToLocalMatch();
            // First throws if no implemented tank belongs to the player, so a match without both
            // pads fails here.
            a = Tank.ActiveTanks.First(t => t.IsImplemented && t.ControllingPlayer == game.Module.Players[0]);
            b = Tank.ActiveTanks.First(t => t.IsImplemented && t.ControllingPlayer == game.Module.Players[1]);
            // The platforms in a row with nothing above, so that no random layout stands in a shot's way.
            for (int i = 0; i < game.Module.CurrentPlatforms.Count; i++) PlaceAt(game.Module.CurrentPlatforms[i], new Vector2(250 + 80 * i, 600));
            // Platform i sits at x 250 + 80i, so x 330 is above the second platform and x 810
            // (line below) is above the eighth, both 40 above the platforms' y of 600.
            PlaceAt(a, new Vector2(330, 560));
            PlaceAt(b, new Vector2(810, 560));
            // Key presses reach a only once its input is no longer frozen, so the test waits for
            // that, with 10 as RunUntil's limit.
            game.RunUntil(() => !a.FreezeInput, 10);
        }

        private TankDevice Equip(string name, float amount)
        {
            ushort id = DeviceTypeLibrary.GetType(name);
            a.Inventory.GiveResources(id, amount);
            // Each C press selects the next device; up to 20 presses are tried, and the assert
            // below fails if the wanted one was never reached.
            for (int i = 0; i < 20 && a.Inventory.CurrentWeapon.Type != id; i++) game.Press(Keys.C);
            Assert.Equal(id, a.Inventory.CurrentWeapon.Type);
            // Clears any cooldown from earlier use so the next press fires at once.
            a.Inventory.CurrentWeapon.ResetCooldown();
            return a.Inventory.CurrentWeapon;
        }

        /// <summary>
        /// Builds a new list each call, so callers can compare two calls made on different frames.
        /// </summary>
        private List<T> Live<T>() where T : Entity { return game.Module.EntityManager.ActiveEntities.OfType<T>().Where(e => e.IsImplemented && !e.IsFlaggedForRemoval).ToList(); }

        /// <summary>Runs frames, counting the entities of the type that come alive (the factory reuses a removed one).</summary>
        private int Watch<T>(float seconds, params Keys[] held) where T : Entity
        {
            int launched = 0;
            List<T> before = Live<T>();
            // Except against the previous frame's list counts only entities that were not live a
            // frame ago; a reused entity drops out of the list when removed, so it counts again
            // when it returns (two Double Shot shells in 0.4 s give 2).
            for (float t = 0; t < seconds; t += GameDriver.Frame) { game.Run(GameDriver.Frame, held); List<T> now = Live<T>(); launched += now.Except(before).Count(); before = now; }
            return launched;
        }

        private void PlaceAt(Entity e, Vector2 position) { e.SetPosition(position); e.LinearVelocity = Vector2.Zero; }
        /// <summary>
        /// Puts e where the shot will be 0.1 s on at its present velocity; a shot moving at (500,
        /// -200) puts e 50 to the right and 20 up.
        /// </summary>
        private void PutInPath(Entity e, Entity shot) { PlaceAt(e, shot.Position + shot.LinearVelocity * 0.1f); }

        /// <summary>Above the intact platform farthest from the entity.</summary>
        private Vector2 Ground(Entity from) { return game.Module.CurrentPlatforms.Where(p => !p.IsDestroyed).OrderBy(p => Vector2.Distance(p.Position, from.Position)).Last().Position - new Vector2(0, 40); }

        [Fact]
        public void CannonShellsFlyAndHit_DefaultDoubleShotMachineGunSniper()
        {
            StartMatch();
            // Given no resources at all, yet the press below still gives exactly one shell.
            Equip("DefaultWeapon", 0);
            game.Press(Keys.Space);
            DefaultProjectile shell = Live<DefaultProjectile>().Single();
            PutInPath(b, shell);
            game.RunUntil(() => !shell.IsImplemented, 2);
            // Starting from 100, one shell takes 25; the last argument rounds both values to one
            // decimal before comparing.
            Assert.Equal(75, b.DamageModule.Hitpoints, 1);
            // b goes to the platform farthest from a and is not repaired until just before the
            // sniper shot.
            PlaceAt(b, Ground(a));

            TankDevice pair = Equip("DoubleShotWeapon", 3);
            // Three resources are given and holding Space for 0.4 s launches two shells, after
            // which one resource is gone: one resource pays for the pair.
            Assert.Equal(2, Watch<DefaultProjectile>(0.4f, Keys.Space));
            Assert.Equal(2, pair.ResourceLevel);
            Assert.True(pair.CurrentCooldownPercent > 0.9f, "after the second shot the full 5 s cooldown runs");

            TankDevice gun = Equip("MachineGunWeapon", 200);
            game.Run(1, Keys.Space);
            // One second of held fire spends 7 to 9 of the 200 rounds; the range allows for where
            // frame steps fall.
            Assert.InRange(200 - gun.ResourceLevel, 7, 9);
            Assert.True(GameDriver.Private<bool>(a, "IsMachineGunSoundPlaying"));
            game.Run(0.1f);
            // The sound flag is on while firing and off again 0.1 s after Space is released.
            Assert.False(GameDriver.Private<bool>(a, "IsMachineGunSoundPlaying"));
            game.Run(1.5f);

            // Restores b to full so that the 10 left after the sniper round shows 90 damage from
            // that one round.
            b.DamageModule.Repair();
            Equip("SniperWeapon", 3);
            game.Press(Keys.Space);
            SniperProjectile round = Live<SniperProjectile>().Single();
            // Where the round is after one frame: a round this fast is only seen where each step ends.
            PlaceAt(b, round.Position + round.LinearVelocity * GameDriver.Frame);
            game.Run(GameDriver.Frame);
            // One frame after firing, the round's speed is 1700 to the nearest whole number.
            Assert.Equal(1700, round.LinearVelocity.Length(), 0);
            game.RunUntil(() => !round.IsImplemented, 1);
            Assert.Equal(10, b.DamageModule.Hitpoints, 1);
        }

        [Fact]
        public void ExplosivesDealTheirDamage_NukeGrenadeBioCloudOrbitalLaser()
        {
            StartMatch();
            Equip("NukeWeapon", 1);
            game.Press(Keys.Space);
            NukeProjectile nuke = Live<NukeProjectile>().Single();
            // Putting a in the nuke's path makes it burst at a, with b 90 above it; a is made
            // invulnerable so only b's damage is measured.
            PutInPath(a, nuke);
            b.SetPosition(a.Position - new Vector2(0, 90));
            a.DamageModule.IsInvulnerable = true;
            game.RunUntil(() => !nuke.IsImplemented, 1);
            game.Run(GameDriver.Frame);
            // b, 90 from the blast, must lose some but not all of its health: 11 to 99 hitpoints
            // left.
            Assert.InRange(b.DamageModule.Hitpoints, 11, 99);
            // A non-zero shake offset shows the blast shook the camera.
            Assert.NotEqual(Vector2.Zero, CameraFramework.ShakeOffset);
            a.DamageModule.IsInvulnerable = false;
            b.DamageModule.Repair();
            game.Run(1);

            Equip("GrenadeWeapon", 2);
            game.Press(Keys.Space);
            GrenadeProjectile grenade = Live<GrenadeProjectile>().Single();
            PlaceAt(grenade, Ground(a));
            // FuseTimer turns non-zero once the fuse has started, so the 3.8 s that follow count
            // from there.
            game.RunUntil(() => GameDriver.Private<uint>(grenade, "FuseTimer") != 0, 2);
            game.Run(3.8f);
            Assert.True(grenade.IsImplemented, "the fuse runs 4 s");
            // With b 25 to the right, the further 0.4 s takes the fuse past 4 s, and the blast
            // must take between 1 and 24 hitpoints.
            PlaceAt(b, grenade.Position + new Vector2(25, 0));
            game.Run(0.4f);
            Assert.False(grenade.IsImplemented);
            Assert.InRange(b.DamageModule.Hitpoints, 76, 99);
            b.DamageModule.Repair();
            a.Inventory.CurrentWeapon.ResetCooldown();
            game.Press(Keys.Space);
            grenade = Live<GrenadeProjectile>().Single();
            PutInPath(b, grenade);
            // A second grenade fired straight at b must be gone within 0.3 s and take a full 25,
            // with no 4 s fuse in between.
            game.RunUntil(() => !grenade.IsImplemented, 0.3f);
            Assert.Equal(75, b.DamageModule.Hitpoints, 1);
            b.DamageModule.Repair();

            Equip("BioCloudWeapon", 1);
            game.Press(Keys.Space);
            BioCloudProjectile cloud = Live<BioCloudProjectile>().Single();
            PlaceAt(cloud, Ground(a));
            // The cloud deploys only after it lands, so it is placed on the ground first.
            game.RunUntil(() => GameDriver.Private<bool>(cloud, "IsDeployed"), 3);
            PlaceAt(b, cloud.Position + new Vector2(60, -20));
            // Gravity is turned off so that b stays hanging 60 to the right of and 20 above the
            // cloud.
            b.CollisionBody.IgnoreGravity = true;
            game.Run(1.1f);
            Assert.True(b.DamageModule.Hitpoints < 90, "two ticks in a second");
            b.CollisionBody.IgnoreGravity = false;
            PlaceAt(b, Ground(cloud));
            b.DamageModule.Repair();
            // Waits, up to 6.5 s, for the cloud to remove itself before the next device is tried.
            game.RunUntil(() => !cloud.IsImplemented, 6.5f);

            Equip("OrbitalLaserWeapon", 1);
            game.Press(Keys.Space);
            OrbitalLaserProjectile marker = Live<OrbitalLaserProjectile>().Single();
            PlaceAt(marker, Ground(a));
            game.RunUntil(() => GameDriver.Private<bool>(marker, "IsDeployed"), 2);
            // b floats 70 to the side of and 300 above the marker, in the beam's column.
            PlaceAt(b, new Vector2(marker.Position.X + 70, marker.Position.Y - 300));
            b.CollisionBody.IgnoreGravity = true;
            game.Run(0.7f);
            // No damage yet 0.7 s after deployment, 25 taken by 1.0 s, and another 25 by 1.15 s.
            Assert.Equal(100, b.DamageModule.Hitpoints, 1);
            game.Run(0.3f);
            Assert.Equal(75, b.DamageModule.Hitpoints, 1);
            game.Run(0.15f);
            Assert.Equal(50, b.DamageModule.Hitpoints, 1);
            b.CollisionBody.IgnoreGravity = false;
            // Moved 300 to the side of the marker, b is clear of the beam while the marker runs
            // out.
            b.SetPosition(new Vector2(marker.Position.X + 300, b.Position.Y));
            game.Run(2);
            // 0.7 + 0.3 + 0.15 + 2 = 3.15 s have passed since deployment, past the marker's 3 s.
            Assert.False(marker.IsImplemented, "the marker removes itself after 3 s");
        }

        [Fact]
        public void GuidedShotsAreSteeredForFourSecondsWithTheTankFrozen_GuidedMissileGuidedNuke()
        {
            StartMatch();
            Equip("GuidedMissileWeapon", 1);
            game.Press(Keys.Space);
            GuidedMissileProjectile missile = Live<GuidedMissileProjectile>().Single();
            Assert.True(a.FreezeInput);
            // Firing freezes a's input and turns its camera onto the missile.
            Assert.Same(missile, a.Camera.TemporaryTarget);
            // Far above the field and flying straight up at 600, the missile has nothing to hit
            // while it is steered.
            PlaceAt(missile, new Vector2(640, -1000));
            missile.LinearVelocity = new Vector2(0, -600);
            game.Run(0.2f, Keys.D);
            // Steering turns the missile without changing its speed of 600.
            Assert.Equal(600, missile.LinearVelocity.Length(), 0);
            // An X above 300 at speed 600 means the missile has turned more than 30 degrees from
            // straight up (600 × sin 30° = 300).
            Assert.True(missile.LinearVelocity.X > 300, "steered right");
            game.Run(3.6f, Keys.D);
            Assert.True(a.FreezeInput);
            game.Run(0.3f);
            // Still frozen after 3.8 s, released by 4.1 s: guidance ends near 4 s, and then the
            // camera target clears and gravity acts on the missile again.
            Assert.False(a.FreezeInput);
            Assert.Null(a.Camera.TemporaryTarget);
            Assert.False(missile.CollisionBody.IgnoreGravity);
            // The missile is removed so that it cannot hit anything during the guided nuke check.
            missile.Remove();

            Equip("GuidedNukeWeapon", 1);
            game.Press(Keys.Space);
            GuidedNukeProjectile nuke = Live<GuidedNukeProjectile>().Single();
            Assert.True(a.FreezeInput);
            Assert.Same(nuke, a.Camera.TemporaryTarget);
            PutInPath(b, nuke);
            game.RunUntil(() => !nuke.IsImplemented, 1);
            // A direct guided nuke hit leaves b at 10 of 100.
            Assert.Equal(10, b.DamageModule.Hitpoints, 1);
            game.Run(0.3f);
            Assert.False(a.FreezeInput, "released 0.2 s after the nuke is gone");
        }

        [Fact]
        public void MultiShotWeaponsSpreadTheirShots_DeathBlossomStingerAntiAirHavocSprinkler()
        {
            StartMatch();
            // Both tanks are invulnerable and float at y 60, so nothing dies or falls while the
            // multi-shot devices fire.
            a.DamageModule.IsInvulnerable = b.DamageModule.IsInvulnerable = true;
            PlaceAt(a, new Vector2(640, 60));
            PlaceAt(b, new Vector2(1000, 60));
            a.CollisionBody.IgnoreGravity = b.CollisionBody.IgnoreGravity = true;
            Equip("DeathBlossomWeapon", 1);
            game.Press(Keys.Space);
            DeathBlossomProjectile blossom = Live<DeathBlossomProjectile>().Single();
            game.Run(0.5f);
            Assert.True(blossom.IsImplemented);
            // For its first 0.5 s the blossom flies whole, with no sub-shots yet.
            Assert.Empty(Live<DeathBlossomProjectileSub>());
            game.Press(Keys.Space);
            // The second press bursts it into 20 or 21 sub-shots.
            Assert.InRange(Live<DeathBlossomProjectileSub>().Count, 20, 21);
            game.Run(3);

            TankDevice stinger = Equip("StingerWeapon", 2);
            // Two resources are given, and 0.8 s of held fire launches 8 stingers and uses one
            // resource: one resource pays for a volley of 8.
            Assert.Equal(8, Watch<StingerProjectile>(0.8f, Keys.Space));
            Assert.Equal(1, stinger.ResourceLevel);
            // Just after launch at least one stinger deals 10, and 0.9 s later every stinger still
            // live deals 35.
            Assert.Contains(Live<StingerProjectile>(), s => s.Damage == 10);
            game.Run(0.9f);
            Assert.All(Live<StingerProjectile>(), s => Assert.Equal(35, s.Damage));

            Equip("AntiAirWeapon", 1);
            // Takes the first x of 150, 183, … 1107 at y 260 where the nine points from there up
            // to 200 above are all free, so the anti-air shots have open air above a.
            PlaceAt(a, Enumerable.Range(0, 30).Select(i => new Vector2(150 + 33 * i, 260)).First(p => Enumerable.Range(0, 9).All(k => game.Module.PhysicsSimulator.Collide(p - new Vector2(0, 25 * k)) == null)));
            // b is 150 out along a's muzzle direction, where the shots go.
            PlaceAt(b, a.Position + a.Cannon.MuzzleDirection * 150);
            game.Run(GameDriver.Frame);
            game.Press(Keys.Space);
            // One press launches 10 anti-air shots.
            Assert.Equal(10, Live<AntiAirProjectile>().Count);
            game.Run(0.2f);
            // A hit turns off b's jump jets within 0.2 s, and after 1.2 s no anti-air shot is
            // left.
            Assert.False(GameDriver.Private<bool>(b, "JumpJetsEnabled"));
            game.Run(1);
            Assert.Empty(Live<AntiAirProjectile>());
            game.Run(4);
            Assert.True(GameDriver.Private<bool>(b, "JumpJetsEnabled"), "jets back after 5 s");

            Equip("HavocSprinklerWeapon", 1);
            game.Press(Keys.Space);
            HavocSprinklerProjectile sprinkler = Live<HavocSprinklerProjectile>().Single();
            PlaceAt(sprinkler, Ground(a));
            // The sprinkler's children are counted as DeathBlossomProjectileSub entities, the same
            // type the Death Blossom bursts into.
            int children = Watch<DeathBlossomProjectileSub>(1.2f);
            Assert.False(sprinkler.IsImplemented);
            Assert.InRange(children, 20, 21);
        }

        [Fact]
        public void TankDevicesActOnTheTanks_ProximityMineShieldHyperspaceLocalEMP()
        {
            StartMatch();
            Equip("ProximityMineWeapon", 1);
            game.Press(Keys.Space);
            ProximityMine mine = Live<ProximityMine>().Single();
            // The mine is dropped at a's x, compared to the nearest whole number.
            Assert.Equal(a.Position.X, mine.Position.X, 0);
            PlaceAt(a, Ground(a));
            // a moves to the farthest platform, and 4 s pass before b is brought 60 from the mine.
            game.Run(4);
            PlaceAt(b, mine.Position + new Vector2(60, 0));
            game.Run(0.1f);
            Assert.False(mine.IsImplemented);
            // The mine goes off within 0.1 s and leaves b at 65, 35 taken.
            Assert.Equal(65, b.DamageModule.Hitpoints, 1);
            PlaceAt(b, Ground(b));

            TankDevice shield = Equip("Shield", 2);
            game.Run(0.2f, Keys.Space);
            // Holding Space raises the shield within 0.2 s, and 50 damage applied straight to a
            // leaves it at full health.
            Assert.True(a.IsShieldActive);
            a.DamageModule.ApplyDamage(50, b);
            Assert.Equal(100, a.DamageModule.Hitpoints, 1);
            DefaultProjectile shell = (DefaultProjectile)game.Module.EntityFactory.Request(EntityTypeLibrary.GetType("DefaultProjectile"), b.ControllingPlayer);
            // A shell is made for b's player and sent down at 200 from 60 above a, so it meets the
            // shield.
            shell.Launch(b, a.Position + new Vector2(0, -60), new Vector2(0, 200));
            game.Run(0.3f, Keys.Space);
            // The shield sends the shell back and records a as the tank that reflected it.
            Assert.Same(a, shell.ReflectedBy);
            Assert.True(shell.LinearVelocity.Y < 0, "sent back up");
            game.Run(2, Keys.Space);
            Assert.False(a.IsShieldActive, "two seconds of shield");
            // Once the shield is down, the device object is gone from a's first device list.
            Assert.DoesNotContain(shield, a.Inventory.DeviceLibrary[0].Devices);

            Equip("Hyperspace", 1);
            Vector2 from = a.Position;
            game.Press(Keys.Space);
            // Hyperspace puts a within 20 of a point 15 above some platform, and more than 50 from
            // where it stood.
            Assert.Contains(game.Module.CurrentPlatforms, p => Vector2.Distance(a.Position, p.Position - new Vector2(0, 15)) < 20);
            Assert.True(Vector2.Distance(from, a.Position) > 50);

            game.Run(1);
            Equip("LocalEMPDevice", 1);
            PlaceAt(b, a.Position + new Vector2(150, -10));
            game.Press(Keys.Space);
            // The EMP cuts b's power but not the power of a, the tank that used it.
            Assert.False(b.HasPower);
            Assert.True(a.HasPower);
            game.Run(2.2f);
            // Out for 6 × (250 − 150) / 250 = 2.4 s, so b is still unpowered at 2.2 s and powered
            // again by 2.6 s.
            Assert.False(b.HasPower, "6 s at the centre, 40% of it 150 from the edge of 250");
            game.Run(0.4f);
            Assert.True(b.HasPower);
        }

        /// <summary>
        /// Quick Fingers runs only while an Elimination round is played, and with two tanks the round ends
        /// (and ends Quick Fingers) on the frame after the first death, so two keyboard pads cannot reach
        /// it: its rules are driven here through its own Update, with pad Two's tank dead.
        /// </summary>
        [Fact]
        public void QuickFingersStartsWithADeadTankAndTheDeadPlayerWhoEntersTheSequenceWinsAPrize()
        {
            StartMatch();
            QuickFingers qf = game.Field<QuickFingers>("QuickFingers");
            // The start delay is a private field, set through reflection to 0 so that the next
            // Update tries to start at once.
            FieldInfo delay = typeof(QuickFingers).GetField("QuickFingersStartDelay", BindingFlags.NonPublic | BindingFlags.Instance);
            delay.SetValue(qf, 0.0f);
            qf.Update(GameDriver.Frame);
            Assert.False(qf.IsActive, "no dead tank");
            // With no tank dead, Update does not start and sets the delay again to between 30 and
            // 60.
            Assert.InRange((float)delay.GetValue(qf), 30, 60);

            b.DamageModule.ApplyDamage(1000, a);
            game.Run(GameDriver.Frame);
            // One frame after b is killed, the match is in FinalizeRound.
            Assert.Equal(BattleHavocModule.MultiPlayerStateEnum.FinalizeRound, game.Module.MultiplayerState);
            delay.SetValue(qf, 0.0f);
            qf.Update(GameDriver.Frame);
            Assert.True(qf.IsActive);

            // Pad Two's four keys, in the order the values of CurrentKeyCode index them.
            Keys[] padTwo = { Keys.RightControl, Keys.RightShift, Keys.OemQuestion, Keys.OemPeriod };
            // Each entry is an index into padTwo, from 0 to 3.
            byte[] code = GameDriver.Private<byte[]>(qf, "CurrentKeyCode");
            Player loser = b.ControllingPlayer;
            int money = loser.TotalMoney;
            // The third button wrong first: the sequence starts again.
            int[] order = { 0, 1, -1, 0, 1, 2, 3, 4 };
            foreach (int k in order)
            {
                // A step of −1 presses the key after code[2] in padTwo (wrapping 3 to 0), which is
                // never the right one; every step is one frame down and one frame up, with an
                // Update after each.
                game.Run(GameDriver.Frame, k < 0 ? padTwo[(code[2] + 1) % 4] : padTwo[code[k]]); qf.Update(GameDriver.Frame);
                game.Run(GameDriver.Frame); qf.Update(GameDriver.Frame);
                // The sequence is five keys long: it stays active until the key for code[4] is
                // entered.
                Assert.Equal(k != 4, qf.IsActive);
            }
            // The prize is one of three: more money, a guided nuke in b's inventory, or b alive
            // again.
            Assert.True(loser.TotalMoney > money || b.Inventory.Search(DeviceTypeLibrary.GetType("GuidedNukeWeapon")) != null || !b.IsDestroyed, "a prize was given");

            IQuickFingersPrize nuke = new QuickFingerPrizes.GuidedNuke(), life = new QuickFingerPrizes.Resurrection(), credits = new QuickFingerPrizes.Credits50();
            money = loser.TotalMoney;
            // Credits50 adds exactly 50 money.
            Assert.True(credits.GivePrize(loser));
            Assert.Equal(money + 50, loser.TotalMoney);
            Assert.True(nuke.GivePrize(loser));
            Assert.NotNull(b.Inventory.Search(DeviceTypeLibrary.GetType("GuidedNukeWeapon")));
            // b is killed again if the earlier prize revived it, so that Resurrection is tested on
            // a dead tank.
            if (!b.IsDestroyed) b.DamageModule.ApplyDamage(1000, a);
            b.SetPosition(new Vector2(b.Position.X, 800));
            Assert.False(life.GivePrize(loser), "a tank that fell out is not brought back");
            b.SetPosition(new Vector2(b.Position.X, 300));
            Assert.True(life.GivePrize(loser));
            Assert.False(b.IsDestroyed);
            // Brought back at y 300, b has 35 hitpoints.
            Assert.Equal(35, b.DamageModule.Hitpoints, 1);
        }
    }
}
