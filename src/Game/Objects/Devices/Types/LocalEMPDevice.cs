/*
 * Configures an EMP tank device that, on each use, asks BattleHavocModule to run an EMP effect
 * centred on the tank, with the tank as the source.
 */
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using BattleHavoc.Game.Entities.Units;

namespace BattleHavoc.Game.Objects.Devices.Types
{
    class LocalEMPDevice : TankDevice
    {
        #region Variables
        /// <summary>
        /// The radius of 250 and duration of 6 are passed unchanged to ExecuteEMPEffect.
        /// </summary>
        const ushort EMPRadius = 250;
        const float EMPDuration = 6;
        #endregion

        #region Constructors
        public LocalEMPDevice(GameModule gm, ushort type)
            : base(gm, type)
        {
            DeviceIconName = "icon_emp";

            // Unlike the weapons, this device still works when the muzzle location is invalid,
            // since it launches nothing from the muzzle.
            CanUseWhileBlocked = true;

            Name = "EMP Device";

            ResourceType = DreamscapeEngine.Game.Objects.Devices.DeviceResourceType.MANUAL;

            MaxResourceLevel = 1;
            Usage = DreamscapeEngine.Game.Objects.Devices.DeviceUsageType.AUTOMATIC;
            UsagePriority = 6;

            SelectCooldown = 0.25f;
            UseCooldown = 0.25f;
        }
        #endregion

        #region Methods
        public override bool UseDevice(float elapsed, PlayerInput input)
        {
            (ParentModule as BattleHavocModule).ExecuteEMPEffect(Tank, Tank.Position, EMPRadius, EMPDuration, true);

            return true;
        }
        #endregion
    }
}
