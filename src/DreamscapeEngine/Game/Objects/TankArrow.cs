using System.Linq;
using DreamscapeEngine.Game;
using DreamscapeEngine.Drawing.Sprites;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DreamscapeEngine.Game.Objects
{
    /// <summary>
    /// Class representing the dotted line seeker arrow for player tanks.
    /// </summary>
    public class TankArrow
    {
        private DynamicSpriteSheet Sheet;
        protected Vector2 ArrowStart;
        protected Vector2 ArrowEnd;
        /// <summary>
        /// Only Y is changed later. X stays at 1 so the one-pixel mid strip keeps its width while
        /// it stretches in length.
        /// </summary>
        protected Vector2 ArrowSpanVector = Vector2.One;
        protected float ArrowRotation;
        private Rectangle ArrowPointSource;
        private Rectangle ArrowMidSource;
        private Rectangle ArrowCapSource;
        private Rectangle GlowPointSource;
        private Rectangle GlowMidSource;
        private Rectangle GlowCapSource;
        private Vector2 PointOrig;
        private Vector2 MidOrig;
        private Vector2 CapOrig;

        private float GlowAlpha = 0f;

        /// <summary>
        /// The glow fades out through UpdateGlow. It is hidden once alpha reaches 0 or goes below,
        /// so it needs no clamp.
        /// </summary>
        public bool IsGlowActive { get { return GlowAlpha > 0; } }

        private const float C_GLOW_SPEED_MULTIPLIER = 3f;

        public void BeginGlow()
        {
            GlowAlpha = 1f;
        }

        public void EndGlow()
        {
            GlowAlpha = 0f;
        }

        /// <summary>
        /// With the multiplier of 3, a full glow fades out in about a third of a second.
        /// </summary>
        public void UpdateGlow(float elapsed)
        { 
            GlowAlpha -= elapsed * C_GLOW_SPEED_MULTIPLIER;
        }

        private Rectangle CooldownLightRectangle;
        private Vector2 CooldownLightOrigin;
        private Vector2 CooldownLightEndPoint;
        private float CooldownPercent;

        public void UpdateCooldownLight(float percent)
        {
            CooldownPercent = percent;
        }


        /// <summary>
        /// Creates a new tank arrow.
        /// </summary>
        /// <param name="sheet">A sprite sheet for the tank turret arrow.</param>
        public TankArrow(DynamicSpriteSheet sheet)
        {
            Sheet = sheet;

            // Get source area for the point segment, and derive the mid segment from it
            ArrowPointSource = Sheet.SourceRectangle("tank_arrow");
            // The sprite region is split by rows. Rows 0–28 are the point, row 30 is the one-pixel
            // mid strip, and rows 32–47 are the cap.
            ArrowPointSource.Height = 29;

            ArrowMidSource = new Rectangle(ArrowPointSource.X, ArrowPointSource.Y + 30, ArrowPointSource.Width, 1);

            // Get source area for the cap component
            ArrowCapSource = new Rectangle(ArrowMidSource.X, ArrowMidSource.Y + 2, ArrowMidSource.Width, 16);

            // The point is anchored at its bottom edge and the cap at its bottom edge. The mid
            // strip is anchored at its top, so they meet at ArrowEnd and ArrowStart.
            PointOrig = new Vector2(ArrowPointSource.Width * 0.5f, ArrowPointSource.Height);
            MidOrig = new Vector2(ArrowMidSource.Width * 0.5f, 0f);
            CapOrig = new Vector2(ArrowCapSource.Width * 0.5f, ArrowCapSource.Height);

            // Glow variants
            GlowPointSource = Sheet.SourceRectangle("tank_arrow_glow");
            GlowPointSource.Height = 29;

            GlowMidSource = new Rectangle(GlowPointSource.X, GlowPointSource.Y + 30, GlowPointSource.Width, 1);

            GlowCapSource = new Rectangle(GlowMidSource.X, GlowMidSource.Y + 2, GlowMidSource.Width, 16);

            CooldownLightRectangle = Sheet.SourceRectangle("tank_arrow_light");
            CooldownLightOrigin = new Vector2(CooldownLightRectangle.Width * 0.5f, CooldownLightRectangle.Height * 0.5f);
        }

        /// <summary>
        /// Updates the visual arrow position based on coords and vector.
        /// </summary>
        public void UpdateArrow(Vector2 src, Vector2 end, Vector2 direction, float rotation)
        {
            ArrowStart = src;
            ArrowEnd = end;
            // The mid strip stretches over the full distance minus the cap. Example: 120 units
            // apart gives a span of 104. A distance shorter than the cap gives a negative scale.
            ArrowSpanVector.Y = (Vector2.Distance(src, end) - ArrowCapSource.Height);
            ArrowRotation = rotation;

            // The light starts 25 units past the end, along the given direction.
            CooldownLightEndPoint = end + (direction * 25);
        }

        /// <summary>
        /// Renders the tank arrow components.
        /// </summary>
        /// <param name="sb">The spritebatch for rendering.</param>
        public void Draw(SpriteBatch sb, Color c)
        {
            // Mid segment is stretched to allow for arrows of various lengths
            sb.Draw(Sheet.Texture, ArrowEnd, ArrowMidSource, c, ArrowRotation, MidOrig, ArrowSpanVector, SpriteEffects.None, 1.0f);

            // Point is drawn over the mid segment to provide composite illusion
            sb.Draw(Sheet.Texture, ArrowEnd, ArrowPointSource, c, ArrowRotation, PointOrig, 1.0f, SpriteEffects.None, 1.0f);

            // Then draw the cap last
            sb.Draw(Sheet.Texture, ArrowStart, ArrowCapSource, c, ArrowRotation, CapOrig, 1.0f, SpriteEffects.None, 1.0f);

            // Is the glow active?
            if (IsGlowActive)
            {
                Color c2 = new Color(new Vector4(1, 1, 1, GlowAlpha));
                sb.Draw(Sheet.Texture, ArrowEnd, GlowMidSource, c2, ArrowRotation, MidOrig, ArrowSpanVector, SpriteEffects.None, 1.0f);
                sb.Draw(Sheet.Texture, ArrowEnd, GlowPointSource, c2, ArrowRotation, PointOrig, 1.0f, SpriteEffects.None, 1.0f);
                sb.Draw(Sheet.Texture, ArrowStart, GlowCapSource, c2, ArrowRotation, CapOrig, 1.0f, SpriteEffects.None, 1.0f);
            }

            if (CooldownPercent > 0)
            {
                // At 0 the light sits past the end. As the percent rises it moves toward the
                // start, and it is hidden at 0.
                sb.Draw(Sheet.Texture, Vector2.Lerp(CooldownLightEndPoint, ArrowStart, CooldownPercent), CooldownLightRectangle, Color.White, ArrowRotation, CooldownLightOrigin, 1.0f, SpriteEffects.None, 1.0f);
            }
        }
    }
}
