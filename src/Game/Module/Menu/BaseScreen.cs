/*
 * Abstract menu screen that supplies the shared frame for game menus. This includes the
 * full-screen background, optional doors, a panel whose height subclasses move through PanelTop, a
 * "[B] Back" prompt, and a highlight bracket that follows the selected item. In trial mode it also
 * shows a "TRIAL" label and a buy prompt, and pressing X switches to PurchaseScreen. Initialize
 * creates the highlight and text elements, and LoadResources loads the textures and GUI sounds;
 * both must run before Update or Draw use them. Subclasses call base.Initialize first, then add
 * their own items and adjust the protected flags.
 */
using System;
using DreamscapeEngine.Menu;
using DreamscapeEngine.Game;
using DreamscapeEngine.Drawing;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using DreamscapeEngine;

namespace BattleHavoc.Game.Module.Menu
{
    abstract class BaseScreen : DreamscapeEngine.Menu.Screen
    {

        #region Members

        /// <summary>
        /// Created in Initialize and moved to the new item on every selection change.
        /// </summary>
        protected HighlightBracket Highlight;
        protected bool ShowDoors = true;
        /// <summary>
        /// Y coordinate of the menu panel. Subclasses overwrite the default of 400 after
        /// base.Initialize.
        /// </summary>
        protected float PanelTop = 400;
        protected bool ShowBackText = true;
        private Texture2D DoorLeft;
        private Texture2D DoorRight;
        private Texture2D Background;
        private Texture2D Panel;
        private Texture2D PanelBase;  
        private TextElement BackText;
        private TextElement UnlockFullVersionText;
        private SpriteFont TrialFont;

        #endregion

        #region Constructor

        public BaseScreen(GameModule module, ScreenSet set)
            : base(module, set)
        {
        }

        #endregion

        #region Public Methods

        public override void Initialize()
        {

            Highlight = new HighlightBracket(ParentModule);

            // Selection changes are routed to Items_OnSelectionChanged, which moves the bracket
            // onto the newly selected item.
            Items.OnSelectionChanged += new DreamscapeEngine.Menu.ItemList.SelectionChangedCallback(Items_OnSelectionChanged);


            BackText = new TextElement();
            BackText.ButtonScale = 0.8f;
            BackText.Initialize(
                ParentModule.Content.Load<SpriteFont>(ResourcePool.CommonResources, @"Fonts\Bionic_18"),
                ParentModule.Content.Load<SpriteFont>(ResourcePool.CommonResources, @"Fonts\havok_button_font"));
            BackText.Position = new Vector2(993, 618);
            BackText.Text = "[B] Back";

            TrialFont = ParentModule.Content.Load<SpriteFont>(ResourcePool.CommonResources, @"Fonts\Bionic_24");

            // The buy prompt exists only in trial mode. Update and Draw check the same IsTrialMode
            // flag before using it.
            if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
            {
                UnlockFullVersionText = new TextElement();
                UnlockFullVersionText.ButtonScale = 0.8f;
                UnlockFullVersionText.Initialize(
                    ParentModule.Content.Load<SpriteFont>(ResourcePool.CommonResources, @"Fonts\Bionic_18"),
                    ParentModule.Content.Load<SpriteFont>(ResourcePool.CommonResources, @"Fonts\havok_button_font"));
                UnlockFullVersionText.Position = new Vector2(827, 590);
                UnlockFullVersionText.Text = "[X] Buy Full Version";
            }
        }

        public override void LoadResources()
        {
            Background = ParentModule.Content.Load<Texture2D>(ResourcePool.Graphics, @"Textures\Interface\Menu\menu_background");
            DoorLeft = ParentModule.Content.Load<Texture2D>(ResourcePool.Graphics, @"Textures\Interface\Menu\menu_doorleft");
            DoorRight = ParentModule.Content.Load<Texture2D>(ResourcePool.Graphics, @"Textures\Interface\Menu\menu_doorright");
            Panel = ParentModule.Content.Load<Texture2D>(ResourcePool.Graphics, @"Textures\Interface\Menu\menu_panel");
            PanelBase = ParentModule.Content.Load<Texture2D>(ResourcePool.Graphics, @"Textures\Interface\Menu\menu_base");

            // The move and select sounds are registered before base.LoadResources runs.
            LoadSelectionChangedSound(@"Sounds\GUI\move");
            LoadUseSound(@"Sounds\GUI\select");
            base.LoadResources();
        }

        void Items_OnSelectionChanged(Item newItem)
        {
            Highlight.Highlight(newItem);
        }

        public override void Update(float elapsed)
        {
            if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
            {
                // In trial mode, a fresh X press jumps to the purchase screen before the highlight
                // and items update.
                if (GameModule.MasterPlayerInput.ButtonX.IsNewlyPressed)
                    Set.ChangeScreen(typeof(PurchaseScreen));
            }

            Highlight.Update(elapsed);
            base.Update(elapsed);
        }

        public override void Draw()
        {
            if (ShowDoors)
            {
                ParentModule.SpriteBatch.Draw(DoorLeft, new Vector2(95, 58), Color.White );
                ParentModule.SpriteBatch.Draw(DoorRight, new Vector2(632, 58), Color.White );
            }

            // The background is stretched to a fixed 1280 by 720 destination, whatever the
            // texture's own size.
            ParentModule.SpriteBatch.Draw(Background, new Rectangle(0, 0, 1280, 720), Color.White);
            // The panel's X position is fixed; only its Y comes from PanelTop.
            ParentModule.SpriteBatch.Draw(Panel, new Vector2(478.5f, PanelTop), Color.White);
            ParentModule.SpriteBatch.Draw(PanelBase, new Vector2(475.5f, 665), Color.White);

            if (ShowBackText)
                BackText.Draw(ParentModule.SpriteBatch, Color.White);

            if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
            {
                UnlockFullVersionText.Draw(ParentModule.SpriteBatch, Color.White);
                ParentModule.SpriteBatch.DrawString(TrialFont, "TRIAL", new Vector2(1050, 370), Color.Red);

            }


            // The highlight and the base screen's items are drawn after the shared frame.
            Highlight.Draw();

            base.Draw();
        }
        #endregion

    }
}
