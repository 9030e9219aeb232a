/*
 * Maps the game's device ids 1 to 18 to device classes. CreateDevice builds a device for an id,
 * RegisterDeviceTypes records a name for each id in DeviceTypeLibrary, and UnRegisterDeviceTypes
 * removes those same names. The id in each CreateLookup call matches the case that builds that
 * device, so adding a device means adding a case, a lookup and a removal together.
 */
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Objects.Devices;
using DreamscapeEngine.Game.Objects.Devices.Management;
using BattleHavoc.Game.Objects.Devices.Types;

namespace BattleHavoc.Game.Objects.Devices.Management
{
    public class BattleHavocDevicePlugin : DeviceFactoryPlugin
    {
        /// <summary>
        /// Builds a new device of the class chosen by the id and passes the same id to its
        /// constructor.
        /// </summary>
        public override DreamscapeEngine.Game.Objects.Devices.Device CreateDevice(GameModule gm, ushort device_id)
        {
            switch (device_id)
            {
                case 1:
                    return new DefaultWeapon(gm, device_id);
                case 2:
                    return new MachineGunWeapon(gm, device_id);
                case 3:
                    return new ProximityMineWeapon(gm, device_id);
                case 4:
                    return new NukeWeapon(gm, device_id);
                case 5:
                    return new GrenadeWeapon(gm, device_id);
                case 6:
                    return new HyperspaceDevice(gm, device_id);
                case 7:
                    return new ShieldDevice(gm, device_id);
                case 8:
                    return new GuidedMissileWeapon(gm, device_id);
                case 9:
                    return new OrbitalLaserWeapon(gm, device_id);
                case 10:
                    return new DoubleShotWeapon(gm, device_id);
                case 11:
                    return new SniperWeapon(gm, device_id);
                case 12:
                    return new GuidedNukeWeapon(gm, device_id);
                case 13:
                    return new BioCloudWeapon(gm, device_id);
                case 14:
                    return new DeathBlossomWeapon(gm, device_id);
                case 15:
                    return new LocalEMPDevice(gm, device_id);
                case 16:
                    return new StingerWeapon(gm, device_id);
                case 17:
                    return new HavocSprinklerWeapon(gm, device_id);
                case 18:
                    return new AntiAirWeapon(gm, device_id);
            }
            // Reached for 0 and for any id above 18, so callers get no device for an unknown id.
            return null;
        }

        /// <summary>
        /// Records each name against its id. The explicit ushort casts give each id the same type
        /// that CreateDevice receives.
        /// </summary>
        public override void RegisterDeviceTypes()
        {
            DeviceTypeLibrary.CreateLookup("DefaultWeapon", (ushort)1);
            DeviceTypeLibrary.CreateLookup("MachineGunWeapon", (ushort)2);
            DeviceTypeLibrary.CreateLookup("ProximityMineWeapon", (ushort)3);
            DeviceTypeLibrary.CreateLookup("NukeWeapon", (ushort)4);
            DeviceTypeLibrary.CreateLookup("GrenadeWeapon", (ushort)5);
            // Ids 6 and 7 build HyperspaceDevice and ShieldDevice, yet they are registered under
            // the shorter names Hyperspace and Shield.
            DeviceTypeLibrary.CreateLookup("Hyperspace", (ushort)6);
            DeviceTypeLibrary.CreateLookup("Shield", (ushort)7);
            DeviceTypeLibrary.CreateLookup("GuidedMissileWeapon", (ushort)8);
            DeviceTypeLibrary.CreateLookup("OrbitalLaserWeapon", (ushort)9);
            DeviceTypeLibrary.CreateLookup("DoubleShotWeapon", (ushort)10);
            DeviceTypeLibrary.CreateLookup("SniperWeapon", (ushort)11);
            DeviceTypeLibrary.CreateLookup("GuidedNukeWeapon", (ushort)12);
            DeviceTypeLibrary.CreateLookup("BioCloudWeapon", (ushort)13);
            DeviceTypeLibrary.CreateLookup("DeathBlossomWeapon", (ushort)14);
            DeviceTypeLibrary.CreateLookup("LocalEMPDevice", (ushort)15);
            DeviceTypeLibrary.CreateLookup("StingerWeapon", (ushort)16);
            DeviceTypeLibrary.CreateLookup("HavocSprinklerWeapon", (ushort)17);
            DeviceTypeLibrary.CreateLookup("AntiAirWeapon", (ushort)18);
        }

        /// <summary>
        /// Removes names only, and exactly the names RegisterDeviceTypes added. A name registered
        /// there without a matching line here stays in DeviceTypeLibrary.
        /// </summary>
        public override void UnRegisterDeviceTypes()
        {
            DeviceTypeLibrary.DestroyLookup("DefaultWeapon");
            DeviceTypeLibrary.DestroyLookup("MachineGunWeapon");
            DeviceTypeLibrary.DestroyLookup("ProximityMineWeapon");
            DeviceTypeLibrary.DestroyLookup("NukeWeapon");
            DeviceTypeLibrary.DestroyLookup("GrenadeWeapon");
            DeviceTypeLibrary.DestroyLookup("Hyperspace");
            DeviceTypeLibrary.DestroyLookup("Shield");
            DeviceTypeLibrary.DestroyLookup("GuidedMissileWeapon");
            DeviceTypeLibrary.DestroyLookup("OrbitalLaserWeapon");
            DeviceTypeLibrary.DestroyLookup("DoubleShotWeapon");
            DeviceTypeLibrary.DestroyLookup("SniperWeapon");
            DeviceTypeLibrary.DestroyLookup("GuidedNukeWeapon");
            DeviceTypeLibrary.DestroyLookup("BioCloudWeapon");
            DeviceTypeLibrary.DestroyLookup("DeathBlossomWeapon");
            DeviceTypeLibrary.DestroyLookup("LocalEMPDevice");
            DeviceTypeLibrary.DestroyLookup("StingerWeapon");
            DeviceTypeLibrary.DestroyLookup("HavocSprinklerWeapon");
            DeviceTypeLibrary.DestroyLookup("AntiAirWeapon");
        }
    }
}
