/*
 * Fires a burst of eight projectiles from a tank's cannon, one every 0.1 seconds from 0 to 0.7
 * seconds. Each shot is pushed sideways by its own entry in a fixed offset table. UseDevice fires
 * the first shot at once and hands the other seven to the module's task scheduler. FireStinger
 * does the per-shot work. The device's overheat resource level and six-second select and use
 * cooldowns are set in the constructor.
 */
using DreamscapeEngine;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Objects.Devices;
using BattleHavoc.Game.Entities.Projectiles;

namespace BattleHavoc.Game.Objects.Devices.Types
{
    class StingerWeapon : TankDevice
    {
        /// <summary>
        /// One offset per shot, taken in order by index 0 through 7. -0.15 appears twice, at the
        /// first and last shots.
        /// </summary>
        static float[] StingerOffsets = new float[]
        {
            -0.15f, 0.1f, -0.1f, -0.05f, 0.05f, 0, 0.15f, -0.15f
        };

        #region Construction
        /// <summary>
        /// Creates an instance of the stinger weapon.
        /// </summary>
        /// <param name="gm">The game module where this device resides.</param>
        /// <param name="type">Device type.</param>
        public StingerWeapon(GameModule gm, ushort type)
            : base(gm, type)
        {
            DeviceIconName = "icon_stinger";
            CanUseWhileBlocked = false;

            Name = "Stinger";
            ResourceType = DeviceResourceType.OverHeat;
            MaxResourceLevel = 3f;
            Usage = DeviceUsageType.Weapon;
            UsagePriority = 9;
            SelectCooldown = 6f;
            UseCooldown = 6f;
        }
        #endregion

        #region Usage
        public override bool UseDevice(float elapsed, PlayerInput input)
        {
            // Locks the device while the burst runs. The scheduled shots at 0.4 to 0.7 seconds
            // each clear the lock again.
            IsLocked = true;
            FireStinger(StingerOffsets[0]);

            ParentModule.TaskScheduler.ScheduleTask(0.1f, () =>
                FireStinger(StingerOffsets[1]));
            ParentModule.TaskScheduler.ScheduleTask(0.2f, () =>
                FireStinger(StingerOffsets[2]));
            ParentModule.TaskScheduler.ScheduleTask(0.3f, () =>
                FireStinger(StingerOffsets[3]));
            ParentModule.TaskScheduler.ScheduleTask(0.4f, () =>
                {
                    FireStinger(StingerOffsets[4]);
                    IsLocked = false;
                });
            ParentModule.TaskScheduler.ScheduleTask(0.5f, () =>
                {
                    FireStinger(StingerOffsets[5]);
                    IsLocked = false;
                });
            ParentModule.TaskScheduler.ScheduleTask(0.6f, () =>
                {
                    FireStinger(StingerOffsets[6]);
                    IsLocked = false;
                });
            ParentModule.TaskScheduler.ScheduleTask(0.7f, () =>
                {
                    FireStinger(StingerOffsets[7]);
                    IsLocked = false;
                });

            return true;
        }

        private void FireStinger(float offset)
        {
            // Requests entity type 62 for the controlling player and casts the result to a stinger
            // projectile.
            StingerProjectile proj = ParentModule.EntityFactory.Request(62,
                ControllingPlayer, 0, true, true) as StingerProjectile;
            // Launches the projectile from the muzzle point, using the projectile's collision box
            // height. Its velocity is the tank's velocity plus the muzzle direction rotated by the
            // offset and scaled by the cannon's power, so offset 0 fires straight along the
            // barrel.
            proj.Launch(Tank, Tank.Cannon.GetMuzzlePoint(proj.CollisionGeometry.AABB.Height),
                Tank.LinearVelocity + DreamMath.Rotate(Tank.Cannon.MuzzleDirection, offset) * Tank.Cannon.Power);

            Tank.ShowMuzzleFlash();
        }
        #endregion
    }
}
