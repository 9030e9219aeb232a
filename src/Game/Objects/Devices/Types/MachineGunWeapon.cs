/*
 * Configures a rapid-fire tank weapon with up to 200 rounds and a 0.125-second cooldown. Each use
 * launches one projectile from the muzzle, starts the tank's machine gun sound and shows the
 * flash, and EndUseDevice stops the sound when firing ends.
 */
using DreamscapeEngine.Game;
using BattleHavoc.Game.Entities.Projectiles;
using DreamscapeEngine.Game.Entities;
using BattleHavoc.Game.Entities.Units;

namespace BattleHavoc.Game.Objects.Devices.Types
{
    class MachineGunWeapon : TankDevice
    {
        #region Constructors
        public MachineGunWeapon(GameModule gm, ushort type)
            : base(gm, type)
        {
            DeviceIconName = "icon_machinegun";

            CanUseWhileBlocked = false;

            Name = "Chaingun";

            ResourceType = DreamscapeEngine.Game.Objects.Devices.DeviceResourceType.MANUAL;

            MaxResourceLevel = 200;
            Usage = DreamscapeEngine.Game.Objects.Devices.DeviceUsageType.AUTOMATIC;
            UsagePriority = 2;

            SelectCooldown = 0.125f;
            UseCooldown = 0.125f;
            DisableCooldownMultiplier = true;
        }
        #endregion

        #region Methods
        public override bool UseDevice(float elapsed, PlayerInput input)
        {
            MachineGunProjectile mgp = ParentModule.EntityFactory.Request(54, ControllingPlayer, 0, true, true) as MachineGunProjectile;

            // Uses FullPower rather than the current Power, so bullet speed does not follow the
            // cannon's power setting. The tank's velocity is still added.
            mgp.Launch(Tank, Tank.Cannon.GetMuzzlePoint(mgp.CollisionGeometry.AABB.Height), Tank.LinearVelocity + Tank.Cannon.MuzzleDirection*Tank.Cannon.FullPower);

            Tank.StartMachineGunSound();
            Tank.ShowMuzzleFlash();

            return true;
        }

        public override void EndUseDevice()
        {
            // StartMachineGunSound is called on every shot, and this is where that sound is
            // stopped, before base.EndUseDevice runs.
            Tank.StopMachineGunSound();

            base.EndUseDevice();
        }
        #endregion
    }
}
