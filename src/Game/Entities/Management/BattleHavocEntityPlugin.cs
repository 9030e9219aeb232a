/*
 * Maps entity type names to numeric ids and turns those ids back into new entities for the
 * engine's entity factory. RegisterEntityTypes records each name/id pair in EntityTypeLibrary, so
 * other code can get an id by name (as the weapon devices do with EntityTypeLibrary.GetType).
 * CreateEntity then receives that id and picks the matching class through a switch.
 * UnRegisterEntityTypes removes the same names again. The three lists must stay in step, and ids
 * are grouped in ranges, such as 50–64 for projectiles and 70–74 for pickups.
 */
using BattleHavoc.Game;
using BattleHavoc.Game.Entities.Management;
using BattleHavoc.Game.Entities.Objects;
using BattleHavoc.Game.Entities.Objects.Platforms;
using BattleHavoc.Game.Entities.Powerups;
using BattleHavoc.Game.Entities.Projectiles;
using BattleHavoc.Game.Entities.Units;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DreamscapeEngine;
using DreamscapeEngine.Drawing;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Game.Entities.Management;

namespace BattleHavoc.Game.Entities.Management
{
    /// <summary>
    /// Holds no state of its own; every name/id pair lives in EntityTypeLibrary.
    /// </summary>
    public class BattleHavocEntityPlugin : EntityFactoryPlugin
    {
        /// <summary>
        /// Each id here must equal a case label in CreateEntity. For example, "SniperProjectile" is
        /// registered as 57, so a lookup by that name returns 57, and case 57 builds a
        /// SniperProjectile.
        /// </summary>
        public override void RegisterEntityTypes()
        {
            EntityTypeLibrary.CreateLookup("Tank", 1);
            EntityTypeLibrary.CreateLookup("DefaultProjectile", 50);
            EntityTypeLibrary.CreateLookup("ProximityMine", 51);
            EntityTypeLibrary.CreateLookup("NukeProjectile", 52);
            EntityTypeLibrary.CreateLookup("GrenadeProjectile", 53);
            EntityTypeLibrary.CreateLookup("MachineGunProjectile", 54);
            EntityTypeLibrary.CreateLookup("GuidedMissileProjectile", 55);
            EntityTypeLibrary.CreateLookup("OrbitalLaserProjectile", 56);
            EntityTypeLibrary.CreateLookup("SniperProjectile", 57);
            EntityTypeLibrary.CreateLookup("GuidedNukeProjectile", 58);
            EntityTypeLibrary.CreateLookup("BioCloudProjectile", 59);
            EntityTypeLibrary.CreateLookup("DeathBlossomProjectile", 60);
            EntityTypeLibrary.CreateLookup("DeathBlossomProjectileSub", 61);
            EntityTypeLibrary.CreateLookup("StingerProjectile", 62);
            EntityTypeLibrary.CreateLookup("HavocSprinklerProjectile", 63);
            EntityTypeLibrary.CreateLookup("AntiAirProjectile", 64);

            // Registered names need not match class names: "HealthKit" (70) builds a
            // HealthKitContainer and "UnlimitedJumpJets" (71) builds an
            // UnlimitedJumpJetsContainer.
            EntityTypeLibrary.CreateLookup("HealthKit", 70);
            EntityTypeLibrary.CreateLookup("UnlimitedJumpJets", 71);
            EntityTypeLibrary.CreateLookup("PointsContainer", 72);
            EntityTypeLibrary.CreateLookup("EnhancedArmorContainer", 73);
            EntityTypeLibrary.CreateLookup("DoubleDamageContainer", 74);

            EntityTypeLibrary.CreateLookup("TutorialCheckpoint", 100);
            EntityTypeLibrary.CreateLookup("TutorialTarget", 101);
            EntityTypeLibrary.CreateLookup("TutorialDoor", 102);
            EntityTypeLibrary.CreateLookup("TutorialExit", 103);

            EntityTypeLibrary.CreateLookup("PlatformSmall", 105);
            EntityTypeLibrary.CreateLookup("PlatformMedium", 106);

            EntityTypeLibrary.CreateLookup("SinglePlayerTarget", 125);
            EntityTypeLibrary.CreateLookup("SinglePlayerExit", 126);

            EntityTypeLibrary.CreateLookup("DeviceKit", 150);
        }

