/*
 * Menu item showing one line of text centred on Center, with a one-pixel drop shadow.
 * LoadResources must run before Draw, because it loads the font and works out the centring origin.
 * Draw picks colours from the selection and enabled state. Use does nothing while the item is
 * disabled.
 */
using DreamscapeEngine;
using DreamscapeEngine.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using DreamscapeEngine.Game;

namespace BattleHavoc.Game.Module.Menu
{
    class SimpleTextItem : Item
    {
        protected string Text;
        protected SpriteFont Font;
        protected Vector2 StringOrigin;

        public Color Color = Color.White;
        public Color ShadowColor = Color.Black;
        public Color SelectedColor = Color.Black;
        public Color SelectedShadowColor = Color.Gray;



        public SimpleTextItem(string text)
        {
            Text = text;
        }



        public override void LoadResources(ResourceManager content)
        {
            Font = content.Load<SpriteFont>(ResourcePool.Menu, @"Fonts\Bionic_24");
            // The origin is half the measured text size, so the text is centred on Center. For
            // example, 200 by 30 text gets an origin of (100, 15).
            StringOrigin = Font.MeasureString(Text);
            StringOrigin.X /= 2;
            StringOrigin.Y /= 2;
        }



        public override void Draw(SpriteBatch sb)
        {
            // Color is overwritten on every draw from Enabled, so a value assigned to it from
            // outside does not last.
            Color = Enabled ? Color.White : Color.DimGray;
            // The shadow is drawn first, offset by (1, 1), so the text sits on top.
            sb.DrawString(Font, Text, Center - StringOrigin + Vector2.One, IsSelected ? SelectedShadowColor : ShadowColor);
            sb.DrawString(Font, Text, Center - StringOrigin, IsSelected ? SelectedColor : Color);
        }



        public override void Use()
        {
            if (!Enabled) return;

            base.Use();
        }
    }
}
