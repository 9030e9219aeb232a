/*
 * Defines a pickup box that grants tanks a timed unlimited-jump-jets powerup. When something
 * touches the box, GivePowerup checks that it is a live Tank and hands it a new nested
 * UnlimitedJumpJets powerup. On success it posts an announcement 15 units above the tank. Once
 * active, the powerup refills the tank's jump jet energy and switches on its unlimited flag, and
 * clears that flag again on deactivation.
 */
using System;

using DreamscapeEngine;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities.Objects;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Game.Objects;
using DreamscapeEngine.Animation;

using DreamscapeEngine.Physics;
using DreamscapeEngine.Physics.Collisions;
using DreamscapeEngine.Physics.Factories;

using BattleHavoc.Game.Entities.Units;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BattleHavoc.Game.Entities.Powerups
{
    public class UnlimitedJumpJetsContainer : PowerupContainer
    {
        private Texture2D UnlimitedJumpJetsAnnouncement;

        public override bool GivePowerup(Entity e)
        {
            if (e is Tank && e.IsDestroyed == false)
            {
                // The announcement is posted and true is returned only when AddPower accepts the
                // powerup; every other path returns false.
                if (e.AddPower(new UnlimitedJumpJets()) == true)
                {
                    (ParentModule as BattleHavocModule).PowerupTextModule.PostText("Unlimited Jump Jets!", Color.White, new Vector2(e.Position.X, e.Position.Y - 15.0F), UnlimitedJumpJetsAnnouncement);
                    return true;
                }
                else { return false; }
            }
            else { return false; }
            
        }

        public class UnlimitedJumpJets : Powerup
        {
            public UnlimitedJumpJets() : base()
            {
                Name = "Unlimited Jump Jets";
                Duration = 15.0F;
                // Duration is 15.0; the SetNotStackable call names this same type.
                SetNotStackable(typeof(UnlimitedJumpJets));
            }

            public override void Activate(Entity e)
            {
                base.Activate(e);

                // Reads SourceEntity after base.Activate rather than the e argument, and relies on
                // it being a Tank, the only entity type GivePowerup hands this powerup to.
                Tank t = (SourceEntity as Tank);
                t.UnlimitedJumpJetsEnabled = true;
                // Energy is filled to 1.0 on activation; DeActivate leaves it as it is, so the
                // tank keeps whatever energy remains when the effect ends.
                t.JumpJetsEnergyPercent = 1.0F;
            }

            public override void DeActivate()
            {
                Tank t = (SourceEntity as Tank);
                t.UnlimitedJumpJetsEnabled = false;
            }
        }

        public UnlimitedJumpJetsContainer(GameModule game, Player p, ushort type) : base(game, p, type)
        {
            InitializeIcon("Textures\\Objects\\Powerups\\unlimitedjumpjets");
            UnlimitedJumpJetsAnnouncement = game.Content.Load<Texture2D>(ResourcePool.GLOBAL, "Textures\\Objects\\Powerups\\unlimitedjumpjets_sideart");

            LoadCollisionWithWorldSound("Sounds\\Powerups\\powerup_drop");
            LoadPowerupGivenSound("Sounds\\Powerups\\powerup_pickup");

            EmitterPath = "Effects\\Particles\\powerup_sparkle";

            // The PickUp flag is added to the flags the base constructor set.
            Flags |= EntityFlags.PickUp;
        }

        protected override void InitializePhysicsAndCollision()
        {
            CollisionBody = BodyFactory.Instance.CreateRectangleBody(45.0F, 45.0F, 0.2F);
            CollisionBody.IsAutoIdle = true;
            // Rotation is disabled so the 45 by 45 box stays axis-aligned while it tumbles and
            // lands.
            CollisionBody.EnableCollisionRotation = false;
            CollisionBody.SourceEntity = this;

            // The geometry matches the body's 45 by 45 size.
            CollisionGeometry = GeomFactory.Instance.CreateRectangleGeom(CollisionBody, 45.0F, 45.0F);
            CollisionGeometry.FrictionCoefficient = 0.5F;
            CollisionGeometry.RestitutionCoefficient = 0.3F;
        }
    }
}
