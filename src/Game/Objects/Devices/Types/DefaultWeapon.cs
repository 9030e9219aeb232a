/*
 * Implements a tank's basic cannon. It is an infinite-resource device that is always usable but
 * not while blocked, with five-unit select and use cooldowns. Each use launches one projectile
 * from the tank's muzzle and shows a muzzle flash.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;

using DreamscapeEngine;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Game.Objects;
using DreamscapeEngine.Game.Objects.Devices;

using BattleHavoc.Game.Entities.Projectiles;
using BattleHavoc.Game.Entities.Units;

namespace BattleHavoc.Game.Objects.Devices.Types
{
    class DefaultWeapon : TankDevice
    {
        public DefaultWeapon(GameModule gm, ushort type)
            : base(gm, type)
        {
            this.DeviceIconName = "icon_defaultbullet";
            this.CanUseWhileBlocked = false;
            this.Name = "_DefaultWeapon";
            this.ResourceType = DeviceResourceType.Infinite;
            this.Usage = DeviceUsageType.UseAlways;
            this.UsagePriority = 1;

            this.SelectCooldown = 5;
            this.UseCooldown = 5;
        }

        public override bool UseDevice(float elapsed, PlayerInput input)
        {
            // Asks the entity factory for a projectile of kind 50; the as-cast yields null if the
            // factory returns another type, and the next line would then throw.
            DefaultProjectile p = ParentModule.EntityFactory.Request(50, ControllingPlayer, 0, true, true) as DefaultProjectile;
            // The muzzle point is offset by the projectile's collision-box height, and the launch
            // velocity adds the tank's own velocity, so a tank moving at (3,0) firing with power
            // 10 straight up launches at (3,10).
            p.Launch((Entity)this.Tank, this.Tank.Cannon.GetMuzzlePoint((float)p.CollisionGeometry.AABB.Height),
                (this.Tank.LinearVelocity + (float)this.Tank.Cannon.Power * this.Tank.Cannon.MuzzleDirection));
            this.Tank.ShowMuzzleFlash();
            return true;
        }
    }
}
