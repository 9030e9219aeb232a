/*
 * Shows a vertical column of animated sprite frames at a respawn point. The column fades in when
 * started and fades out when ended, and it marks itself inactive only after the fade-out finishes.
 * Activate sizes the column from the given X position and the mission height, sets the draw color
 * to transparent and asks the module's animator to tween it to white. EndResurrectionEffect tweens
 * the color back and clears IsActive in the completion callback. Update advances the sprite
 * frames, and Draw stretches the current frame over the column in the current color.
 */
#region Using Directives

using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using DreamscapeEngine;
using DreamscapeEngine.Animation;
using DreamscapeEngine.Drawing;
using DreamscapeEngine.Effects;
using DreamscapeEngine.Drawing.Sprites;
using DreamscapeEngine.Game;

#endregion

namespace BattleHavoc.Game.Effects
{
	/// <summary>
	/// An effect that plays when an entity respawns
	/// </summary>
	class ResurrectionEffect : IEffect, IAnimatable
	{
		#region Members

		/// <summary>
		/// Cast from the constructor's GameModule with `as`, so a module of any other type leaves
		/// this null and the constructor's content load throws.
		/// </summary>
		BattleHavocModule ParentModule;

		/// <summary>
		/// Set by Activate to a rectangle 190 pixels wide centred on the activation X, spanning the
		/// full mission height from the top; for example, X 400 gives a column from 305 to 495.
		/// </summary>
		Rectangle ResurrectionRectangle;
		DynamicSpriteSheet ResurrectionSpriteSheet;
		DynamicSpriteSheetAnimator ResurrectionAnimator;

		#endregion

		#region Properties

		public bool IsAdditive
        {
            get { return false; }
        }

        bool m_is_active;
        public bool IsActive
        {
            get { return m_is_active; }
            private set { m_is_active = value; }
        }

		public Color ResurrectionSpriteDrawColor;

		#endregion

		#region Construction

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="module"></param>
		public ResurrectionEffect(GameModule module)
		{
			ParentModule = module as BattleHavocModule;

			ResurrectionSpriteSheet = ParentModule.Content.Load<DynamicSpriteSheet>(ResourcePool.Sprites, "Textures\\Effects\\Resurrection\\SpriteSheet");
			ResurrectionAnimator = new DynamicSpriteSheetAnimator(ResurrectionSpriteSheet);
			ResurrectionAnimator.SetFPS(1.0f / 30);
		}

		#endregion

		#region Activation

		/// <summary>
		/// Activate this effect
		/// </summary>
		/// <param name="position"></param>
		public void Activate(Vector2 position)
		{
			// Set rectangle
			ResurrectionRectangle = new Rectangle((int)(position.X) - 95, 0, 190, (int)ParentModule.ActiveMission.MissionSize.Y);

			// Activate effect
			IsActive = true;
			// Resetting to fully transparent before the 0.2 tween makes every activation fade in
			// from nothing, even if a previous fade had not finished.
			ResurrectionSpriteDrawColor = Color.TransparentWhite;
			ParentModule.Animator.Animate(this, "ResurrectionSpriteDrawColor", Color.White, 0.2f);

			// Start animating
			ResurrectionAnimator.Play("resurection01", "resurection30", true);
		}
		
		/// <summary>
		/// IsActive stays true until the 0.5 fade to transparent completes, so the effect keeps
		/// drawing while it fades out.
		/// </summary>
		public void EndResurrectionEffect()
		{
            ParentModule.Animator.Animate(this, "ResurrectionSpriteDrawColor", Color.TransparentWhite, 0.5f, delegate()
            {
                IsActive = false;
            });	
		}
		#endregion

		#region Drawing

		/// <summary>
		/// Draw this effect
		/// </summary>
		/// <param name="sb"></param>
		public void Draw(SpriteBatch sb)
		{
			// The animator's current frame is stretched to the full column rectangle and tinted by
			// the fading color.
			sb.Draw(ResurrectionAnimator.Texture, ResurrectionRectangle, ResurrectionAnimator.FrameRectangle, ResurrectionSpriteDrawColor);
		}

		#endregion

		#region Update

		/// <summary>
		/// Update this effect
		/// </summary>
		/// <param name="elapsed"></param>
		public void Update(float elapsed)
		{
			ResurrectionAnimator.Update(elapsed);
		}

		#endregion

		#region Animation

		/// <summary>
		/// Index 0 is compared against the property name in the Vector4 overload of Animate, so
		/// this string and that check must stay in step with the field name.
		/// </summary>
		string[] m_animatable_fields = 
		{
			"ResurrectionSpriteDrawColor"
		};

		public string[] AnimatableFields
		{
			get { return m_animatable_fields; }
		}

		/// <summary>
		/// No float-valued property can be animated; every call throws.
		/// </summary>
		public void Animate(string property, float value)
		{
			throw new NotImplementedException("This property has not been implemented for animation!");
		}

		public void Animate(string property, Vector2 value)
		{
			throw new NotImplementedException("This property has not been implemented for animation!");
		}

		public void Animate(string property, Vector3 value)
		{
			throw new NotImplementedException("This property has not been implemented for animation!");
		}

		/// <summary>
		/// The only overload that accepts a property: the tweened Vector4 becomes the draw color,
		/// and any other name throws.
		/// </summary>
		public void Animate(string property, Vector4 value)
		{
			if (property == m_animatable_fields[0])
				ResurrectionSpriteDrawColor = new Color(value);
			else
				throw new NotImplementedException("This property has not been implemented for animation!");
		}

		#endregion
	}
}
