/*
 * Defines the proximity mine, a tank device that uses a time-based resource with a maximum level
 * of 5, has 2.7-second cooldowns and can be used while blocked. Each use requests an entity of
 * type 51 and places it at the tank's position.
 */
using System;
using BattleHavoc.Game;
using BattleHavoc.Game.Entities.Units;
using DreamscapeEngine;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Game.Objects.Devices;


namespace BattleHavoc.Game.Objects.Devices.Types
{
    class ProximityMineWeapon : TankDevice
    {
        #region Main Methods


        public ProximityMineWeapon(GameModule gm, UInt16 type) : base(gm, type)
        {
            DeviceIconName = "icon_proximitymine";
            CanUseWhileBlocked = true;
            Name = "Proximity Mine";
            ResourceType = DeviceResourceType.Time;
            MaxResourceLevel = 5;
            Usage = DeviceUsageType.None;
            UsagePriority = 4;
            SelectCooldown = 2.7f;
            UseCooldown = 2.7f;
        }

        public override Boolean UseDevice(Single elapsed, PlayerInput input)
        {
            Entity mine = ParentModule.EntityFactory.Request(51, ControllingPlayer, 0, true, true);
            // The mine is placed at the tank's own position rather than at a launch point, and the
            // method always reports success.
            mine.SetPosition(Tank.Position);
            return true;
        }



        #endregion
    }
}
