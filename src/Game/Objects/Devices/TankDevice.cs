/*
 * Serves as the base for tank-mounted devices and holds the tank bound through BindTank. Unless
 * CanUseWhileBlocked is set, it refuses use while the cannon's muzzle location is not valid,
 * before passing on to Device.Use.
 */
using DreamscapeEngine.Game.Objects.Devices;
using DreamscapeEngine.Game;
using BattleHavoc.Game.Entities.Units;

namespace BattleHavoc.Game.Objects.Devices
{
    public abstract class TankDevice : Device
    {
        #region Properties
        public string DeviceIconName { get; protected set; }

        public bool CanUseWhileBlocked { get; protected set; }

        protected Tank Tank { get; private set; }
        #endregion

        #region Bindings
        public void BindTank(Tank tank)
        {
            Tank = tank;
        }
        #endregion

        #region Constructors
        public TankDevice(GameModule gm, ushort type)
            : base(gm, type)
        {

        }
        #endregion

        #region Methods
        public override void Use(float elapsed, PlayerInput input)
        {
            // Tank is read here, so BindTank must have run before the first Use.
            if(!CanUseWhileBlocked)
                if (!Tank.Cannon.IsValidMuzzleLocation) return;

            base.Use(elapsed, input);
        }
        #endregion
    }
}
