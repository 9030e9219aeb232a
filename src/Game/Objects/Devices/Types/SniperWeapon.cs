/*
 * Configures a sniper tank weapon with three shots, a five-second cooldown and no use while
 * blocked. Each use launches one fast projectile straight along the cannon and shows the muzzle
 * flash.
 */
using DreamscapeEngine.Game;
using BattleHavoc.Game.Entities.Projectiles;
using DreamscapeEngine.Game.Entities;
using BattleHavoc.Game.Entities.Units;

namespace BattleHavoc.Game.Objects.Devices.Types
{
    class SniperWeapon : TankDevice
    {
        #region Constructors
        public SniperWeapon(GameModule gm, ushort type)
            : base(gm, type)
        {
            DeviceIconName = "icon_sniper";

            CanUseWhileBlocked = false;

            Name = "Sniper Rifle";

            ResourceType = DreamscapeEngine.Game.Objects.Devices.DeviceResourceType.MANUAL;

            MaxResourceLevel = 3;
            Usage = DreamscapeEngine.Game.Objects.Devices.DeviceUsageType.AUTOMATIC;
            UsagePriority = 12;

            SelectCooldown = 5;
            UseCooldown = 5;
        }
        #endregion

        #region Methods
        public override bool UseDevice(float elapsed, PlayerInput input)
        {
            //Throw a sniper projectile right down the middle of the cannon
            SniperProjectile sp;

            sp = ParentModule.EntityFactory.Request(57, ControllingPlayer, 0, true, true) as SniperProjectile;

            // The speed is a fixed 1700 along the muzzle direction, with no tank velocity or
            // cannon power added, so the shot flies the same however the tank moves. For example,
            // a muzzle direction of (0,-1) gives a velocity of (0,-1700).
            sp.Launch(Tank, Tank.Cannon.GetMuzzlePoint(sp.CollisionGeometry.AABB.Height), Tank.Cannon.MuzzleDirection * 1700);

            Tank.ShowMuzzleFlash();

            return true;
        }
        #endregion
    }
}
