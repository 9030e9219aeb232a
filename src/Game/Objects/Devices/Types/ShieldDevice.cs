/*
 * Device that keeps its tank's shield up while it is being used, limited by a timer resource of at
 * most 2. It can be used while blocked and has no select or use cooldown.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Objects;
using DreamscapeEngine.Game.Objects.Devices;
using DreamscapeEngine.Game.Objects.Devices.Management;
using DreamscapeEngine.Game.Entities;

using BattleHavoc.Game.Entities.Units;

namespace BattleHavoc.Game.Objects.Devices.Types
{
	class ShieldDevice : TankDevice
	{
		/// <summary>
		/// Set once ActivateShield succeeds, so repeated UseDevice calls during one use do not
		/// activate the shield again.
		/// </summary>
		private bool IsShieldActive = false;

		public ShieldDevice(GameModule gm, ushort type) :
			base( gm, type )
		{
			this.DeviceIconName = "icon_shield";
			this.CanUseWhileBlocked = true;
			this.Name = "Shield";
			this.ResourceType = DeviceResourceType.Timer;
			this.MaxResourceLevel = 2.0f;
			this.Usage = DeviceUsageType.Combat;
			this.UsagePriority = -1;

			this.SelectCooldown = 0.0f;
			this.UseCooldown = 0.0f;
		}

		public override bool UseDevice( float elapsed, PlayerInput input )
		{
			if( IsShieldActive )
				return true;

			if( this.Tank.ActivateShield())
			{
				IsShieldActive = true;
				return true;
			}

			// The flag stays clear, so the next call tries to activate again.
			return false;
		}

		public override void EndUseDevice()
		{
			this.Tank.DeActivateShield();
			// Cleared so the next use activates the shield again.
			IsShieldActive = false;
		}
	}
}
