/*
 * Shows one player's awards at a time. Each row of the default award list gets a locked or
 * unlocked icon, a title and a description, and the screen also shows hints for going back and for
 * cycling between players. Initialize loads fonts and textures, builds the two hint elements and
 * caches the title for the current player index. SwitchPlayer advances that index with wrap-around
 * and recaches the title. HandleInput cycles on a fresh Y press, Update cycles again when the
 * index has run past the end of the player list, and Draw skips the title and rows while the index
 * is out of range.
 */
#region Using Directives

using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using DreamscapeEngine;
using DreamscapeEngine.Game;
using DreamscapeEngine.Menu;
using DreamscapeEngine.Drawing;
using DreamscapeEngine.Animation;
using DreamscapeEngine.Drawing.Sprites;
using DreamscapeEngine.Effects;

#endregion

namespace BattleHavoc.Game.Module.Menu
{
    /// <summary>
    /// A class for displaying a screen containing awards that a player either has or does not have.
    /// </summary>
    public class AwardsScreen : Screen
    {
        #region Members

        SpriteFont TitleFont;
        SpriteFont Font;

        Texture2D BackgroundTexture;
        Texture2D AwardLockedTexture;
        Texture2D AwardUnlockedTexture;

        TextElement BackButtonText;
        TextElement ChangePlayerButtonText;

        /// <summary>
        /// Index into ParentModule.Players; it can point past the end when the list shrinks, which
        /// Update and Draw both guard against.
        /// </summary>
        int PlayerIndex = 0;

        string TitleString;
        /// <summary>
        /// Half the measured title size, used as the DrawString origin so the title is centred on
        /// its draw point.
        /// </summary>
        Vector2 TitleOrigin;

        #endregion

        #region Construction

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="module"></param>
        /// <param name="set"></param>
        public AwardsScreen(GameModule module, ScreenSet set)
            : base(module, set)
        { }

        #endregion

        #region Initialize

        /// <summary>
        /// <see cref="Screen.Initialize()"/>
        /// </summary>
        public override void Initialize()
        {
            TitleFont = ParentModule.Content.Load<SpriteFont>(ResourcePool.Fonts, "Fonts\\Bionic_18");
            Font = ParentModule.Content.Load<SpriteFont>(ResourcePool.Fonts, "Fonts\\Bionic_14");

            BackgroundTexture = ParentModule.Content.Load<Texture2D>(ResourcePool.Textures, "Textures\\Interface\\Menu\\achievements_background");
            AwardLockedTexture = ParentModule.Content.Load<Texture2D>(ResourcePool.Textures, "Textures\\Interface\\Menu\\achievement_locked");
            AwardUnlockedTexture = ParentModule.Content.Load<Texture2D>(ResourcePool.Textures, "Textures\\Interface\\Menu\\achievement_unlocked");

            // Initialise Button Text
            ChangePlayerButtonText = new TextElement();
            ChangePlayerButtonText.ButtonScale = 0.8f;
            ChangePlayerButtonText.Initialize(ParentModule.Content.Load<SpriteFont>(ResourcePool.Fonts, "Fonts\\Bionic_18"), ParentModule.Content.Load<SpriteFont>(ResourcePool.Fonts, "Fonts\\havok_button_font"));
            ChangePlayerButtonText.Position = new Vector2(675, 623);
            ChangePlayerButtonText.Text = "[Y] Cycle Players";

            BackButtonText = new TextElement();
            BackButtonText.ButtonScale = 0.8f;
            BackButtonText.Initialize(ParentModule.Content.Load<SpriteFont>(ResourcePool.Fonts, "Fonts\\Bionic_18"), ParentModule.Content.Load<SpriteFont>(ResourcePool.Fonts, "Fonts\\havok_button_font"));
            BackButtonText.Position = new Vector2(950, 623);
            BackButtonText.Text = "[B] Back";

            LoadPlayerData();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Wraps to 0 after the last player: with 3 players, index 2 goes to 0. An empty list also
        /// sets it to 0.
        /// </summary>
        void SwitchPlayer()
        {
            // Cycle through the player list
            if (PlayerIndex < ParentModule.Players.Count - 1)
                ++PlayerIndex;
            else
                PlayerIndex = 0;

            // Load the data for the new player
            LoadPlayerData();
        }

        /// <summary>
        /// Only recaches when the index is valid; otherwise the previous title stays until a valid
        /// player appears.
        /// </summary>
        void LoadPlayerData()
        {
            if (ParentModule.Players.Count > PlayerIndex)
            {
                TitleString = string.Format("Awards - {0}", ParentModule.Players[PlayerIndex].Name);
                TitleOrigin = TitleFont.MeasureString(TitleString) * 0.5f;
            }
        }

        #endregion

        #region Input

        /// <summary>
        /// <see cref="Screen.HandleInput()"/>
        /// </summary>
        /// <param name="inputState"></param>
        public override void HandleInput(PlayerInput inputState)
        {
            base.HandleInput(inputState);

            // Process player input
            if (inputState.ButtonY.IsNewlyPressed)
                SwitchPlayer();
        }

        #endregion

        #region Update

        /// <summary>
        /// <see cref="Screen.Update()"/>
        /// </summary>
        /// <param name="elapsed"></param>
        public override void Update(float elapsed)
        {
            // Checked every frame. If the list drops to 2 players while the index is 2,
            // SwitchPlayer finds 2 is not below 1 and resets the index to 0.
            base.Update(elapsed);

            // Safety for player logout
            if (PlayerIndex >= ParentModule.Players.Count)
                 SwitchPlayer();
        }

        #endregion

        #region Draw

        /// <summary>
        /// <see cref="Screen.Draw()"/>
        /// </summary>
        public override void Draw()
        {
            ParentModule.SpriteBatch.Draw(BackgroundTexture, Vector2.Zero, Color.White);

            // Draw screen title
            if (ParentModule.Players.Count > PlayerIndex)
            {
                // Drawn at x 640 with TitleOrigin as the origin, so the title is centred
                // horizontally whatever the player's name length.
                ParentModule.SpriteBatch.DrawString(TitleFont, TitleString, new Vector2(640.0f, 85.0f), Color.Black, 0.0f, TitleOrigin, 1.0f, SpriteEffects.None, 1.0f);

                // Loop through awards
                for (int i = 0; i < Player.DefaultAwardList.Count; i++)
                {
                    // The row count comes from Player.DefaultAwardList, but each row is read from
                    // this player's Awards by the same index, so every player's Awards must be at
                    // least that long.
                    Award award = ParentModule.Players[PlayerIndex].Awards[i];

                    // Rows are 34 pixels apart; row 2 puts its icon at y 257 and its text at y
                    // 263, with text 6 pixels lower to line up with the icon.
                    ParentModule.SpriteBatch.Draw(award.Unlocked ? AwardUnlockedTexture : AwardLockedTexture, new Vector2(165.0f, 189.0f + i * 34), Color.White);
                    ParentModule.SpriteBatch.DrawString(Font, award.Title, new Vector2(207.0f, 195.0f + i * 34), award.Unlocked ? Color.White : Color.Black);
                    ParentModule.SpriteBatch.DrawString(Font, award.Description, new Vector2(430.0f, 195.0f + i * 34), award.Unlocked ? Color.White : Color.Black);
                }
            }

            BackButtonText.Draw(ParentModule.SpriteBatch, Color.White);

            // The cycle hint only appears when there is another player to switch to, although Y
            // still cycles with one player.
            if (ParentModule.Players.Count > 1)
                ChangePlayerButtonText.Draw(ParentModule.SpriteBatch, Color.White);
        }

        #endregion
    }
}
