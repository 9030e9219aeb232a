/*
 * Shows the singleplayer loading screen: a background, one hint from a hint list that the left
 * stick cycles through, and a "[A] Continue" prompt once the module is no longer paused. The
 * constructor loads the assets, picks a random starting hint and sets IsActive. On A, Update fades
 * out; after the fade it clears IsActive, unloads the state content and fades back in. Draw opens
 * and closes its own sprite batch.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using DreamscapeEngine;
using DreamscapeEngine.Drawing;
using DreamscapeEngine.Game;


namespace BattleHavoc.Game.Module.Singleplayer
{
    class SinglePlayerLoadScreen
    {
        // Assets
        private BattleHavocModule ParentModule;
        private Texture2D BackgroundTexture;


        private TextElement ContinueText;
        private SpriteFont HintFont;
        private SpriteFont TextFont;
        public bool IsActive
        { get; private set; }


        private int HintIndex;
        private string[] Hints;
        private string Hint;

        public SinglePlayerLoadScreen(BattleHavocModule parentModule)
        {
            ParentModule = parentModule;
            Hints = ParentModule.Content.Load<string[]>(ResourcePool.StateContent, @"Data\SingleplayerHints");
            HintIndex = DreamRandom.Integer(0, Hints.Length);
            // GetHint(0) applies the wrap rule to the random starting index and fills Hint.
            GetHint(0);
         
            BackgroundTexture = ParentModule.Content.Load<Texture2D>(ResourcePool.StateContent, @"Textures\Interface\SinglePlayer\menu_loading_bg");
            HintFont = ParentModule.Content.Load<SpriteFont>(ResourcePool.GameContent, @"Fonts\Bionic_14");
            TextFont = ParentModule.Content.Load<SpriteFont>(ResourcePool.GameContent, @"Fonts\Bionic_18");


            ContinueText = new TextElement();
            ContinueText.ButtonScale = 0.8f;
            ContinueText.Position = new Vector2(975f, 620f);
            ContinueText.Initialize(TextFont, ParentModule.Content.Load<SpriteFont>(ResourcePool.GameContent, @"Fonts\havok_button_font"));
            ContinueText.Text = "[A] Continue";


            
            IsActive = true;
        }

        public void GetHint(int change)
        {
            HintIndex += change;
          // The index wraps both ways: -1 from the first hint goes to the last, and +1 from the
          // last goes to the first.
          if (HintIndex < 0)
                HintIndex = Hints.Length - 1;
          else if (HintIndex >= Hints.Length)
                HintIndex = 0;

            // Literal backslash-n pairs in the hint data become real line breaks.
            Hint = Hints[HintIndex].Replace("\\n", "\n");

        }

        public void Update(float elapsed)
        {
            // Hints can be cycled even while the module is paused, because this runs before the
            // pause check.
            if (GameModule.MasterPlayerInput.StickLeft.IsNewlyMovedLeft)
                GetHint(-1);
            else if (GameModule.MasterPlayerInput.StickLeft.IsNewlyMovedRight)
                GetHint(1);

            // While the module is paused, A is ignored and Draw shows the loading message instead
            // of the prompt.
            if (ParentModule.IsGamePaused)
                return;

            if (GameModule.MasterPlayerInput.ButtonA.IsNewlyPressed)
            {
                // After the fade-out, IsActive is cleared before StateContent, which holds this
                // screen's hints and background, is unloaded; the fade-in comes after.
                ParentModule.FadeOut(() =>
                    {
                        IsActive = false;
                        ParentModule.Content.Unload(ResourcePool.StateContent);
                        ParentModule.FadeIn(null);
                    });
            }


        }
        public void Draw()
        {
            ParentModule.SpriteBatch.Begin();
            ParentModule.SpriteBatch.Draw(BackgroundTexture, Vector2.Zero, Color.White);


            ParentModule.SpriteBatch.DrawString(HintFont, Hint, new Vector2(140f, 550f), Color.White);


            // Only the alpha channel varies, driven by DreamMath.Pulsate over the total elapsed
            // game time.
            Color c = new Color(255, 255, 255, (int)DreamMath.Pulsate(ParentModule.ParentGame.TotalElapsedGameTime, 5f, 100f, 255f));
            

            if (!ParentModule.IsGamePaused)
            {

                ContinueText.Draw(this.ParentModule.SpriteBatch, c);
            }
            else
            {
                ParentModule.SpriteBatch.DrawString(TextFont, "Loading Singleplayer Resources", new Vector2(650, 620), c);
            }
            
            ParentModule.SpriteBatch.End();

        }
    }
}
