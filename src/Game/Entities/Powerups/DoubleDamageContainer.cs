/*
 * Defines a collectible powerup box that drops with physics and, when a live Tank touches it,
 * hands that tank a timed DoubleDamage power. The nested DoubleDamage class turns the tank's
 * double damage on in Activate and off in DeActivate. GivePowerup builds the power and passes it
 * to AddPower, and reports success only when AddPower accepts it.
 */
using System;
using DreamscapeEngine;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities.Objects;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Physics.Factories;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using BattleHavoc.Game.Entities.Units;

namespace BattleHavoc.Game.Entities.Powerups
{
    public class DoubleDamageContainer : PowerupContainer
    {
        #region Constructors
        public DoubleDamageContainer(GameModule game, Player p, ushort type)
            : base(game, p, type)
        {
            InitializeIcon("Textures\\Objects\\Powerups\\double_damage");

            LoadCollisionWithWorldSound("Sounds\\Powerups\\powerup_drop");
            LoadPowerupGivenSound("Sounds\\Powerups\\powerup_pickup");

            EmitterPath = "Effects\\Particles\\powerup_sparkle";

            Flags |= EntityFlags.DRAWS_BY_DISTANCE;
        }
        #endregion

        #region Inherited Operations
        protected override void InitializePhysicsAndCollision()
        {
            // The body is a 45 by 45 box with mass 0.2 that may go idle when at rest. Collision
            // rotation is off, so impacts do not spin it.
            CollisionBody = BodyFactory.Instance.CreateRectangleBody(45, 45, 0.2f);
            CollisionBody.IsAutoIdle = true;
            CollisionBody.EnableCollisionRotation = false;
            CollisionBody.SourceEntity = this;

            CollisionGeometry = GeomFactory.Instance.CreateRectangleGeom(CollisionBody, 45, 45);
            // The geometry matches the body's size, and a restitution of 0.3 gives a small bounce
            // on impact.
            CollisionGeometry.FrictionCoefficient = 0.5f;
            CollisionGeometry.RestitutionCoefficient = 0.3f;
        }

        public override bool GivePowerup(Entity e)
        {
            // Only a Tank that is not destroyed can take the power. Anything else gets false, so
            // the box is not claimed.
            if (e is Tank && !e.IsDestroyed)
            {
                // The text appears only when AddPower accepts the new power, and AddPower's result
                // becomes this method's result.
                if (e.AddPower(new DoubleDamage()))
                {
                    (ParentModule as BattleHavocModule).PowerupTextModule.PostText("Double Damage!", Color.White, new Vector2(e.Position.X, e.Position.Y - 15));
                    return true;
                }
                else
                    return false;
            }
            else
                return false;
        }
        #endregion

        #region Powerup
        public class DoubleDamage : DreamscapeEngine.Game.Objects.Powerup
        {
            #region Constructors
            public DoubleDamage()
            {
                Name = "Double Damage";

                Duration = 15;

                // Lists DoubleDamage itself as the type this power does not stack with.
                SetNotStackable(new Type[] { typeof(DoubleDamage) });
            }
            #endregion

            #region Methods
            public override void Activate(Entity e)
            {
                base.Activate(e);
                
                // SourceEntity is read as a Tank only after base.Activate has run.
                Tank t = SourceEntity as Tank;

                t.ActivateDoubleDamage();
            }

            public override void DeActivate()
            {
                Tank t = SourceEntity as Tank;

                t.DeActivateDoubleDamage();
            }
            #endregion
        }
        #endregion
    }
}
