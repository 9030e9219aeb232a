/*
 * Defines a pickup crate that grants a timed armor boost to tanks. The constructor sets up the
 * crate's icon, its drop and pickup sounds and its sparkle emitter, and
 * InitializePhysicsAndCollision gives it a small box body. When something touches the crate,
 * GivePowerup hands a new EnhancedArmor to a live Tank and posts floating text above it. The
 * nested EnhancedArmor powerup switches the tank's enhanced armor on in Activate and off in
 * DeActivate.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using DreamscapeEngine;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Physics.Collisions;
using DreamscapeEngine.Physics.Factories;
using DreamscapeEngine.Game.Entities.Objects;
using DreamscapeEngine.Game.Objects;
using BattleHavoc.Game.Entities.Units;

namespace BattleHavoc.Game.Entities.Powerups
{
    public class EnhancedArmorContainer : PowerupContainer
    {
        public EnhancedArmorContainer(DreamscapeEngine.Game.GameModule game, DreamscapeEngine.Game.Player p, ushort type)
            : base(game, p, type)
        {
            this.InitializeIcon("Textures\\Objects\\Powerups\\enhanced_armor");
            this.LoadCollisionWithWorldSound("Sounds\\Powerups\\powerup_drop");
            this.LoadPowerupGivenSound("Sounds\\Powerups\\powerup_pickup");
            this.EmitterPath = "Effects\\Particles\\powerup_sparkle";
            this.Flags |= EntityFlags.PartialSync;
        }

        protected override void InitializePhysicsAndCollision()
        {
            // A 45 by 45 box body with 0.2 passed as the factory's third argument; the geometry
            // below uses the same 45 by 45 size, so the collision shape matches the body.
            this.CollisionBody = DreamscapeEngine.Physics.Factories.BodyFactory.Instance.CreateRectangleBody(45, 45, 0.2f);
            this.CollisionBody.IsAutoIdle = true;
            this.CollisionBody.EnableCollisionRotation = false;
            this.CollisionBody.SourceEntity = this;

            this.CollisionGeometry = DreamscapeEngine.Physics.Factories.GeomFactory.Instance.CreateRectangleGeom(this.CollisionBody, 45, 45);
            this.CollisionGeometry.FrictionCoefficient = 0.5f;
            this.CollisionGeometry.RestitutionCoefficient = 0.3f;
        }

        public override bool GivePowerup(DreamscapeEngine.Game.Entities.Entity e)
        {
            // Only tanks that are not destroyed can take the powerup; any other entity, or a
            // destroyed tank, gets false and no text.
            if (e is Tank && !e.IsDestroyed)
            {
                // AddPower decides whether the tank accepts the powerup; if it refuses, no text is
                // posted and false is returned.
                if (e.AddPower((Powerup)new EnhancedArmor()))
                {
                    (this.ParentModule as BattleHavocModule).PowerupTextModule.PostText("Enhanced Armor!", Color.White, new Vector2(e.Position.X, e.Position.Y - 15));
                    return true;
                }
                return false;
            }
            return false;
        }

        public class EnhancedArmor : Powerup
        {
            public EnhancedArmor()
            {
                this.Name = "Enhanced Armor";
                this.Duration = 15;
                // Passes its own type to SetNotStackable, which marks this powerup as not
                // stackable with another EnhancedArmor.
                this.SetNotStackable(typeof(EnhancedArmorContainer.EnhancedArmor));
            }

            public override void Activate(Entity e)
            {
                base.Activate(e);

                // The cast result is used directly, so SourceEntity must be a Tank at this point;
                // GivePowerup only offers this powerup to tanks.
                Tank t = this.SourceEntity as Tank;
                t.ActivateEnhancedArmor();
            }

            public override void DeActivate()
            {
                Tank t = this.SourceEntity as Tank;
                // Reverses ActivateEnhancedArmor on the same tank; unlike Activate, this method
                // does not call its base method.
                t.DeActivateEnhancedArmor();
            }
        }
    }
}
