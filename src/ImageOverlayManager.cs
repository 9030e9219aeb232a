/*
 * Shows a queue of full-screen image overlays one at a time over a darkened backdrop, fading with
 * the module's animator. PushOverlay only enqueues. Update starts the first queued image when none
 * is showing, and pops the current one if its texture has been disposed. PopOverlay swaps to the
 * next queued image, or fades everything out when the queue is empty. IsChangeActive is true
 * during any fade and blocks pops until the fade's completion callback clears it. The animator
 * writes colours back through the Vector4 Animate overload, using the names in
 * m_animatable_fields.
 */
using System.Collections.Generic;
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

using DreamscapeEngine;
using DreamscapeEngine.Animation;
using DreamscapeEngine.Game;
using DreamscapeEngine.Drawing;

using BattleHavoc.Game.Entities;
using BattleHavoc.Game.Entities.Units;
using BattleHavoc.Game.Module;

namespace BattleHavoc
{
    class ImageOverlayManager : IAnimatable
    {
        /// <summary>
        /// Length in seconds of each fade in or out.
        /// </summary>
        private const float C_FADE_DELAY = .25f;



        private BattleHavocModule ParentModule;

        private Texture2D BackgroundOverlay = null;
        /// <summary>
        /// Dark tint drawn under the overlay. It fades between transparent black and the base
        /// colour, which has alpha 200.
        /// </summary>
        public Color BackgroundOverlayColor = BackgroundOverlayColorBase;
        /// <summary>
        /// A one-pixel texture is stretched over this 1280 by 720 rectangle and tinted to dim the
        /// screen.
        /// </summary>
        private Rectangle BackgroundOverlayRectangle = new Rectangle(0, 0, 1280, 720);

        private Texture2D ActiveOverlayTexture;
        private Vector2 ActiveOverlayPosition;

        public Color ActiveOverlayColor = Color.TransparentWhite;

        private Queue<Texture2D> OverlayQueue = new Queue<Texture2D>();

        /// <summary>
        /// True from the moment Update starts an overlay until the final fade-out completes.
        /// </summary>
        public bool IsOverlayActive { get; private set; }
        /// <summary>
        /// True during any fade. PopOverlay ignores calls while it is set.
        /// </summary>
        public bool IsChangeActive { get; private set; }



        public ImageOverlayManager(BattleHavocModule parentModule)
        {
            ParentModule = parentModule;
            BackgroundOverlay = ParentModule.Content.Load<Texture2D>(ResourcePool.Menu, @"Textures\Interface\white_1px");
        }



        public void PushOverlay(Texture2D newOverlay)
        {
            OverlayQueue.Enqueue(newOverlay);
        }



        public void PopOverlay()
        {
            // Pops are ignored while no overlay is showing or a fade is still running, so a fast
            // second call cannot dequeue twice.
            if (IsOverlayActive && !IsChangeActive)
            {
                IsChangeActive = true;

                if (OverlayQueue.Count > 0)
                {
                    // When more images wait, the backdrop stays dark. The current image fades out,
                    // the next one is dequeued in the callback, and it fades in.
                    ParentModule.Animator.Animate(this, "ActiveOverlayColor", Color.White, Color.TransparentWhite, C_FADE_DELAY, () =>
                        {
                            ActiveOverlayTexture = OverlayQueue.Dequeue();
                            ActiveOverlayPosition = new Vector2(640 - ActiveOverlayTexture.Width * .5f, 360 - ActiveOverlayTexture.Height * .5f);
                            ParentModule.Animator.Animate(this, "ActiveOverlayColor", Color.TransparentWhite, Color.White, C_FADE_DELAY, () =>
                                {
                                    IsChangeActive = false;
                                });
                        });
                }
                else
                {
                    // With an empty queue, the backdrop and image fade out together. The overlay
                    // becomes inactive only when the image fade ends.
                    ParentModule.Animator.Animate(this, "BackgroundOverlayColor", BackgroundOverlayColorBase, Color.TransparentBlack, C_FADE_DELAY);
                    ParentModule.Animator.Animate(this, "ActiveOverlayColor", Color.White, Color.TransparentWhite, C_FADE_DELAY, () =>
                        {
                            IsChangeActive = false;
                            IsOverlayActive = false;
                        });
                }
            }
        }



        #region Update & Render

        public void Update(float elapsed)
        {
            // The first queued image starts with both colours reset to transparent, so the
            // fade-ins begin from nothing.
            if (!IsOverlayActive && OverlayQueue.Count > 0)
            {
                IsOverlayActive = true;
                IsChangeActive = true;

                ActiveOverlayTexture = OverlayQueue.Dequeue();
                // The image is centred on a 1280 by 720 screen. For example, a 400 by 200 texture
                // is placed at (440, 260).
                ActiveOverlayPosition = new Vector2(640 - ActiveOverlayTexture.Width * .5f, 360 - ActiveOverlayTexture.Height * .5f);

                BackgroundOverlayColor = Color.TransparentBlack;
                ParentModule.Animator.Animate(this, "BackgroundOverlayColor", Color.TransparentBlack, BackgroundOverlayColorBase, C_FADE_DELAY);

                ActiveOverlayColor = Color.TransparentWhite;
                ParentModule.Animator.Animate(this, "ActiveOverlayColor", Color.TransparentWhite, Color.White, C_FADE_DELAY, () =>
                    {
                        IsChangeActive = false;
                    });
            }
            else if (IsOverlayActive && ActiveOverlayTexture.IsDisposed)
            {
                PopOverlay();
            }
        }



        public void Draw()
        {
            // Nothing is drawn once the texture is disposed, which covers the frames before Update
            // pops it.
            if (IsOverlayActive && !ActiveOverlayTexture.IsDisposed)
            {
                ParentModule.SpriteBatch.Draw(BackgroundOverlay, BackgroundOverlayRectangle, BackgroundOverlayColor);
                ParentModule.SpriteBatch.Draw(ActiveOverlayTexture, ActiveOverlayPosition, ActiveOverlayColor);

            }
        }

        #endregion

        #region IAnimatable Members

        public string[] AnimatableFields
        {
            get
            {
                return m_animatable_fields;
            }
        }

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
        /// Only these two colour names are handled. Any other name throws.
        /// </summary>
        public void Animate(string property, Vector4 value)
        {
            if (property == m_animatable_fields[0]) ActiveOverlayColor = new Color(value);
            else if (property == m_animatable_fields[1]) BackgroundOverlayColor = new Color(value);
            else throw new NotImplementedException("This property has not been implemented for animation!");
        }

        #endregion

        #region Variables

        /// <summary>
        /// The base backdrop colour is black at alpha 200 of 255.
        /// </summary>
        private static Color BackgroundOverlayColorBase = new Color((byte)0, (byte)0, (byte)0, (byte)200);

        private string[] m_animatable_fields = new string[] { "ActiveOverlayColor", "BackgroundOverlayColor" };

        #endregion
    }
}
