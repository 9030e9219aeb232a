/*
 * Configures a tank device named Hyperspace whose use calls the tank's ExecuteHyperspace. It has a
 * charge resource of at most 1.0, no select or use cooldown, and preemptive usage with priority
 * -1, and it may be used while blocked.
 */
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Game.Objects;
using DreamscapeEngine.Game.Objects.Devices;

using BattleHavoc.Game.Entities.Units;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BattleHavoc.Game.Objects.Devices.Types
{
    class HyperspaceDevice : TankDevice
    {
        public HyperspaceDevice(GameModule gm, ushort type)
            : base(gm, type)
        {
            DeviceIconName = "icon_hyperspace";
            CanUseWhileBlocked = true;            

            Name = "Hyperspace";

            ResourceType = DeviceResourceType.Charge;
            MaxResourceLevel = 1.0F;

            Usage = DeviceUsageType.Preemptive;
            UsagePriority = -1;
            SelectCooldown = 0.0F;
            UseCooldown = 0.0F;
        }

        public override bool UseDevice(float elapsed, PlayerInput input)
        {
            // The elapsed and input arguments are not read, and true is returned every time.
            Tank.ExecuteHyperspace();
            return true;
        }
    }
}
