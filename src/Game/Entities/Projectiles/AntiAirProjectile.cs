/*
 * A projectile that flies without gravity and, when it touches a tank, disables that tank's jump
 * jets for five seconds instead of stopping. Only the network master instance decides outcomes. It
 * checks hits and travel distance, applies the effect locally, then sends a shadow message keyed
 * by the projectile's ID so the other copies repeat it. ReadNetworkMessage is the receiving side:
 * the first byte selects the message kind, and a disable message also carries the tank's ushort
 * ID. The master removes the projectile once it is more than 500 units from the point Launch
 * recorded, sending the removal message first.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;

using DreamscapeEngine;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Physics;
using DreamscapeEngine.Physics.Collisions;
using DreamscapeEngine.Physics.Factories;
using DreamscapeEngine.Drawing.Sprites;

using BattleHavoc.Game.Entities.Units;

namespace BattleHavoc.Game.Entities.Projectiles
{
    internal class AntiAirProjectile : HavocProjectile
    {
        /// <summary>
        /// Message tags written as the first byte of each shadow message; sender and receiver
        /// switch on the same values, so both sides must use the same numbering.
        /// </summary>
        private enum HavocProjectileNetworkMessages : byte { AntiAirDisableTank = 1, AntiAirRemove = 2 }
        /// <summary>
        /// Straight-line distance from the launch point beyond which the master removes the
        /// projectile; e.g. launched at (0,0) and now at (400,320) it is about 512 units away, so
        /// it is removed.
        /// </summary>
        private const float C_MAX_DISTANCE = 500;
        /// <summary>
        /// Seconds passed to DisableJumpJets for each tank hit.
        /// </summary>
        private const float C_DISABLE_DURATION = 5.0f;

        /// <summary>
        /// Set in Launch and compared against Position on every master Update.
        /// </summary>
        Vector2 LaunchPosition;
        DynamicSpriteSheet ProjectileSprites;
        Rectangle TextureSource;
        Vector2 TextureOrigin;



        // NETWORKING CODE START ______________________

        public override void ReadNetworkMessage(PacketReader reader)
        {
            // Reads the tag byte and then only the payload that tag needs; an unrecognised tag
            // reads nothing more and does nothing.
            switch (reader.ReadByte())
            {
                // The payload is the single ushort written by SendDisableTankMessage.
                case (byte)HavocProjectileNetworkMessages.AntiAirDisableTank: HandleDisableTankMessage(reader.ReadUInt16()); break;
                case (byte)HavocProjectileNetworkMessages.AntiAirRemove: this.Remove(); break;
            }
        }

        private void SendDisableTankMessage(ushort id)
        {
            // Opens a message addressed to this projectile's shadows by its ID; all writes must
            // fall between this call and SendShadowMessage.
            PacketWriter writer = ParentModule.NetworkManager.MessageManager.BeginShadowMessage(this.ID);
            writer.Write((byte)HavocProjectileNetworkMessages.AntiAirDisableTank);
            writer.Write(id);
            ParentModule.NetworkManager.MessageManager.SendShadowMessage();
        }

        private void HandleDisableTankMessage(ushort id)
        {
            // If no tank is found for the ID, the message is dropped.
            Tank t = Tank.ActiveTanks.GetTank(id);
            if (t != null) DisableTank(t);
        }

        private void DisableTank(Tank t)
        {
            // The effect is applied locally first; only the master then rebroadcasts, so a shadow
            // handling the message does not echo it back.
            t.DisableJumpJets(C_DISABLE_DURATION);
            // Sends t.ID when this machine is the tank's master and its NetworkShadowID otherwise;
            // the receiver passes whichever arrives to Tank.ActiveTanks.GetTank.
            if (IsNetworkMaster) SendDisableTankMessage(t.IsNetworkMaster ? t.ID : t.NetworkShadowID);
        }

        private void SendRemoveMessage()
        {
            PacketWriter writer = ParentModule.NetworkManager.MessageManager.BeginShadowMessage(this.ID);
            writer.Write((byte)HavocProjectileNetworkMessages.AntiAirRemove);
            ParentModule.NetworkManager.MessageManager.SendShadowMessage();
        }

        // NETWORKING CODE END ________________________

        public AntiAirProjectile(GameModule gm, Player p, ushort type) : base(gm, p, type)
        {
            Damage = 3;
            ProjectileSprites = ParentModule.Content.Load<DynamicSpriteSheet>(ResourcePool.Global, @"Textures\Projectiles\ProjectilesSpriteSheet");
            TextureSource = ProjectileSprites.SourceRectangle("spreadshot");
            // The origin is the sprite's bottom-right corner, so Position and the rotation pivot
            // sit at that corner when drawn.
            TextureOrigin = new Vector2(TextureSource.Width, TextureSource.Height);

            SetSyncDelay(0.5f);
        }


        protected override void InitializePhysicsAndCollision()
        {
            // A 29 by 35 rectangle with mass 1, matching the geometry below; ignoring gravity
            // keeps the shot from falling.
            CollisionBody = BodyFactory.Instance.CreateRectangleBody(29, 35, 1);
            CollisionBody.SourceEntity = this;
            CollisionBody.IgnoreGravity = true;

            CollisionGeometry = GeomFactory.Instance.CreateRectangleGeom(CollisionBody, 29, 35);
            CollisionGeometry.CollisionEnabled = true;
            CollisionGeometry.CollisionGroup = (ushort)CollisionGroups.Projectiles;
        }

        public override void Launch(Entity source, Vector2 position, Vector2 velocity)
        {
            // Recorded before base.Launch so the distance check in Update measures from the firing
            // point.
            LaunchPosition = position;
            base.Launch(source, position, velocity);
        }

        public override void ReCondition(Player p)
        {
            base.ReCondition(p);
        }

        public override void Update(float elapsed)
        {
            base.Update(elapsed);

            // The removal flag stops the master from sending the remove message again on later
            // frames before the removal takes effect.
            if(IsNetworkMaster && Vector2.Distance(LaunchPosition, Position) > C_MAX_DISTANCE && !IsFlaggedForRemoval)
            {
                // Shadows do not run this distance check, so this message is the only thing that
                // removes them here.
                SendRemoveMessage();
                this.Remove();
            }
        }

        public override bool  OnEntityCollision(Geom eGeom, ContactList cList ) 
        { 
            // Disable the enemy tank if we hit it.
            if (IsNetworkMaster)
            {
                // Contacts with anything other than a tank do nothing.
                if (eGeom.Body.SourceEntity != null && eGeom.Body.SourceEntity is Tank)
                {
                    DisableTank(eGeom.Body.SourceEntity as Tank);
                }
            }

            // Returning false here and in OnWorldCollision skips the contact response, so the shot
            // passes through tanks and terrain alike.
            return false; 
        }

        public override bool OnWorldCollision(Geom wGeom, ContactList cList) { return false; }

        protected override void DrawProjectile ( ) 
        { 
            // Drawn at full scale with the body's rotation, using the 'spreadshot' region of the
            // shared projectile sheet.
            ParentModule.SpriteBatch.Draw(ProjectileSprites.Texture, Position, TextureSource, Color.White,
                Rotation, TextureOrigin, 1, SpriteEffects.None, 0);
        }
    }
}
