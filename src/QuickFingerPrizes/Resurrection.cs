/*
 * Defines a quick-fingers prize named "Resurrection" that revives the given player's tank.
 * GivePrize returns false and grants nothing when the tank is not implemented or lies below y =
 * 720; otherwise it calls Resurrect and returns true.
 */
using BattleHavoc.Game.Entities.Units;
using Microsoft.Xna.Framework.Input;
using DreamscapeEngine.Game;

namespace BattleHavoc.QuickFingerPrizes
{
    class Resurrection : IQuickFingersPrize
    {
        private bool overrideAnnouncement;
        private string description;

        /// <summary>
        /// Never set in this class, so it stays false.
        /// </summary>
        public bool OverrideAnnouncement
        {
            get
            {
                return overrideAnnouncement;
            }
            private set
            {
                overrideAnnouncement = value;
            }
        }

        public string Description
        {
            get
            {
                return description;
            }
            private set
            {
                description = value;
            }
        }

        public Resurrection()
        {
            Description = "Resurrection";
        }      

        public bool GivePrize(Player p)
        {
            Tank t = Tank.ActiveTanks.GetTank(p);
            
            // A Y greater than 720 counts as having fallen off; for example, a tank at y = 760
            // gets no prize.
            if (!t.IsImplemented || t.Position.Y > 720.0f) // Tank fell down
                return false;

            t.Resurrect();
            return true;
        }
    }
}
