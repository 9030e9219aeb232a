/*
 * Hands a set amount of one resource type to tanks when refreshed. The constructor loads an icon
 * texture and centres its origin so Draw can rotate it about its middle. Refresh does nothing
 * while DeviceType is 0, skips tanks flagged IsNetworkShadow, and either overwrites or adds to
 * each remaining tank's resource depending on ForceAmount.
 */
using BattleHavoc.Game.Entities.Units;
using DreamscapeEngine;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Drawing.Sprites;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace BattleHavoc.Game.Entities.Objects
{
    public class DeviceKit : Entity
    {
        Texture2D KitTexture;
        Vector2 KitTextureOrigin;

        #region Kit Fields

        /// <summary>
        /// Type of device to deliver.
        /// </summary>
        [EntityFieldSave( LocalOnly = false )]
        public ushort DeviceType { get; set; }
        /// <summary>
        /// How much of the device to deliver.
        /// </summary>
        [EntityFieldSave( LocalOnly = false )]
        public float DeviceResourceLevel { get; set; }
        /// <summary>
        /// Force to the given amount when delivering instead of giving.
        /// </summary>
        [EntityFieldSave( LocalOnly = false )]
        public bool ForceAmount { get; set; }

        #endregion


        public DeviceKit( GameModule game, Player p, ushort type ) : base( game, p, type ) {
            IgnoreUpdate = true;
            LockPositionToSimulation = true;

            KitTexture = game.Content.Load<Texture2D>( ResourcePool.MainResources, @"Textures\Objects\icon_entity" );
            // The origin sits at half the width and height, so a 64x64 icon pivots on (32, 32) and
            // is drawn centred on Position.
            KitTextureOrigin = new Vector2( KitTexture.Width * 0.5f, KitTexture.Height * 0.5f );
        }


        #region Entity Overrides

        public override void Draw() {
            ParentModule.SpriteBatch.Draw( KitTexture, Position, null, Color.White, Rotation, KitTextureOrigin, 1.0f, SpriteEffects.None, 1.0f );
        }
        protected override void InitializePhysicsAndCollision() {
            OrientationObject = new StaticEntitiyOrientation();
        }

        public override void Refresh() {
            // A DeviceType of 0 delivers nothing at all.
            if ( DeviceType != 0 ) {
                foreach ( Tank t in Tank.ActiveTanks ) {
                    if ( t.IsNetworkShadow ) continue;

                    // With ForceAmount the tank's level becomes exactly DeviceResourceLevel;
                    // otherwise DeviceResourceLevel is added through GiveResources.
                    if ( ForceAmount ) t.Inventory.SetResources( DeviceType, DeviceResourceLevel );
                    else t.Inventory.GiveResources( DeviceType, DeviceResourceLevel );
                }
            }
        }

        #endregion
    }
}
