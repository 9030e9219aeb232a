/*
 * Base for in-game menu screens. It draws a panel centred on the 1280 by 720 screen, a command
 * hint line, and a highlight bracket that follows the selected item. Initialize creates the
 * highlight and hooks selection changes to it. LoadResources loads the panel and menu sounds.
 * Update and Draw forward to the highlight before the base screen, so Initialize must run before
 * either.
 */
using DreamscapeEngine.Menu;
using DreamscapeEngine.Game;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using DreamscapeEngine;
using DreamscapeEngine.Drawing;

namespace BattleHavoc.Game.Module.Menu
{
    abstract class IGBaseScreen : Screen
    {
        protected HighlightBracket Highlight;

        private Texture2D Background;
        /// <summary>
        /// Centre of a 1280 by 720 screen. The panel is drawn here.
        /// </summary>
        private Vector2 ScreenCenter = new Vector2(640, 360);
        private Vector2 BackgroundOrigin;

        private TextElement CommandsText;



        public IGBaseScreen(GameModule module, ScreenSet set)
            : base(module, set)
        {
        }



        public override void Initialize()
        {
            Highlight = new HighlightBracket(ParentModule);
            // Every selection change moves the highlight bracket to the newly selected item.
            Items.OnSelectionChanged += new ItemList.SelectionChangedCallback(Items_OnSelectionChanged);

            CommandsText = new TextElement();
            CommandsText.ButtonScale = .8f;
            // The text element gets two fonts: a regular text font and a button font.
            CommandsText.Initialize(ParentModule.Content.Load<SpriteFont>(ResourcePool.Menu, @"Fonts\Bionic_18"), ParentModule.Content.Load<SpriteFont>(ResourcePool.Menu, @"Fonts\havok_button_font"));
            CommandsText.Position = new Vector2(528, 440);
            CommandsText.Text = "[A] Select [B] Back";
        }



        public override void LoadResources()
        {
            Background = ParentModule.Content.Load<Texture2D>(ResourcePool.Shared, @"Textures\Interface\Menu\ingame_menu_panel");
            // The half-size origin centres the panel on ScreenCenter.
            BackgroundOrigin = new Vector2(Background.Width / 2, Background.Height / 2);

            LoadSelectionChangedSound(@"Sounds\GUI\move");
            LoadUseSound(@"Sounds\GUI\select");
            base.LoadResources();
        }



        #region Event Handlers

        private void Items_OnSelectionChanged(Item newItem)
        {
            Highlight.Highlight(newItem);
        }

        #endregion

        #region Update & Render

        public override void Update(float elapsed)
        {
            Highlight.Update(elapsed);
            base.Update(elapsed);
        }

        public override void Draw()
        {
            // The panel is drawn first, then the hint text and highlight, then the base screen's
            // items.
            ParentModule.SpriteBatch.Draw(Background, ScreenCenter, null, Color.White, 0, BackgroundOrigin, 1, SpriteEffects.None, 1);
            CommandsText.Draw(ParentModule.SpriteBatch, Color.White);
            Highlight.Draw();
            base.Draw();
        }

        #endregion
    }
}
