/*
 * A tactical tank device with a single charge that fires a fan of ten anti-air projectiles from
 * the cannon on each use.
 */
using System;
using DreamscapeEngine;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Objects.Devices;
using BattleHavoc.Game.Entities.Projectiles;
using Microsoft.Xna.Framework;

namespace BattleHavoc.Game.Objects.Devices.Types
{
    class AntiAirWeapon : TankDevice
    {
        
        public AntiAirWeapon(GameModule gm, ushort type)
            : base(gm, type)
        {
            base.DeviceIconName = "icon_antiair";
            base.CanUseWhileBlocked = false;
            base.Name = "Anti-Air Weapon";
            base.ResourceType = DeviceResourceType.Single;
            base.MaxResourceLevel = 1;
            base.Usage = DeviceUsageType.Tactical;
            base.UsagePriority = 17;
            base.SelectCooldown = 0.25f;
            base.UseCooldown = 0.25f;

        }



        public override bool UseDevice(float elapsed, DreamscapeEngine.Game.PlayerInput input)
        {
            // Every projectile starts from the tank's velocity plus 900 units along the muzzle
            // direction, then is turned by its own angle.
            Vector2 LaunchVelocity = this.Tank.LinearVelocity + (this.Tank.Cannon.MuzzleDirection * 900);

            for (int i = 0; i < 10; i++)
            {
                // Angles run from -0.25 to 0.20 radians in steps of 0.05: i = 0 gives -0.25, and i
                // = 9 gives 0.20.
                float angle = 0.05f * i - 0.25f;
                AntiAirProjectile entity = this.ParentModule.EntityFactory.Request(
                    64, this.ControllingPlayer, 0, true, true) as AntiAirProjectile;
                // Each projectile's collision height is passed to GetMuzzlePoint to place its
                // start point.
                entity.Launch(this.Tank, this.Tank.Cannon.GetMuzzlePoint(entity.CollisionGeometry.AABB.Height), DreamMath.Rotate(LaunchVelocity, angle));
            }

            this.Tank.PlayAntiAirSoundEffect();

            return true;
        }
    }
}
