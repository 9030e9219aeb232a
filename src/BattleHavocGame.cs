/*
 * Game entry class: once the base engine content has loaded, it creates a BattleHavocModule bound
 * to this game and sets it as the active game.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


using DreamscapeEngine;
using DreamscapeEngine.Animation;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;


namespace BattleHavoc
{
    public class BattleHavocGame : DreamscapeGame
    {

        public BattleHavocGame()
            : base()
        {

        }

        protected override void LoadContent()
        {
            base.LoadContent();
            SetActiveGame(new BattleHavocModule(this));
        }
    }
}
