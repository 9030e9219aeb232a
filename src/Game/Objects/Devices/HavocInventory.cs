/*
 * A device inventory for one tank that starts with DefaultWeapon and treats DeviceLibrary[0] as
 * the weapon slot, cycled with the L and R buttons. Devices are tied to the tank in two ways.
 * BindTank pushes the tank to every device already in every library, and OnDeviceCreated binds
 * each device created afterwards, so devices get the tank whether they exist before or after the
 * bind.
 */
using Microsoft.Xna.Framework.Audio;
using DreamscapeEngine;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Objects.Devices;
using DreamscapeEngine.Networking;
using DreamscapeEngine.Networking.Messaging;
using DreamscapeEngine.Game.Objects.Devices.Management;
using BattleHavoc.Game.Entities.Units;
using BattleHavoc.Game.Entities.Projectiles;

namespace BattleHavoc.Game.Objects.Devices {
    /// <summary>
    /// Provides a Havoc device inventory.
    /// </summary>
    public class HavocInventory : DeviceInventory {
        // Data members
        private SoundEffect SwitchSoundEffect;
        private SoundEffectInstance SwitchSoundEffectInstance;

        // Changeables
        private void PlaySwitchSound() {
            // One instance is kept: the first call plays at volume 0.5 and stores it, and later
            // calls resume it whenever it is not playing.
            if(SwitchSoundEffectInstance == null) SwitchSoundEffectInstance = SwitchSoundEffect.Play(0.5f);
            else if(SwitchSoundEffectInstance.State != Microsoft.Xna.Framework.Audio.SoundState.Playing) SwitchSoundEffectInstance.Resume();
        }

        Tank fx;
        // Accessors
        private Tank BoundTank {
            get { return fx; }
            set { fx = value; }
        }
        public void BindTank(Tank t) {
            BoundTank = t;

            // NOTE: This is dirty.
            for(int x=0;x<DeviceLibrary.Length;x++) {
                // The foreach casts each device to TankDevice, so every device in these libraries
                // must be one.
                foreach(TankDevice d in DeviceLibrary[x].Devices) {
                    d.BindTank(BoundTank);
                }
            }
        }

        /// <summary>
        /// Returns the current device.
        /// </summary>
        public Device CurrentDevice {
            get { return DeviceLibrary[0].SelectedDevice; }
        }

        /// <summary>
        /// Returns the current TankDevice/weapon.
        /// </summary>
        public TankDevice CurrentWeapon {
            // Casts the same slot-0 selection that CurrentDevice returns.
            get { return (TankDevice)DeviceLibrary[0].SelectedDevice; }
        }

        // Constructors
        public HavocInventory(GameModule gm)
            : base(gm) {
            AddDevice(DeviceTypeLibrary.GetType("DefaultWeapon"));
            SwitchSoundEffect = base.ParentModule.Content.Load<SoundEffect>(ResourcePool.InGame, @"Sounds\Tank\tank_switchweapon");
        }

        // Methods
        public override void HandleInput(PlayerInput input, float elapsed) {
            base.HandleInput(input, elapsed);

            if(input.ButtonL.IsNewlyPressed) {
                // The sound plays only when the selection call reports a change.
                if(DeviceLibrary[0].SelectPreviousDevice()) PlaySwitchSound();
            }
            else if(input.ButtonR.IsNewlyPressed) {
                if(DeviceLibrary[0].SelectNextDevice()) PlaySwitchSound();
            }
        }

        public override void OnDeviceCreated(Device d) {
            base.OnDeviceCreated(d);

            if(BoundTank != null) {
                TankDevice tdevice = d as TankDevice;
                // The as cast skips devices that are not TankDevices.
                if(tdevice != null) tdevice.BindTank(BoundTank);
            }
        }
    }
}
