/*
 * Holds the aim, power and ready state of a tank's cannon and keeps the cannon mount, the aiming
 * arrow and the network state in step. Input calls ApplyAngularVelocity and ChangePowerScale;
 * Update then turns the mount, applies drag, recomputes the muzzle points and tests the real
 * muzzle point against the physics simulator, and Draw picks arrow colours from that result. Each
 * change to rotation, power or cooldown ORs a bit into CannonSyncFlags. WriteNetworkSync sends
 * only the flagged fields and resets the flags, and ReadNetworkSync reads the same fields in the
 * same order.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

using BattleHavoc;
using DreamscapeEngine;

using DreamscapeEngine.Drawing;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Game.Objects;
using DreamscapeEngine.Networking;
using DreamscapeEngine.Physics.Collisions;
using DreamscapeEngine.Drawing.Sprites;
using DreamscapeEngine.Animation;


namespace BattleHavoc.Game.Entities.Units
{
    public class TankCannon
    {

        /// <summary>
        /// Arrow length is MIN + MAX * PowerScale, so a scale of 0.5 gives 10 + 30 = 40 and full
        /// power gives 70.
        /// </summary>
        private static float C_ARROW_MIN_LENGTH = 10f;
        private static float C_ARROW_MAX_LENGTH = 60f;
        /// <summary>
        /// ApplyAngularVelocity multiplies its input by the rotation force and clamps the result to
        /// plus or minus 5; Update removes up to 25 units of speed per second as drag.
        /// </summary>
        private static float C_ROTATION_FORCE = 30f;
        private static float C_DRAG_FORCE = 25f;
        private static float C_MAX_ANGULAR_VELOCITY = 5f;
        /// <summary>
        /// Power is always PowerScale times this base, so the clamped scale range 0.1 to 1 gives 90
        /// to 900.
        /// </summary>
        private static float C_BASE_POWER = 900f;


        // Targetting
        public TargetModeEnum TargettingMode = TargetModeEnum.PowerArrow;
        public enum TargetModeEnum : int
        {
            PowerArrow = 0,
            LaserSight = 1
        }
        private Rectangle LaserSightSource;
        private Vector2 LaserSightOrigin;

        //Tank Node Parts
        protected TankArrow CannonArrow;
        protected MountPoint CannonMount;

        private DynamicSpriteSheet TankSpriteSheet;

        public int CannonTextureIndex;
        private Vector2 CannonTextureOrigin;
        public bool IsValidMuzzleLocation
        {get; private set;}
        /// <summary>
        /// RealMuzzleLength is the sprite origin's Y; MuzzleLength is 5 units further out. The
        /// arrow and the projectile spawn point use MuzzleLength, and the collision test uses
        /// RealMuzzleLength.
        /// </summary>
        private float RealMuzzleLength;
        private float MuzzleLength;

        private Vector2 MuzzlePoint;
        public Vector2 RealMuzzlePoint
        { get; private set; }
        /// <summary>
        /// Moves the spawn point another half of the projectile's height along the barrel, so a
        /// projectile 16 units tall starts 8 units past MuzzlePoint.
        /// </summary>
        public Vector2 GetMuzzlePoint(float projectileHeight)
        {

            return MuzzlePoint + MuzzleDirection * projectileHeight * 0.5f;
        }

        public Vector2 MuzzleDirection
        { get; private set; }
       
        private float CooldownPercent;

        public float FullPower
        {
            get { return C_BASE_POWER; }
        }
        public float Power
        { get; private set; }
        private float PowerScale
        { get; set; }


        public bool ReadyState
        {get; private set;}
        /// <summary>
        /// The cannon is ready only when the cooldown is exactly zero. The light and the sync flag
        /// change only when the percent or the ready state differs, and the glow starts on the step
        /// to ready and stops on the step away from it.
        /// </summary>
        public void SetReadyState(float cooldownPercent)
        {


            bool ready = cooldownPercent == 0;



            if (cooldownPercent != CooldownPercent || ReadyState != ready)
            {
                CooldownPercent = cooldownPercent;
                CannonArrow.UpdateCooldownLight(cooldownPercent);

                if (ReadyState != ready)
                {

                    if (!ready)
                    {
                        CannonArrow.EndGlow();
                    }
                    else
                    {
                        CannonArrow.BeginGlow();
                    }

                    ReadyState = ready;
                }


                CannonSyncFlags |= CannonNetSyncFlagsEnum.ReadyState;
               
            }
        }


        /// <summary>
        /// These are bits combined with OR, and SyncAll is 2|4|8. NoSyncRequired is bit 1, which
        /// stays set when other bits are added, so after a power change the flags are 5 and
        /// RequiresNetworkSync stays true until WriteNetworkSync sets them back to exactly 1.
        /// </summary>
        public enum CannonNetSyncFlagsEnum : int
        {
            NoSyncRequired = 1,
            Orientation = 2,
            Power = 4,
            ReadyState = 8,
            SyncAll = 14
        }

        public CannonNetSyncFlagsEnum CannonSyncFlags
        {get; set;}

        public bool RequiresNetworkSync
        {
            get { return CannonSyncFlags != CannonNetSyncFlagsEnum.NoSyncRequired; }
        }

        /// <summary>
        /// Writes the flag byte, then in order the packed rotation with angular velocity, the power
        /// scale and the cooldown percent, each only if its bit is set; ReadNetworkSync must keep
        /// the same order. Throws if the flags are exactly NoSyncRequired.
        /// </summary>
        public virtual void WriteNetworkSync(PacketWriter writer)
        {
            if (CannonSyncFlags == CannonNetSyncFlagsEnum.NoSyncRequired)
                throw new Exception("Sync should not be called when I am clean!");

            writer.Write((byte)CannonSyncFlags);

            if ((CannonSyncFlags & CannonNetSyncFlagsEnum.Orientation) == CannonNetSyncFlagsEnum.Orientation)
            {
                writer.Write(Compression.PackRotation(Rotation));
                writer.Write(AngularVelocity);
            }


            if ((CannonSyncFlags & CannonNetSyncFlagsEnum.Power) == CannonNetSyncFlagsEnum.Power)
            {
                writer.Write(PowerScale);
            }

            if ((CannonSyncFlags & CannonNetSyncFlagsEnum.ReadyState) == CannonNetSyncFlagsEnum.ReadyState)
                writer.Write(CooldownPercent);

            CannonSyncFlags = CannonNetSyncFlagsEnum.NoSyncRequired;

        }
        public virtual void ReadNetworkSync(PacketReader reader)
        {
            CannonNetSyncFlagsEnum flags = (CannonNetSyncFlagsEnum)reader.ReadByte();

            if ((flags & CannonNetSyncFlagsEnum.Orientation) == CannonNetSyncFlagsEnum.Orientation)
            {
                Rotation = Compression.UnPackRotation(reader.ReadByte());
                AngularVelocity = reader.ReadSingle();
                // The direction is recomputed here because Update refreshes it only while
                // AngularVelocity is non-zero.
                MuzzleDirection = Vector2.Normalize(DreamMath.RotationToVector(CannonMount.BaseRotation - MathHelper.PiOver2));
            }
            if ((flags & CannonNetSyncFlagsEnum.Power) == CannonNetSyncFlagsEnum.Power)
            {
                PowerScale = reader.ReadSingle();
                // Only the scale goes over the network, and Power is derived from it on arrival.
                Power = PowerScale * C_BASE_POWER;
            }

            if ((flags & CannonNetSyncFlagsEnum.ReadyState) == CannonNetSyncFlagsEnum.ReadyState)
                SetReadyState(reader.ReadSingle());
        }

        /// <summary>
        /// A zero step returns early and leaves the flags untouched. For example, a scale of 0.5
        /// plus -0.6 clamps to 0.1, which gives Power 90.
        /// </summary>
        public void ChangePowerScale(float power)
        {
            if (power == 0)
                return;

            PowerScale = MathHelper.Clamp(PowerScale + power, 0.1f, 1f);
            Power = PowerScale * C_BASE_POWER;
            CannonSyncFlags |= CannonNetSyncFlagsEnum.Power;
            
        }


        // Controls
        public float AngularVelocity = 0.0001f;


        public float Rotation
        {
            get
            { return CannonMount.BaseRotation; }
            set
            {
                CannonMount.BaseRotation = value;
            }
        }


        /// <summary>
        /// Starting from 0, an input of 0.1 adds 3; repeated input stops at the 5 limit.
        /// </summary>
        public void ApplyAngularVelocity(float vel)
        {
            AngularVelocity = MathHelper.Clamp(AngularVelocity + vel * C_ROTATION_FORCE, -C_MAX_ANGULAR_VELOCITY, C_MAX_ANGULAR_VELOCITY);
        }

        public void Reset()
        {
            // Zeroing the scale first makes the next call land on exactly 0.5 instead of adding to
            // the old scale.
            PowerScale = 0f;
            ChangePowerScale(0.5f);
            AngularVelocity = 0f;
            Rotation = 0f;
            TargettingMode = TargetModeEnum.PowerArrow;

            // Computed here because AngularVelocity is now 0, so Update will not refresh the
            // direction until the cannon turns again.
            MuzzleDirection = Vector2.Normalize(DreamMath.RotationToVector(CannonMount.BaseRotation - MathHelper.PiOver2));
            MuzzlePoint = MuzzleDirection * MuzzleLength + CannonMount.WorldPosition;
            CannonArrow.UpdateArrow(MuzzlePoint, MuzzlePoint + MuzzleDirection * (C_ARROW_MIN_LENGTH + C_ARROW_MAX_LENGTH * PowerScale), MuzzleDirection, CannonMount.BaseRotation);
        }


        public TankCannon(MountPoint mp, DynamicSpriteSheet tankSheet, int imageIndex, Vector2 origin)
        {
            CannonMount = mp;
            CannonMount.LockRotationToParent = false;
            CannonArrow = new TankArrow(tankSheet);
            LaserSightSource = tankSheet.SourceRectangle("sniper_laser");
            LaserSightOrigin = new Vector2(LaserSightSource.Width * 0.5f, LaserSightSource.Height);


            TankSpriteSheet = tankSheet;
            CannonTextureIndex = imageIndex;
            CannonTextureOrigin = origin;

            RealMuzzleLength = origin.Y;
            MuzzleLength = origin.Y + 5;
            
            // PowerScale starts at 0, so this sets it to 0.5 and Power to 450, and also marks
            // Power for sync.
            ChangePowerScale(0.5f);
        }


        public void Update(float elapsed)
        {

            // Always Update Arrow Rotation and Length

            if (AngularVelocity != 0)
            {
                CannonMount.BaseRotation += AngularVelocity * elapsed;
                // Drag never overshoots zero: at velocity 1 with elapsed 0.1 the step is min(1,
                // 2.5) = 1, which leaves exactly 0 instead of flipping the sign.
                AngularVelocity -= System.Math.Sign(AngularVelocity) * System.Math.Min(System.Math.Abs(AngularVelocity), C_DRAG_FORCE * elapsed);
                // The direction is a quarter turn off the mount rotation and is normalised, so
                // muzzle lengths are in world units.
                MuzzleDirection = Vector2.Normalize(DreamMath.RotationToVector(CannonMount.BaseRotation - MathHelper.PiOver2));
                CannonSyncFlags |= CannonNetSyncFlagsEnum.Orientation;

            }

            MuzzlePoint = MuzzleDirection * MuzzleLength + CannonMount.WorldPosition;

            RealMuzzlePoint = MuzzleDirection * RealMuzzleLength + CannonMount.WorldPosition;


            Geom geom = CannonMount.ParentEntity.ParentModule.PhysicsSimulator.Collide(RealMuzzlePoint);
            // The muzzle counts as usable when no geometry lies at the real muzzle point, or when
            // only a sensor does.
            IsValidMuzzleLocation = geom == null || geom.IsSensor;


            CannonArrow.UpdateArrow(MuzzlePoint, MuzzlePoint + MuzzleDirection * (C_ARROW_MIN_LENGTH + C_ARROW_MAX_LENGTH * PowerScale), MuzzleDirection, CannonMount.BaseRotation);

            if (CannonArrow.IsGlowActive)
                CannonArrow.UpdateGlow(elapsed);

        }
        public void Draw(SpriteBatch sb, Color cannonColor)
        {

            // Draw Cannon 
            sb.Draw(TankSpriteSheet.Texture, CannonMount.WorldPosition, TankSpriteSheet.SourceRectangle(CannonTextureIndex), cannonColor, CannonMount.BaseRotation, CannonTextureOrigin, 1f, SpriteEffects.None, 0);

            // Red while cooling down, yellow when ready but the muzzle is blocked, green
            // otherwise.
            Color arrowColor = Color.Green;
            if (!ReadyState)
                arrowColor = Color.Red;
            else if (!IsValidMuzzleLocation)
                arrowColor = Color.Yellow;
            // Arrow
            if (TargettingMode == TargetModeEnum.PowerArrow)
            {
                CannonArrow.Draw(sb, arrowColor);
            }
            // Laser Sight
            else if(TargettingMode == TargetModeEnum.LaserSight)
            {
                // The origin sits at the sprite's bottom centre, which anchors that edge at the
                // real muzzle point while the sprite is stretched 50 times along its height.
                sb.Draw(TankSpriteSheet.Texture, RealMuzzlePoint, LaserSightSource, 
                    ReadyState ? Color.Green : Color.Red, 
                    Rotation, LaserSightOrigin, new Vector2(1, 50), SpriteEffects.None, 1);

            }
        }

    }
}
