/*
 * Configures a tank device named Nuke that fires a projectile from the tank's cannon. It has a
 * charge resource of at most 5.0, 8.0 cooldowns for select and use, continuous usage with priority
 * 11, and it cannot be used while blocked.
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
    class NukeWeapon : TankDevice
    {
        public NukeWeapon(GameModule gm, ushort type) : base(gm, type)
        {
            DeviceIconName = "icon_nuke";
            CanUseWhileBlocked = false;

            Name = "Nuke";

            ResourceType = DeviceResourceType.Charge;
            MaxResourceLevel = 5.0F;

            Usage = DeviceUsageType.Continuous;
            UsagePriority = 11;
            SelectCooldown = 8.0F;
            UseCooldown = 8.0F;
        }

        public override bool UseDevice(float elapsed, PlayerInput input)
        {
            // Requests entity type 52 for the controlling player and casts the result to
            // Projectile.
            Projectile proj = ParentModule.EntityFactory.Request(52, ControllingPlayer, 0, true, true) as Projectile;
            // The muzzle point is offset by the projectile's bounding-box height. The launch
            // velocity adds the tank's own velocity to the muzzle direction scaled by cannon
            // power, so a moving tank carries its speed into the shot.
            proj.Launch(Tank, Tank.Cannon.GetMuzzlePoint(proj.CollisionGeometry.AABB.Height), Tank.LinearVelocity + Tank.Cannon.MuzzleDirection * Tank.Cannon.Power);
            Tank.ShowMuzzleFlash();
            // A muzzle flash is shown and true is returned on every call.
            return true;
        }
    }
}
