/*
 * Implements a crate that carries any mix of score, credits and damage and pays them out to a tank
 * that touches it. The three amounts are set through properties that also pick the pickup sound
 * and flag the amounts for network sync. WriteNetworkSync and ReadNetworkSync carry that flag and
 * the amounts between the master and its shadows. GivePowerup applies the amounts only on
 * non-shadow entities, while the text and effects appear on every copy. The crate has its own
 * damage module, so it can be shot apart; that runs OnDestroyed, which removes it, and ReCondition
 * clears the amounts for reuse.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using DreamscapeEngine;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Physics.Collisions;
using DreamscapeEngine.Physics.Factories;
using DreamscapeEngine.Game.Entities.Objects;
using DreamscapeEngine.Game.Entities.Objects.Emitters;
using BattleHavoc.Game.Entities.Units;

namespace BattleHavoc.Game.Entities.Powerups
{
    public class PointsContainer : PowerupContainer
    {
        /// <summary>
        /// This image is passed with the credits text only, not with the points text.
        /// </summary>
        protected Texture2D PointsAnnouncement;

        protected ushort m_points = 0;
        /// <summary>
        /// Setting any amount also loads a given-sound and marks the amounts for the next sync;
        /// ReCondition and ReadNetworkSync write the backing fields directly when neither of those
        /// side effects is wanted.
        /// </summary>
        public ushort Points
        {
            get
            {
                return this.m_points;
            }
            set
            {
                this.m_points = value;
                this.LoadPowerupGivenSound("Sounds\\Powerups\\powerup_pickup");
                this.NeedContainerSync = true;
            }
        }

        protected ushort m_money = 0;
        public ushort Money
        {
            get
            {
                return this.m_money;
            }
            set
            {
                this.m_money = value;
                this.LoadPowerupGivenSound("Sounds\\Powerups\\powerup_pickup");
                this.NeedContainerSync = true;
            }
        }

        protected ushort m_damage = 0;
        public ushort Damage
        {
            get
            {
                return this.m_damage;
            }
            set
            {
                this.m_damage = value;
                this.LoadPowerupGivenSound("Sounds\\Weapons\\explosion_small");
                this.NeedContainerSync = true;
            }
        }

        /// <summary>
        /// Starts true, so the first sync after creation carries the amounts; the setters and
        /// ForceFullSync raise it again.
        /// </summary>
        protected bool NeedContainerSync = true;

        public PointsContainer(GameModule m, Player p, ushort tid)
            : base(m, p, tid)
        {
            this.InitializeIcon("Textures\\Objects\\Powerups\\pointcrate");
            this.PointsAnnouncement = m.Content.Load <Texture2D> (DreamscapeEngine.ResourcePool.NoPool, "Textures\\Objects\\Powerups\\pointcrate_sideart");

            this.LoadCollisionWithWorldSound("Sounds\\Powerups\\pointcrate_drop");
            this.EmitterPath = "Effects\\Particles\\powerup_sparkle";

            // Gives the crate its own damage module, created with the value 25, which is how the
            // crate can take damage and reach OnDestroyed.
            this.InitializeDamageModule((ushort)25);
        }

        protected override void InitializePhysicsAndCollision()
        {
            this.CollisionBody = DreamscapeEngine.Physics.Factories.BodyFactory.Instance.CreateRectangleBody(45, 31, 0.2f);
            this.CollisionBody.IsAutoIdle = true;
            this.CollisionBody.EnableCollisionRotation = false;
            this.CollisionBody.SourceEntity = this;

            this.CollisionGeometry = DreamscapeEngine.Physics.Factories.GeomFactory.Instance.CreateRectangleGeom(this.CollisionBody, 45, 31);
            this.CollisionGeometry.FrictionCoefficient = 0.5f;
            this.CollisionGeometry.RestitutionCoefficient = 0.3f;
        }

        public override void ReCondition(Player p)
        {
            base.ReCondition(p);

            // Zeroes the backing fields directly, bypassing the setters, so this reset neither
            // loads a sound nor raises the sync flag; the given-sound is then unloaded.
            this.m_money = 0;
            this.m_points = 0;
            this.m_damage = 0;

            base.UnloadPowerupGivenSound();
        }
        public override bool GivePowerup(Entity e)
        {
            // A controlling player is required because score and money are paid to that player.
            if (e.ControllingPlayer == null || !(e is Tank) || e.IsDestroyed)
                return false;

            if (this.m_points > 0)
            {
                // Shadows skip the payout itself and only show the text, so score and money are
                // granted only on non-shadow copies.
                if (!e.IsNetworkShadow)
                    e.ControllingPlayer.GiveScore(this.m_points, false);

                (this.ParentModule as BattleHavocModule).PowerupTextModule.PostText(String.Format("+{0} Points", this.m_points), Color.White, new Vector2(e.Position.X, e.Position.Y - 15));
            }

            if (this.m_money > 0)
            {
                if (!e.IsNetworkShadow)
                {
                    e.ControllingPlayer.GiveMoney(this.m_money, false);

                    // Only exactly 100 credits also unlocks award 10; 99 or 101 credits do not.
                    if (this.m_money == 100)
                        e.ControllingPlayer.UnlockAward(10);
                }

                (this.ParentModule as BattleHavocModule).PowerupTextModule.PostText(String.Format("+{0} Credits", this.m_money), Color.White, new Vector2(e.Position.X, e.Position.Y - 15), this.PointsAnnouncement);
            }

            // Damage is applied only to destroyable entities; the explosion particles still spawn
            // on shadows, so every view shows the blast.
            if (this.m_damage > 0 && e.IsDestroyable)
            {
                if (!e.IsNetworkShadow)
                    e.DamageModule.ApplyDamage(this.m_damage, this as DreamscapeEngine.Game.Entities.Entity);

                this.ParentModule.EffectManager.ParticleManager.CreateParticleEmitter("Effects\\Particles\\small_explosion", this.Position, false);
            }

            // Returns true once the guard passes, even when all three amounts are zero, so an
            // empty crate still counts as given.
            return true;
        }

        public override void ForceFullSync()
        {
            base.ForceFullSync();

            this.NeedContainerSync = true;
        }

        protected override void OnDestroyed(DreamscapeEngine.Game.Damage.DamageModule module, float damage_delta, DreamscapeEngine.Game.Entities.Entity source)
        {
            base.OnDestroyed(module, damage_delta, source);

            // Only the network master pushes its state out immediately, which happens before
            // Remove is called at the end of this method.
            if(this.IsNetworkMaster)
                this.ParentModule.NetworkManager.MessageManager.ForceSyncNow(this);

            this.ParentModule.EffectManager.ParticleManager.CreateParticleEmitter("Effects\\Particles\\small_explosion", this.Position, false);
            this.ParentModule.SoundManager.PlayPositionalSound(
                this.ParentModule.Content.Load<SoundEffect>(DreamscapeEngine.ResourcePool.NoPool, "Sounds\\Weapons\\explosion_small"), this.Position, 0.75f, false);
            this.Remove();
        }

        public override void WriteNetworkSync(PacketWriter writer)
        {
            base.WriteNetworkSync(writer);

            // The flag is always written first, and the three amounts follow only when it is true,
            // in the order points, money, damage; ReadNetworkSync must read them in that same
            // order.
            writer.Write(this.NeedContainerSync);

            if (this.NeedContainerSync)
            {
                writer.Write(this.m_points);
                writer.Write(this.m_money);
                writer.Write(this.m_damage);
            }
        }

        public override void ReadNetworkSync(PacketReader reader)
        {
            base.ReadNetworkSync(reader);

            // Reads the flag that WriteNetworkSync wrote and, when it is set, the three amounts in
            // the same order, straight into the backing fields, so no sound is loaded and the flag
            // is not raised.
            bool flag = reader.ReadBoolean();

            if (flag)
            {
                this.m_points = reader.ReadUInt16();
                this.m_money = reader.ReadUInt16();
                this.m_damage = reader.ReadUInt16();
            }
        }
    }
}
