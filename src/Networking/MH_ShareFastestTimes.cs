/*
 * Handles message id 1003 by merging every entry of a received fastest-time board into
 * FastestTimeManager.
 */
using BattleHavoc.Game.Module;
using DreamscapeEngine.Networking.Messaging;
using Microsoft.Xna.Framework.Net;

namespace BattleHavoc.Networking
{
    class MH_ShareFastestTimes : NetworkMessageHandler
    {
        private BattleHavocModule ParentModule;

        public NM_ShareFastestTimes Message;

        public MH_ShareFastestTimes(BattleHavocModule module)
            : base((ushort)1003)
        {
            this.ParentModule = module;
            this.Message = new NM_ShareFastestTimes();
        }

        /// <summary>
        /// Reads into the single reused message under its lock. Each entry's position in the outer
        /// list becomes its level index, and every time is reported as live. ReportTime's duplicate
        /// check keeps boards received again from adding copies, and the list is dropped
        /// afterwards.
        /// </summary>
        public override void HandleIncomingMessage(PacketReader reader)
        {
            lock (Message)
            {
                this.Message.Read(reader);

                for (int levelIndex = 0; levelIndex < Message.FastestTimes.Count; levelIndex++)
                {
                    for (int timeIndex = 0; timeIndex < Message.FastestTimes[levelIndex].Count; timeIndex++)
                    {
                        FastestTimeManager.ReportTime(levelIndex, 
                            Message.FastestTimes[levelIndex][timeIndex].GamerTag,
                            Message.FastestTimes[levelIndex][timeIndex].Time, true);
                    }
                }

                this.Message.FastestTimes = null;
            }
        }
    }
}
