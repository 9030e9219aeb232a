/*
 * Handles network message 1002 by reading an EMP action and applying its effect locally through
 * ExecuteEMPEffect.
 */
using BattleHavoc.Game;
using Microsoft.Xna.Framework.Net;
using DreamscapeEngine.Networking.Messaging;
using DreamscapeEngine.Networking;

namespace BattleHavoc.Networking
{
    class MH_EMPAction : NetworkMessageHandler
    {
        private BattleHavocModule ParentGame;

        public NM_EMPAction Action;

        public MH_EMPAction(BattleHavocModule pg) : base(1002)
        { ParentGame = pg; Action = new NM_EMPAction(); }

        public override void HandleIncomingMessage(PacketReader reader)
        {
            // The same NM_EMPAction instance is reused, so each message overwrites the previous
            // values; null is passed as the effect's first argument.
            Action.Read(reader);
            ParentGame.ExecuteEMPEffect(null, Action.Position, Action.Radius, Action.Duration, Action.Attenuation);
        }
    }
}
