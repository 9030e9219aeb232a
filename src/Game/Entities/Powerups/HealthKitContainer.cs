/*
 * A pickup that repairs a tank by up to RepairAmount damage points. The constructor gives the
 * PowerupContainer base its icon, drop and pickup sounds and sparkle emitter path.
 * InitializePhysicsAndCollision gives it a 45 by 45 box body. GivePowerup accepts only tanks that
 * are not destroyed, applies the repair only on a tank that is not a network shadow, and posts the
 * announcement on every pickup it accepts.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DreamscapeEngine;
using DreamscapeEngine.Drawing.Sprites;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Game.Entities.Objects;
using DreamscapeEngine.Physics.Factories;

namespace BattleHavoc.Game.Entities.Powerups {
    /// <summary>
    /// Provides a Health Kit powerup object for the game engine.
    /// </summary>
    public class HealthKitContainer : PowerupContainer {
        // Data members
        protected Texture2D RepairAnnouncement;
        /// <summary>
        /// Upper bound on the damage removed per pickup; a ushort like CurrentDamage, so the
        /// Math.Min below compares matching types.
        /// </summary>
        protected ushort RepairAmount = 35;

        // Constructors
        public HealthKitContainer(GameModule game, Player p, ushort type)
            : base(game, p, type) {
            base.InitializeIcon("Textures\\Objects\\Powerups\\repairkit");
            RepairAnnouncement = game.Content.Load<Texture2D>(ResourcePool.InGame, @"Textures\Objects\Powerups\repairkit_sideart");

            base.LoadCollisionWithWorldSound(@"Sounds\Powerups\powerup_drop");
            base.LoadPowerupGivenSound(@"Sounds\Powerups\powerup_pickup");
            base.EmitterPath = "Effects\\Particles\\powerup_sparkle";
            Flags |= EntityFlags.ExplicitRemove;
        }

        // Methods
        protected override void InitializePhysicsAndCollision() {
            CollisionBody = BodyFactory.Instance.CreateRectangleBody(45, 45, 0.2f);
            CollisionBody.IsAutoIdle = true;
            // Keeps the box from spinning when it hits other bodies.
            CollisionBody.EnableCollisionRotation = false;
            CollisionBody.SourceEntity = this;
            CollisionGeometry = GeomFactory.Instance.CreateRectangleGeom(CollisionBody, 45, 45);
            CollisionGeometry.FrictionCoefficient = 0.5f;
            CollisionGeometry.RestitutionCoefficient = 0.3f;
        }

        public override bool GivePowerup(Entity e) {
            if(e is Units.Tank && !e.IsDestroyed) {
                // A network shadow skips the repair but still shows the text and returns true.
                if(!e.IsNetworkShadow) {
                    Units.Tank tank = e as Units.Tank;

                    ushort amt = tank.DamageModule.CurrentDamage;
                    // The repair never exceeds the current damage: damage 20 repairs 20, and
                    // damage 80 repairs 35.
                    amt = Math.Min(amt, RepairAmount);

                    tank.DamageModule.Repair(amt, this);
                }

                (this.ParentModule as BattleHavocModule).PowerupTextModule.PostText("Damage Repaired!", Color.White, new Vector2(e.Position.X, e.Position.Y - 15), RepairAnnouncement);

                return true;
            }
            else return false;
        }
    }
}
