/*
 * A non-selectable menu header. It draws centred text with a one-pixel drop shadow and a 240 by 2
 * underline below it, which is also shadowed. LoadResources must run before Draw, because it loads
 * the font and texture and computes the text origin from the measured string.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace BattleHavoc.Game.Module.Menu
{
    class SimpleHeaderItem : DreamscapeEngine.Menu.Item
    {
        protected string Text;
        protected SpriteFont Font;
        protected Vector2 StringOrigin;

        private Texture2D UnderlineTexture;
        public override bool IsSelectable { get { return false; } }
        
        public Color Color = Color.White;
        public Color ShadowColor = Color.Black;

        Vector2 UnderlineSize = new Vector2(240, 2);

        public SimpleHeaderItem(string text)
        {
            Text = text;
        }

        public override void LoadResources(DreamscapeEngine.ResourceManager content)
        {
            Font = content.Load<SpriteFont>(DreamscapeEngine.ResourcePool.C_STATIC_RESOURCES, @"Fonts\Bionic_24");
            UnderlineTexture = content.Load<Texture2D>(DreamscapeEngine.ResourcePool.C_STATIC_RESOURCES, @"Textures\Interface\white_1px");

            // Using half the measured size puts Center at the middle of the text; for example, a
            // 120 by 30 string gives an origin of (60, 15).
            StringOrigin = Font.MeasureString(Text);
            StringOrigin.X /= 2;
            StringOrigin.Y /= 2;
        }

        public override void Draw(SpriteBatch sb)
        {
            // Color is recomputed from Enabled on every Draw: White when enabled, DimGray
            // otherwise.
            Color = Enabled ? Color.White : Color.DimGray;

            sb.DrawString(Font,
                Text,
                Center - StringOrigin + Vector2.One,
                ShadowColor);
            sb.DrawString(Font,
                Text,
                Center - StringOrigin,
                Color);

            // A one-pixel texture scaled by UnderlineSize becomes a 240 by 2 bar whose left edge
            // is at Center.X - 120. The shadow bar is drawn first, one pixel right of and below
            // the main bar.
            sb.Draw(
                UnderlineTexture,
                new Vector2(Center.X - UnderlineSize.X * 0.5f + 1, Center.Y + 8),
                null,
                ShadowColor,
                0,
                Vector2.Zero,
                UnderlineSize,
                SpriteEffects.None,
                1);

            sb.Draw(
                UnderlineTexture,
                new Vector2(Center.X - UnderlineSize.X * 0.5f, Center.Y + 7),
                null,
                Color,
                0,
                Vector2.Zero,
                UnderlineSize,
                SpriteEffects.None,
                1);
        }
    }
}
