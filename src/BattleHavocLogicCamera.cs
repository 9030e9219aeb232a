/*
 * Keeps a 2D camera centred on a target entity inside the world bounds and produces the
 * translation matrix used for drawing. UpdateCamera chooses the temporary target when one is
 * usable, and otherwise the main target. It then either steps toward that target or jumps onto it.
 * Next it places the screen rectangle around the camera, adds the player's flex offset and clamps
 * the rectangle to the world through GetScreenOffset. HandleInput and SnapFlexTo both write
 * FlexOffset, and a nonzero FlexSnapAnimID stops stick input while a snap animation runs.
 */
using DreamscapeEngine;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Physics;
using DreamscapeEngine.Drawing;
using DreamscapeEngine.Animation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BattleHavoc
{
    /// <summary>
    /// The camera kept during the Battle Havoc logic level. 
    /// Handles clipping, tracking, and special camera effects.
    /// </summary>
    public class BattleHavocLogicCamera : Camera, IAnimatable
    {
        /// <summary>
        /// Below this distance the camera eases toward its target; beyond it the camera jumps,
        /// unless ReturningToTarget is set.
        /// </summary>
        private const float C_SNAP_DISTANCE = 50f; // Arbitrary distance set whereever a snap becomes needed
        /// <summary>
        /// Flex movement in pixels per second at full stick deflection.
        /// </summary>
        private const float C_FLEXSPEED = 800f;

        /// <summary>
        /// The Vector2 Animate overload accepts only this name; every other name or value type
        /// throws.
        /// </summary>
        private string[] m_animatable_fields = new string[] {"FlexOffset"};
        private GraphicsDevice GraphicsDevice;
        private Vector2 CameraPosition;
        /// <summary>
        /// Step length per UpdateCamera call while easing, independent of elapsed time.
        /// </summary>
        private float CameraVelocity = 25f;
        public Entity MainTarget;
        public bool ReturningToTarget;
        public Entity TemporaryTarget;
        public bool FlexEnabled = true;
        public Vector2 FlexOffset = Vector2.Zero;
        /// <summary>
        /// Zero means no snap animation is running; HandleInput only applies stick flex while this
        /// is zero.
        /// </summary>
        private uint FlexSnapAnimID;

        public string[] AnimatableFields { get { return m_animatable_fields; } }
        
        public void Animate(string property, float value)
        {
            throw new System.NotImplementedException("This property has not been implemented for animation!");
        }

        public void Animate(string property, Vector2 value)
        {
            if (property == m_animatable_fields[0])
                FlexOffset = value;
            else
                throw new System.NotImplementedException("This property has not been implemented for animation!");
        }

        public void Animate(string property, Vector3 value)
        {
            throw new System.NotImplementedException("This property has not been implemented for animation!");
        }

        public void Animate(string property, Vector4 value)
        {
            throw new System.NotImplementedException("This property has not been implemented for animation!");
        }

        /// <summary>
        /// Forces the camera to focus on an arbitrary entity
        /// </summary>
        public void RegisterTemporaryTarget(Entity tt)
        { 
            TemporaryTarget = tt;
        }

        /// <summary>
        /// Frees the camera of forced focus
        /// </summary>
        public void ReleaseTemporaryTarget()
        { 
            if (TemporaryTarget != null)
            { 
                ReturningToTarget = true;
                // Setting the flag first makes the camera glide back to MainTarget in
                // CameraVelocity steps rather than jumping when it is far away.
                TemporaryTarget = null;
            }
        }

        public void SnapFlex()
        {
            SnapFlexTo(Vector2.Zero);
        }

        /// <summary>
        /// Smoothly moves the camera flex override to the given position
        /// </summary>
        public void SnapFlexTo(Vector2 v)
        {
            // Cancels any running snap so two animations never write FlexOffset at once.
            if (FlexSnapAnimID != 0)
            {
                ParentModule.Animator.CancelAnimation(FlexSnapAnimID);
                FlexSnapAnimID = 0;
            }

            // Animates from the current offset to v over 0.25; the callback clears the ID so stick
            // flex resumes when the animation ends.
            FlexSnapAnimID = ParentModule.Animator.Animate(this, "FlexOffset", FlexOffset, v, 0.25f, delegate() { FlexSnapAnimID = 0;  });
        }

        // Initializer
        public BattleHavocLogicCamera(GameModule gm)
            : base(gm)
        {
            // Cached so UpdateCamera can read the viewport size every frame.
            GraphicsDevice = gm.ParentGame.GraphicsDevice;
        }

        /// <summary>
        /// Process the camera's input.
        /// </summary>
        /// <remarks>
        /// Now only processes flexing logic.
        /// </remarks>
        public void HandleInput(PlayerInput input, float elapsed)
        {
            // Check: Is the player using Right stick
            if (FlexEnabled)
            {
                if (input.StickRight.StickOrientation != Vector2.Zero)
                {
                    // For flexing the camera anywhere, since no override in FlexOffset
                    if (FlexSnapAnimID == 0)
                    {
                        // Example: full right deflection at elapsed 0.016 adds 800 * 0.016 = 12.8
                        // pixels.
                        FlexOffset.X += input.StickRight.StickOrientation.X * C_FLEXSPEED * elapsed;
                        // Subtracted because stick Y is positive upward while screen Y grows
                        // downward.
                        FlexOffset.Y -= input.StickRight.StickOrientation.Y * C_FLEXSPEED * elapsed;
                    }
                }
            }
        }

        public override void UpdateCamera()
        {
            // The camera position becomes the centre of the screen rectangle, so half the viewport
            // is subtracted later.
            int halfwidth = GraphicsDevice.Viewport.Width / 2;
            int halfheight = GraphicsDevice.Viewport.Height / 2;

            // Always enforce resolution and perspective scale state!
            ScreenClip.Width = GraphicsDevice.Viewport.Width;
            // Re-read every frame so a viewport size change is picked up.
            ScreenClip.Height = GraphicsDevice.Viewport.Height;

            // Point camera in new direction
            Vector2 target_position = (TemporaryTarget != null && (TemporaryTarget.ReceivedNetworkSync || !TemporaryTarget.IsNetworkShadow) ?
                TemporaryTarget.SimulationPosition : MainTarget.Position);

            // Update camera position
            if (CameraPosition != target_position)
            {
                Vector2 dv = target_position;

                dv.X -= CameraPosition.X; dv.Y -= CameraPosition.Y;
                float length = dv.Length();

                // With a gap of 40, the camera moves 25 this frame. With a gap of 20, or a gap of
                // 300 while not returning, it moves the whole gap and clears ReturningToTarget.
                if ((length > CameraVelocity) &&
                    ((length < C_SNAP_DISTANCE) || ReturningToTarget))
                {
                    dv.Normalize();
                    dv.X *= CameraVelocity;
                    dv.Y *= CameraVelocity;
                }
                else
                    ReturningToTarget = false;

                CameraPosition += dv;
            }

            // Position camera
            ScreenClip.X = CameraPosition.X - (halfwidth);
            ScreenClip.Y = CameraPosition.Y - (halfheight);

            // Do camera clipping, add viewport offset
            Vector2 vpoffset = GetScreenOffset();
            // The first clamp is computed before flex is added, so flex can still push the
            // rectangle past the world edge.
            ScreenClip.X += vpoffset.X + FlexOffset.X;
            ScreenClip.Y += vpoffset.Y + FlexOffset.Y;

            // Offsets get re-hashed, if this is done.
            vpoffset = GetScreenOffset();
            // The second clamp pulls the rectangle back inside the world and subtracts the excess
            // from FlexOffset too, so flex cannot build up beyond the edge.
            if (vpoffset != Vector2.Zero)
            {
                ScreenClip.X += vpoffset.X;
                FlexOffset.X += vpoffset.X;
                ScreenClip.Y += vpoffset.Y;
                FlexOffset.Y += vpoffset.Y;
            }

            // Shake is added after clamping, so shaking can briefly show beyond the world bounds.
            ScreenClip.X += CameraFramework.ShakeOffset.X;
            ScreenClip.Y += CameraFramework.ShakeOffset.Y;

            // Finally, apply screen changes to the internal transform
            Transform = Matrix.CreateTranslation(new Vector3(-ScreenClip.X, -ScreenClip.Y, 0));
        }

        /// <summary>
        /// Returns the shift that moves ScreenClip back inside the world. A negative X wins over
        /// overflow on the right. Example: with world width 2000, X 1500 and width 1280, the right
        /// edge is 2780, so the result X is -780.
        /// </summary>
        private Vector2 GetScreenOffset()
        {
            Vector2 so = Vector2.Zero;
            Vector2 worldsize = ParentModule.GetWorldSize();

            if (ScreenClip.X < 0)
                so.X = -ScreenClip.X;
            else if (ScreenClip.X + ScreenClip.Width > worldsize.X)
                so.X = worldsize.X - (ScreenClip.X + ScreenClip.Width);

            if (ScreenClip.Y < 0)
                so.Y = -ScreenClip.Y;
            else if (ScreenClip.Y + ScreenClip.Height > worldsize.Y)
                so.Y = worldsize.Y - (ScreenClip.Y + ScreenClip.Height);

            return so;
        }
   }
}
