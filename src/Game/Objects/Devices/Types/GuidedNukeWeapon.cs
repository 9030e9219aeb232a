/*
 * Tank device that fires a guided nuke. The constructor sets it up as a limited resource with at
 * most 5 uses and 4.5-second select and use cooldowns. UseDevice asks the entity factory for the
 * projectile, launches it from the cannon muzzle, binds the firing tank to it and shows the muzzle
 * flash.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using BattleHavoc;
using BattleHavoc.Game.Entities.Projectiles;
using DreamscapeEngine;
using DreamscapeEngine.Drawing;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Game.Objects;
using DreamscapeEngine.Game.Objects.Devices;
using DreamscapeEngine.Physics;
using DreamscapeEngine.Physics.Dynamics;
using DreamscapeEngine.Physics.Factories;

namespace BattleHavoc.Game.Objects.Devices.Types
{
    class GuidedNukeWeapon : TankDevice
    {

        public GuidedNukeWeapon(GameModule gm, ushort type)
            : base(gm,type)
        {
            DeviceIconName = "icon_homingnuke";
            this.CanUseWhileBlocked = false;
            this.Name = "Guided Nuke";
            this.ResourceType = DeviceResourceType.Limited;
            // The resource level tops out at 5.
            MaxResourceLevel = 5f;
            this.Usage = DeviceUsageType.Discretionary;
            this.UsagePriority = 8;
            this.SelectCooldown = 4.5f;
            this.UseCooldown = 4.5f;
        }



        public override bool UseDevice(float elapsed, PlayerInput input)
        {
            // The factory result is cast directly, so entity type 58 must produce a
            // GuidedNukeProjectile or the cast throws.
            GuidedNukeProjectile gnp = (GuidedNukeProjectile)ParentModule.EntityFactory.Request(58, base.ControllingPlayer,0,true,true);

            // The muzzle point is offset by the projectile's bounding-box height. Launch speed is
            // 600 along the muzzle direction.
            gnp.Launch(Tank, Tank.Cannon.GetMuzzlePoint(gnp.CollisionGeometry.AABB.Height), Tank.Cannon.MuzzleDirection * 600f);
            // The projectile takes over the tank through BindTank after launch.
            gnp.BindTank(Tank);

            Tank.ShowMuzzleFlash();
            
            return true;
        }



    }
}
