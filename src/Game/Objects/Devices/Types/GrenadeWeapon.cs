/*
 * Defines the grenade tank weapon: an equip-only, finite-resource device that holds up to 25 uses,
 * with select and use cooldowns of 2.5 and usage priority 3. Each use requests entity type 53,
 * launches it as a GrenadeProjectile from the cannon muzzle and reports success; unlike the
 * biocloud weapon, it shows no muzzle flash.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DreamscapeEngine;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Physics.Factories;
using DreamscapeEngine.Game.Objects.Devices;
using DreamscapeEngine.Game.Entities.Objects;
using BattleHavoc.Game.Entities;
using BattleHavoc.Game.Entities.Units;
using BattleHavoc.Game.Entities.Powerups;

namespace BattleHavoc.Game.Objects.Devices.Types
{
    class GrenadeWeapon : TankDevice
    {
        public GrenadeWeapon(DreamscapeEngine.Game.GameModule gm, ushort type)
            : base(gm, type)
        {
            this.DeviceIconName = "icon_bouncingbomb";
            this.CanUseWhileBlocked = false;
            this.Name = "Grenade";
            this.ResourceType = DeviceResourceType.FiniteResource;
            this.MaxResourceLevel = 25.0f;
            this.Usage = DeviceUsageType.EquipOnly;
            this.UsagePriority = 3;
            this.SelectCooldown = 2.5f;
            this.UseCooldown = 2.5f;
        }

        public override bool UseDevice(float elapsed, DreamscapeEngine.Game.PlayerInput input)
        {
            // The request result is cast to GrenadeProjectile and used directly, so type 53 must
            // produce that class.
            BattleHavoc.Game.Entities.Projectiles.GrenadeProjectile proj = (this.ParentModule.EntityFactory.Request(53, this.ControllingPlayer, 0, true, true) as BattleHavoc.Game.Entities.Projectiles.GrenadeProjectile);
            // The velocity is the tank's velocity plus the muzzle direction times the cannon
            // power, so the tank's own motion carries into the throw. The projectile's
            // bounding-box height is passed when choosing the muzzle point.
            proj.Launch(this.Tank, this.Tank.Cannon.GetMuzzlePoint(proj.CollisionGeometry.AABB.Height), this.Tank.LinearVelocity + this.Tank.Cannon.MuzzleDirection * this.Tank.Cannon.Power);

            return true;
        }
    }
}
