/*
 * Defines the orbital laser marker, a tank device that uses a time-based resource with a maximum
 * level of 5, has 8-second select and use cooldowns and cannot be used while blocked. Each use
 * requests an entity of type 56 and launches it from the tank's cannon.
 */
using System;
using BattleHavoc.Game;
using BattleHavoc.Game.Entities.Units;
using BattleHavoc.Game.Entities.Projectiles;
using DreamscapeEngine;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Game.Objects.Devices;


namespace BattleHavoc.Game.Objects.Devices.Types
{
    class OrbitalLaserWeapon : TankDevice
    {
        #region Main Methods


        public OrbitalLaserWeapon(GameModule gm, UInt16 type) : base(gm, type)
        {
            DeviceIconName = "icon_orbitallaser";
            CanUseWhileBlocked = false;
            Name = "Orbital Laser Marker";
            ResourceType = DeviceResourceType.Time;
            MaxResourceLevel = 5;
            Usage = DeviceUsageType.None;
            UsagePriority = 13;
            SelectCooldown = 8f;
            UseCooldown = 8f;
        }

        public override Boolean UseDevice(Single elapsed, PlayerInput input)
        {
            OrbitalLaserProjectile laser = ParentModule.EntityFactory.Request(56, ControllingPlayer, 0, true, true) as OrbitalLaserProjectile;
            // The muzzle point is offset by the projectile's bounding-box height. The launch
            // velocity is the tank's velocity plus the muzzle direction scaled by cannon power,
            // and the method always reports success.
            laser.Launch(Tank, Tank.Cannon.GetMuzzlePoint(laser.CollisionGeometry.AABB.Height), Tank.LinearVelocity + Tank.Cannon.MuzzleDirection * Tank.Cannon.Power);

            return true;
        }


        #endregion
    }
}
