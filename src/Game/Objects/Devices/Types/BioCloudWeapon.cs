/*
 * Defines the biocloud tank weapon: an equip-only, finite-resource device that holds up to 3 uses,
 * with select and use cooldowns of 2.0 and usage priority 10. Each use requests entity type 59
 * from the entity factory, launches it from the cannon muzzle and shows a muzzle flash.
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
    class BioCloudWeapon : TankDevice
    {
        public BioCloudWeapon(DreamscapeEngine.Game.GameModule gm, ushort type)
            : base(gm, type)
        {
            this.DeviceIconName = "icon_biocloud";
            this.CanUseWhileBlocked = false;
            this.Name = "Biocloud";
            this.ResourceType = DeviceResourceType.FiniteResource;
            this.MaxResourceLevel = 3;
            this.Usage = DeviceUsageType.EquipOnly;
            this.UsagePriority = 10;
            this.SelectCooldown = 2.0f;
            this.UseCooldown = 2.0f;
        }

        public override bool UseDevice(float elapsed, DreamscapeEngine.Game.PlayerInput input)
        {
            // The request result is cast to Projectile and used at once, so type 59 must map to a
            // Projectile.
            Projectile proj = (this.ParentModule.EntityFactory.Request(59, this.ControllingPlayer, 0, true, true) as Projectile);
            // The launch velocity adds the tank's own velocity: with tank velocity (10, 0), muzzle
            // direction (0, -1) and power 300, the projectile leaves at (10, -300). The
            // projectile's bounding-box height is passed when choosing the muzzle point.
            proj.Launch(this.Tank, this.Tank.Cannon.GetMuzzlePoint(proj.CollisionGeometry.AABB.Height), this.Tank.LinearVelocity + this.Tank.Cannon.MuzzleDirection * this.Tank.Cannon.Power);
            
            this.Tank.ShowMuzzleFlash();

            // Always reports success once the launch call returns.
            return true;
        }
    }
}
