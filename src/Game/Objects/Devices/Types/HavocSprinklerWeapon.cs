/*
 * Defines a tank weapon that fires one Havoc Sprinkler projectile per use, with an 8-unit cooldown
 * both after selection and after firing. The projectile is requested from the entity factory under
 * the name the entity plugin registers as id 63.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using DreamscapeEngine;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Game.Entities.Management;
using DreamscapeEngine.Game.Objects.Devices;
using BattleHavoc.Game.Objects.Devices;
using BattleHavoc.Game.Entities.Units;
using BattleHavoc.Game.Entities.Projectiles;

namespace BattleHavoc.Game.Objects.Devices.Types
{
    class HavocSprinklerWeapon : TankDevice
    {
        public HavocSprinklerWeapon(GameModule gm, ushort type)
            : base(gm, type) 
        {
            DeviceIconName = "icon_havocsprinkler";
            CanUseWhileBlocked = false;

            Name = "Havoc Sprinkler";
            ResourceType = DeviceResourceType.Continuous;
            MaxResourceLevel = 1;
            Usage = DeviceUsageType.Variable;
            UsagePriority = 14;
            SelectCooldown = 8.0f;
            UseCooldown = 8.0f;
        }

        public override bool UseDevice(float elapsed, PlayerInput input)
        {
            Projectile p = ParentModule.EntityFactory.Request(
                EntityTypeLibrary.GetType("HavocSprinklerProjectile"), 
                ControllingPlayer, 0, true, true) as Projectile;

            // The launch velocity is the tank's own velocity plus the muzzle direction scaled by
            // cannon power, so a moving tank carries the shot with it. The muzzle point is
            // computed from the projectile's bounding-box height.
            p.Launch(Tank, Tank.Cannon.GetMuzzlePoint(p.CollisionGeometry.AABB.Height), Tank.LinearVelocity + Tank.Cannon.MuzzleDirection * Tank.Cannon.Power);

            Tank.ShowMuzzleFlash();

            return true;
        }
    }
}
