/*
 * Fires a projectile on each use, and the device switches between a long and a short cooldown so
 * that two shots come close together. UseCooldown acts as the state: 5 means the next shot is the
 * first of a pair and 0.25 means it is the second. OnSelect resets the state to 5.
 */
using System;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Game.Entities.Management;
using DreamscapeEngine.Game.Objects.Devices;
using BattleHavoc.Game.Entities.Projectiles;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace BattleHavoc.Game.Objects.Devices.Types
{
    /// <summary>
    /// Allows your tank to fire a second shot in quick succession.
    /// </summary>
    class DoubleShotWeapon : TankDevice
    {
        private const float PrimaryCoolDown = 5;
        private const float SecondaryCoolDown = 0.25f;

        // Initializers
        public DoubleShotWeapon(GameModule gm, ushort type)
            : base(gm, type)
        {
            DeviceIconName = "icon_doubleshot";
            CanUseWhileBlocked = false;
            this.Name = "Double Shot";
            ResourceType = DeviceResourceType.ResourceConsumption;
            MaxResourceLevel = 3.0f;
            Usage = DeviceUsageType.Instant;
            UsagePriority = 5;
            SelectCooldown = 5;
            base.UseCooldown = PrimaryCoolDown;

        }

        public override void OnSelect()
        {
            base.OnSelect();

            // Reselecting always restarts the pair at the first shot.
            UseCooldown = PrimaryCoolDown;
        }

        public override bool UseDevice(float elapsed, PlayerInput input)
        {
            DefaultProjectile projectile = ParentModule.EntityFactory.Request(EntityTypeLibrary.GetType("DefaultProjectile"), ControllingPlayer) as DefaultProjectile;
            
            // The launch velocity is the tank's own velocity plus the muzzle direction scaled by
            // cannon power.
            projectile.Launch(Tank, Tank.Cannon.GetMuzzlePoint(projectile.CollisionGeometry.AABB.Height), Tank.LinearVelocity + Tank.Cannon.MuzzleDirection * Tank.Cannon.Power);

            Tank.ShowMuzzleFlash();

            // The exact float compare works because UseCooldown is only ever set to these two
            // constants. The first shot sets the short cooldown and adds 1 to ResourceLevel, and
            // the second restores the 5-second cooldown.
            if (UseCooldown == PrimaryCoolDown)
            {
                UseCooldown = SecondaryCoolDown;
                
                ResourceLevel += 1;
            }
            else
            {
                UseCooldown = PrimaryCoolDown;
                
            }

            return true;
        }
    }
}
