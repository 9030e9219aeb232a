/*
 * Applies an incoming RespawnTank message: it reads the data into the Message field, looks up the
 * active tank by gamer ID and respawns it at the sent position.
 */
using Microsoft.Xna.Framework.Net;
using DreamscapeEngine;
using DreamscapeEngine.Networking.Messaging;
using BattleHavoc.Game.Entities;
using BattleHavoc.Game.Entities.Units;

namespace BattleHavoc.Networking {
    class MH_RespawnTank : NetworkMessageHandler {
        // NOTE: This message has no server responsibilities.

        // Data members
        BattleHavocModule ParentModule;
        public NM_RespawnTank Message = new NM_RespawnTank();

        // Constructors
        public MH_RespawnTank(BattleHavocModule pg)
            : base((ushort)BattleHavocNetworkMessages.RespawnTank) {
                ParentModule = pg;
        }

        // Methods
        public override void HandleIncomingMessage(PacketReader reader) {
            Message.Read(reader);

            Tank t = Tank.ActiveTanks.GetTank(Message.GamerID);
            // A gamer ID with no active tank leaves the message without effect.
            if(t != null) t.Respawn(Message.Position);
        }
    }
}
