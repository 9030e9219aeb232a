/*
 * Prize that gives the winning player's tank one guided nuke by adding 1.0 of that device type's
 * resource to its inventory.
 */
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Objects.Devices.Management;
using BattleHavoc.Game.Entities.Units;

namespace BattleHavoc.QuickFingerPrizes
{
    class GuidedNuke : IQuickFingersPrize
	{
		public bool OverrideAnnouncement { get; private set; }
		public string Description { get; private set; }

		public GuidedNuke()
		{
			this.Description = "a guided nuke";
		}

		public bool GivePrize( Player p )
		{
			Tank.ActiveTanks.GetTank( p ).Inventory.GiveResources(
				DeviceTypeLibrary.GetType( "GuidedNukeWeapon" ), 1.0f );
			// Reports success on every call.
			return true;
		}
    }
}
