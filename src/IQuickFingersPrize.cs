/*
 * Prize contract: a description, an announcement override flag, and a GivePrize returning bool.
 */
using DreamscapeEngine;
using DreamscapeEngine.Game;

namespace BattleHavoc
{
    interface IQuickFingersPrize
    {
        bool OverrideAnnouncement { get; }
        string Description { get; }
        bool GivePrize( Player p );
    }
}
