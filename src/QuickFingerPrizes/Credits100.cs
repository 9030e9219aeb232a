/*
 * Quick-fingers prize worth 100 credits. GivePrize adds the money to the player and always reports
 * success. OverrideAnnouncement is never set, so it stays false.
 */
using System.Security.Cryptography;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using DreamscapeEngine;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using BattleHavoc.Game.Objects.Devices.Types;
using BattleHavoc.Game.Objects.Devices;

namespace BattleHavoc.QuickFingerPrizes
{
    class Credits100 : IQuickFingersPrize
    {
        public bool OverrideAnnouncement { get; private set; }
        public string Description { get; private set; }



        public Credits100()
        {
            this.Description = "100 Credits";
        }



        public bool GivePrize(Player p)
        {
            // The player receives 100 credits, with false passed as GiveMoney's second argument.
            p.GiveMoney(100, false);
            return true;
        }
    }
}
