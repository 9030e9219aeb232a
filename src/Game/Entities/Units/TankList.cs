/*
 * Wraps a list of tanks with counting and lookup helpers. Each lookup walks the list in order and
 * returns the first match, or null if there is none.
 */
using System.Collections.Generic;
using DreamscapeEngine.Game;
using Microsoft.Xna.Framework;

namespace BattleHavoc.Game.Entities.Units
{
    public class TankList : List<Tank>
    {
        /// <summary>
        /// The count is a byte, so more than 255 matching tanks would wrap around.
        /// </summary>
        public byte CountLiveTanks()
        {
            byte c = 0;
            for (int i = 0; i < Count; i++)
            {
                if (!this[i].IsDestroyed)
                    c++;
            }

            return c;
        }

        public byte CountDeadTanks()
        {
            byte c = 0;
            for (int i = 0; i < Count; i++)
            {
                if (this[i].IsDestroyed)
                    c++;
            }

            return c;
        }

        public Tank GetTank(Player p)
        { 
            for (int i = 0; i < Count;i++)
            { 
                if (this[i].ControllingPlayer == p)
                    return this[i];
            }

            return null;
        }

        /// <summary>
        /// A byte argument selects this overload (network gamer id) and a ushort selects the
        /// entity-id overload, so callers must pass the right type. Tanks without a NetGamer never
        /// match.
        /// </summary>
        public Tank GetTank(byte gamerid)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].ControllingPlayer.NetGamer != null && this[i].ControllingPlayer.NetGamer.Id == gamerid)
                    return this[i];
            }

            return null;
        }

        public Tank GetTank(ushort id)
        {
            for (int i = 0; i < Count; i++)
            {
                // Master tanks match on their own ID, and shadow tanks match on the ID of the
                // master they mirror.
                if ((this[i].IsNetworkMaster && this[i].ID == id) || (this[i].IsNetworkShadow && this[i].NetworkShadowID == id))
                {
                    return this[i];
                }
            }

            return null;
        }

        public Tank GetTank(PlayerIndex index)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].ControllingPlayer.LocalPlayerIndex == index)
                    return this[i];
            }

            return null;
        }

        public Tank GetLiveTank()
        {
            for (int i = 0; i < Count; i++)
            {
                if (!this[i].IsDestroyed)
                    return this[i];
            }

            return null;
        }
    }
}
