/*
 * Network message 1003 sends lists of fastest-time records, one inner list per entry of the outer
 * list. Write skips records whose Live is false, and Read marks every record it receives as live.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DreamscapeEngine.Networking.Messaging;
using DreamscapeEngine.Networking;
using Microsoft.Xna.Framework.Net;

namespace BattleHavoc.Networking
{
    public class NM_ShareFastestTimes : NetworkMessage
    {
        public List<List<FastestTimeRecord>> FastestTimes;

        public NM_ShareFastestTimes()
            : base(1003)
        {

        }

        public override void Read(PacketReader reader)
        {
            int main_count = reader.ReadInt32();

            FastestTimes = new List<List<FastestTimeRecord>>();
            for (int i = 0; i < main_count; i++)
            {
                int branch_count = reader.ReadInt32();

                FastestTimes.Add(new List<FastestTimeRecord>());
                for (int j = 0; j < branch_count; j++)
                {
                    FastestTimes[i].Add(new FastestTimeRecord(reader.ReadString(), reader.ReadSingle(), true));
                }
            }
        }

        public override void Write(PacketWriter writer)
        {
            int tmp_branch_count;
            int tmp_live_count;

            writer.Write(FastestTimes.Count);
            for (int i = 0; i < FastestTimes.Count; i++)
            {
                // Remembers where this list's count is written, so it can be overwritten once the
                // live records are counted.
                tmp_branch_count = writer.Position;
                tmp_live_count = 0;

                // This is a placeholder: the full count is written first and later replaced by the
                // live count. Both are 32-bit ints, so the overwrite fits exactly. For example, a
                // list of 3 records with 1 live writes 3, then one tag and time, then rewrites the
                // 3 as 1.
                writer.Write(FastestTimes[i].Count);
                for (int j = 0; j < FastestTimes[i].Count; j++)
                {
                    if (FastestTimes[i][j].Live)
                    {
                        writer.Write(FastestTimes[i][j].GamerTag);
                        writer.Write(FastestTimes[i][j].Time);
                        tmp_live_count++;
                    }
                }

                writer.Position = tmp_branch_count;
                writer.Write(tmp_live_count);
                // Moves back to the end so the next list is written after this one.
                writer.Position = writer.Length;
            }
        }
    }
}
