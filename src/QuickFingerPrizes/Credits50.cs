/*
 * A quick-fingers prize that gives the player 50 money and always reports success.
 * OverrideAnnouncement is never set, so it stays false.
 */
#region Using Statements

using BattleHavoc.Game;
using DreamscapeEngine.Game;
#endregion
namespace BattleHavoc.QuickFingerPrizes
{
    class Credits50 : IQuickFingersPrize
    {
        public bool OverrideAnnouncement { get; private set; }

        public string Description { get; private set; }

        public Credits50()
        {
            Description = "50 Credits";
        }

        public bool GivePrize(Player p)
        {
            p.GiveMoney(50, false);
            return true;
        }
    }
}
