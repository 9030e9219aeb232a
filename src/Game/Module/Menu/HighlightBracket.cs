/*
 * A menu selection bracket that follows the highlighted item. Two animators share one sprite
 * sheet: the main bracket loops its electric frames, and the sub-bracket plays a drop-down, an
 * electric loop, or a reversed drop as a retract. Highlight picks expand or retract from the
 * item's exact type. It then moves Center, jumping there on first use and otherwise tweening
 * through the module's Animator. That Animator writes back through Animate("Center", Vector2).
 * Update must be called each frame for the frames to advance.
 */
using DreamscapeEngine.Animation;
using DreamscapeEngine.Drawing.Sprites;
using DreamscapeEngine.Game;
using DreamscapeEngine.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace BattleHavoc.Game.Module.Menu {
    public class HighlightBracket : IAnimatable {
        private GameModule m_game_module;
        private DynamicSpriteSheet m_sprite_sheet;
        private DynamicSpriteSheetAnimator m_bracket_animator;
        private DynamicSpriteSheetAnimator m_subbracket_animator;
        /// <summary>
        /// The sprite pixels placed on Center: the main bracket is offset by (163.5, 26), and the
        /// sub-bracket hangs from its top edge at X 160.
        /// </summary>
        private Vector2 m_bracket_origin = new Vector2( 163.5f, 26 );
        private Vector2 m_subbracket_origin = new Vector2( 160, 0 );
        /// <summary>
        /// Index 0, "Center", is the only name the Vector2 overload of Animate accepts.
        /// </summary>
        private string[] m_animatable_fields = new string[] { "Center" };
        public string[] AnimatableFields { get { return m_animatable_fields; } }
        private Vector2 m_center = Vector2.Zero;
        /// <summary>
        /// True from Expand until Retract, including while the drop-down is still playing.
        /// </summary>
        private bool m_deployed = false;
        /// <summary>
        /// True while a drop or retract animation runs; cleared by the animation callbacks.
        /// </summary>
        private bool m_deploying = false;
        /// <summary>
        /// Not supported for this IAnimatable object.
        /// </summary>
        public void Animate( string property, float value ) { throw new System.NotImplementedException( "This property has not been implemented for animation!" ); }
        /// <summary>
        /// Sets the Center value.
        /// </summary>
        public void Animate( string property, Vector2 value ) {
            // Any other property name throws, as do the float, Vector3 and Vector4 overloads.
            if ( property == m_animatable_fields[0] ) Center = value;
            else throw new System.NotImplementedException( "This property has not been implemented for animation!" );
        }
        /// <summary>
        /// Not supported for this IAnimatable object.
        /// </summary>
        public void Animate( string property, Vector3 value ) { throw new System.NotImplementedException( "This property has not been implemented for animation!" ); }
        /// <summary>
        /// Not supported for this IAnimatable object.
        /// </summary>
        public void Animate( string property, Vector4 value ) { throw new System.NotImplementedException( "This property has not been implemented for animation!" ); }
        /// <summary>
        /// Get/set this bracket's center.
        /// </summary>
        public Vector2 Center { get { return m_center; } set { m_center = value; } }
        /// <summary>
        /// Initialize with a given game module.
        /// </summary>
        public HighlightBracket( GameModule module ) {
            m_game_module = module;
            m_sprite_sheet = m_game_module.Content.Load<DynamicSpriteSheet>( DreamscapeEngine.ResourcePool.MenuResources, @"Textures\Interface\Menu\SelectionBracketSheet" );

            m_bracket_animator = new DynamicSpriteSheetAnimator( m_sprite_sheet );
            m_bracket_animator.SetFPS( 0.05f );
            m_bracket_animator.Play( "bracketelectric_01", "bracketelectric_12", true );

            m_subbracket_animator = new DynamicSpriteSheetAnimator( m_sprite_sheet );
            // The sub-bracket is given no frames to play until Expand starts one.
            m_subbracket_animator.SetFPS( 0.05f );
        }
        /// <summary>
        /// Update this object's animations.
        /// </summary>
        public void Update( float elapsed ) {
            m_bracket_animator.Update( elapsed );
            m_subbracket_animator.Update( elapsed );
        }
        /// <summary>
        /// Draw the two bracket animators.
        /// </summary>
        public void Draw() {
            // Drawing continues while retracting, because m_deploying stays true until the
            // reversed drop finishes.
            if ( m_deployed || m_deploying )
                m_game_module.SpriteBatch.Draw( m_subbracket_animator.Texture,
                                                m_center,
                                                m_subbracket_animator.FrameRectangle,
                                                Color.White,
                                                0,
                                                m_subbracket_origin,
                                                1,
                                                SpriteEffects.None,
                                                1 );
            // The main bracket is drawn on every call, after the sub-bracket.
            m_game_module.SpriteBatch.Draw( m_bracket_animator.Texture,
                                            m_center,
                                            m_bracket_animator.FrameRectangle,
                                            Color.White,
                                            0,
                                            m_bracket_origin,
                                            1,
                                            SpriteEffects.None,
                                            1 );
        }
        /// <summary>
        /// Highlight the given item.
        /// </summary>
        public void Highlight( Item item ) {
            // GetType equality means subclasses of SimpleSelectItem or SimpleTextItem neither
            // expand nor retract, and any other item leaves the state unchanged.
            if ( !m_deployed && item.GetType() == typeof( SimpleSelectItem ) ) Expand();
            else if ( m_deployed && item.GetType() == typeof( SimpleTextItem ) ) Retract();

            // Vector2.Zero marks a bracket that was never placed, so the first highlight snaps;
            // later ones tween from the current Center over 0.25.
            if ( m_center == Vector2.Zero ) m_center = item.Center;
            else m_game_module.Animator.Animate( this, "Center", m_center, item.Center, 0.25f );
        }
        /// <summary>
        /// Begins the drop-down animation.
        /// </summary>
        private void Expand() {
            // Plays once, and ExpandFinished then switches to the looping electric frames.
            m_subbracket_animator.Play( "subbracketdrop_01", "subbracketdrop_12", false, ExpandFinished );
            m_deployed = true;
            m_deploying = true;
        }
        /// <summary>
        /// Switch the animation to electric after the drop-down animation finishes.
        /// </summary>
        private void ExpandFinished() {
            m_subbracket_animator.Play( "subbracketelectric_01", "subbracketelectric_12", true, delegate() { m_deploying = false; } );
        }
        /// <summary>
        /// Begins the retract animation.
        /// </summary>
        private void Retract() {
            // The drop frames run backward, 12 to 01, so the sub-bracket folds up.
            m_subbracket_animator.Play( "subbracketdrop_12", "subbracketdrop_01", false, delegate() { m_deploying = false; } );
            m_deployed = false;
            m_deploying = true;
        }
    }
}
