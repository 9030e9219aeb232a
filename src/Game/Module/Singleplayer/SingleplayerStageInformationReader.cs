/*
 * Deserializes a SingleplayerStageInformation from compiled content, filling the existing instance
 * when one is given and a new one otherwise.
 */
#region Using Statements

using BattleHavoc.Game;
using BattleHavoc.Game.Objects.Devices;

using DreamscapeEngine;
using DreamscapeEngine.Effects;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace BattleHavoc.Game.Module.Singleplayer
{
    class SingleplayerStageInformationReader : ContentTypeReader<SingleplayerStageInformation>
    {

        protected override SingleplayerStageInformation Read(ContentReader input, SingleplayerStageInformation existingInstance)
        {
            if (existingInstance == null) existingInstance = new SingleplayerStageInformation();
            
            // Fields are read in a fixed order: name, target count as one byte, the gold, silver
            // and bronze times, mission file, thumbnail, and trial flag. This order must match the
            // order the content was written in.
            existingInstance.Name = input.ReadString();
            existingInstance.NumberOfTargets = input.ReadByte();

            existingInstance.TimeForGold = input.ReadSingle();
            existingInstance.TimeForSilver = input.ReadSingle();
            existingInstance.TimeForBronze = input.ReadSingle();

            existingInstance.MissionFile = input.ReadString();
            existingInstance.MissionThumb = input.ReadString();

            existingInstance.CanPlayInTrial = input.ReadBoolean();

            return existingInstance;
        }
    }
}