        /// <summary>
        /// Removes, by name, each of the names added in RegisterEntityTypes, so any type added
        /// there needs a matching line here as well.
        /// </summary>
        public override void UnRegisterEntityTypes()
        {
            EntityTypeLibrary.DestroyLookup("Tank");
            EntityTypeLibrary.DestroyLookup("DefaultProjectile");
            EntityTypeLibrary.DestroyLookup("ProximityMine");
            EntityTypeLibrary.DestroyLookup("NukeProjectile");
            EntityTypeLibrary.DestroyLookup("GrenadeProjectile");
            EntityTypeLibrary.DestroyLookup("MachineGunProjectile");
            EntityTypeLibrary.DestroyLookup("GuidedMissileProjectile");
            EntityTypeLibrary.DestroyLookup("OrbitalLaserProjectile");
            EntityTypeLibrary.DestroyLookup("SniperProjectile");
            EntityTypeLibrary.DestroyLookup("GuidedNukeProjectile");
            EntityTypeLibrary.DestroyLookup("BioCloudProjectile");
            EntityTypeLibrary.DestroyLookup("DeathBlossomProjectile");
            EntityTypeLibrary.DestroyLookup("DeathBlossomProjectileSub");
            EntityTypeLibrary.DestroyLookup("StingerProjectile");
            EntityTypeLibrary.DestroyLookup("HavocSprinklerProjectile");
            EntityTypeLibrary.DestroyLookup("AntiAirProjectile");

            EntityTypeLibrary.DestroyLookup("HealthKit");
            EntityTypeLibrary.DestroyLookup("UnlimitedJumpJets");
            EntityTypeLibrary.DestroyLookup("PointsContainer");
            EntityTypeLibrary.DestroyLookup("EnhancedArmorContainer");
            EntityTypeLibrary.DestroyLookup("DoubleDamageContainer");

            EntityTypeLibrary.DestroyLookup("TutorialCheckpoint");
            EntityTypeLibrary.DestroyLookup("TutorialTarget");
            EntityTypeLibrary.DestroyLookup("TutorialDoor");
            EntityTypeLibrary.DestroyLookup("TutorialExit");

            EntityTypeLibrary.DestroyLookup("PlatformSmall");
            EntityTypeLibrary.DestroyLookup("PlatformMedium");

            EntityTypeLibrary.DestroyLookup("SinglePlayerTarget");
            EntityTypeLibrary.DestroyLookup("SinglePlayerExit");

            EntityTypeLibrary.DestroyLookup("DeviceKit");
        }

        /// <summary>
        /// Builds a new entity for id t and passes the game and owning player to its constructor;
        /// every type except Tank also receives t itself.
        /// </summary>
        public override Entity CreateEntity(ushort t, GameModule game, Player player)
        {
            switch (t)
            {
                case 1: return new Tank(game, player);
                
                case 50: return new DefaultProjectile(game, player, t);
                case 51: return new ProximityMine(game, player, t);
                case 52: return new NukeProjectile(game, player, t);
                case 53: return new GrenadeProjectile(game, player, t);
                case 54: return new MachineGunProjectile(game, player, t);
                case 55: return new GuidedMissileProjectile(game, player, t);
                case 56: return new OrbitalLaserProjectile(game, player, t);
                case 57: return new SniperProjectile(game, player, t);
                case 58: return new GuidedNukeProjectile(game, player, t);
                case 59: return new BioCloudProjectile(game, player, t);
                case 60: return new DeathBlossomProjectile(game, player, t);
                case 61: return new DeathBlossomProjectileSub(game, player, t);
                case 62: return new StingerProjectile(game, player, t);
                case 63: return new HavocSprinklerProjectile(game, player, t);
                case 64: return new AntiAirProjectile(game, player, t);

                case 70: return new HealthKitContainer(game, player, t);
                case 71: return new UnlimitedJumpJetsContainer(game, player, t);
                case 72: return new PointsContainer(game, player, t);
                case 73: return new EnhancedArmorContainer(game, player, t);
                case 74: return new DoubleDamageContainer(game, player, t);

                case 100: return new TutorialCheckpoint(game, player, t);
                case 101: return new TutorialTarget(game, player, t);
                case 102: return new TutorialDoor(game, player, t);
                case 103: return new TutorialExit(game, player, t);

                case 105: return new PlatformSmall(game, player, t);
                case 106: return new PlatformMedium(game, player, t);

                case 125: return new SinglePlayerTarget(game, player, t);
                case 126: return new SinglePlayerExit(game, player, t);

                case 150: return new DeviceKit(game, player, t);
            }

            // Ids with no case, including the gaps between ranges such as 2 or 65, fall through to
            // null, so callers must handle a null result.
            return null;
        }  
    }
}
