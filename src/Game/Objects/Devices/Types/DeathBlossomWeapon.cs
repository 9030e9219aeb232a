/*
 * Configures a tank weapon with one unit of resource, an eight-second cooldown and no use while
 * blocked. Each use takes a projectile from the entity factory, launches it from the cannon muzzle
 * and shows the muzzle flash.
 */
using DreamscapeEngine.Game;
using BattleHavoc.Game.Entities.Projectiles;
using DreamscapeEngine.Game.Entities;
using BattleHavoc.Game.Entities.Units;

namespace BattleHavoc.Game.Objects.Devices.Types
{
    class DeathBlossomWeapon : TankDevice
    {
        #region Constructors
        public DeathBlossomWeapon(GameModule gm, ushort type)
            : base(gm, type)
        {
            DeviceIconName = "icon_deathsblossom";

            CanUseWhileBlocked = false;

            Name = "Deaths Blossom";

            ResourceType = DreamscapeEngine.Game.Objects.Devices.DeviceResourceType.MANUAL;

            MaxResourceLevel = 1;
            Usage = DreamscapeEngine.Game.Objects.Devices.DeviceUsageType.AUTOMATIC;
            UsagePriority = 15;

            SelectCooldown = 8;
            UseCooldown = 8;
        }
        #endregion

        #region Methods
        public override bool UseDevice(float elapsed, PlayerInput input)
        {
            Projectile bp = ParentModule.EntityFactory.Request(60, ControllingPlayer, 0, true, true) as Projectile;

            // The velocity is the tank's own velocity plus the muzzle direction scaled by the
            // cannon's current Power, so the shot carries the tank's motion. The projectile's
            // collision box height is passed to GetMuzzlePoint.
            bp.Launch(Tank, Tank.Cannon.GetMuzzlePoint(bp.CollisionGeometry.AABB.Height), Tank.LinearVelocity + Tank.Cannon.MuzzleDirection * Tank.Cannon.Power);

            Tank.ShowMuzzleFlash();

            return true;
        }
        #endregion
    }
}
