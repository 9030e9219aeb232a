/*
 * Defines a limited-quantity weapon fired with a button, holding at most 25 uses, with 5-second
 * select and use cooldowns. UseDevice requests a projectile from the module's entity factory and
 * launches it from the cannon muzzle along the muzzle direction. It then binds the projectile to
 * the firing tank, shows the muzzle flash and reports the use as successful.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using DreamscapeEngine;
using DreamscapeEngine.Drawing.Sprites;

using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Game.Objects;
using DreamscapeEngine.Game.Objects.Devices;

using DreamscapeEngine.Physics;


using BattleHavoc.Game.Entities.Projectiles;
using BattleHavoc.Game.Objects.Devices.Types;

using HavocProjectile = BattleHavoc.Game.Entities.Projectiles.HavocProjectile;



namespace BattleHavoc.Game.Objects.Devices.Types
{
    class GuidedMissileWeapon : TankDevice
    {

        public GuidedMissileWeapon(GameModule gm, ushort type)
            : base(gm, type)
        {
            DeviceIconName = "icon_homingmissile";

            CanUseWhileBlocked = false;

            Name = "Guided Missile";
            ResourceType = DeviceResourceType.LimitedQuantity;
            MaxResourceLevel = 25;
            Usage = DeviceUsageType.Button;
            UsagePriority = 7;
            SelectCooldown = 5f;
            UseCooldown = 5f;
            
        }

        

        public override bool UseDevice(float elapsed, PlayerInput input)
        {
            GuidedMissileProjectile bullet = ParentModule.EntityFactory.Request(55, ControllingPlayer) as GuidedMissileProjectile;
            // The spawn point is pushed past the muzzle by half the projectile's bounding-box
            // height. MuzzleDirection is normalised, so the launch speed is 600.
            bullet.Launch(Tank, Tank.Cannon.GetMuzzlePoint(bullet.CollisionGeometry.AABB.Height), Tank.Cannon.MuzzleDirection*600f);
            // The projectile is bound to the firing tank after launch.
            bullet.BindTank(Tank);

            Tank.ShowMuzzleFlash();
            return true;
        }
    }
}
