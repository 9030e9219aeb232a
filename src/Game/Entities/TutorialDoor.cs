/*
 * Draws a two-part tutorial door that stands at one point as a static collision wall and slides
 * apart when opened. The top half is drawn above Position and the bottom half below it, by
 * choosing their texture origins at bottom-center and top-center. Both origins are exposed as
 * animatable fields, so the engine's Animator can drive them through Animate. OpenDoor tweens each
 * half away by its own height and removes the entity once the bottom tween finishes.
 */
using System;

using DreamscapeEngine;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Animation;

using DreamscapeEngine.Physics;
using DreamscapeEngine.Physics.Collisions;
using DreamscapeEngine.Physics.Factories;

using BattleHavoc.Game.Entities.Units;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BattleHavoc.Game.Entities
{
    public class TutorialDoor : Entity
    {
        public Vector2 TopDoorTextureOrigin;
        private Texture2D TopDoorTexture;

        public Vector2 BottomDoorTextureOrigin;
        private Texture2D BottomDoorTexture;
        private string[] m_orbital_fields = { "TopDoorTextureOrigin", "BottomDoorTextureOrigin" };

        public override string[] AnimatableFields
        {
            get
            {
                // Builds a new array each call: the base fields first, then the two origin names,
                // so base indices stay unchanged.
                string[] fields = new string[base.AnimatableFields.Length + m_orbital_fields.Length];
                base.AnimatableFields.CopyTo(fields, 0);
                m_orbital_fields.CopyTo(fields, base.AnimatableFields.Length);
                return fields;
            }
        }

        public override void Animate(string property, Vector2 value)
        {
            // Matches the names in m_orbital_fields; any other property falls through to the base
            // entity.
            if (property == m_orbital_fields[0]) { TopDoorTextureOrigin = value; }
            else if (property == m_orbital_fields[1]) { BottomDoorTextureOrigin = value; }
            else { base.Animate(property, value); }
        }

        public TutorialDoor(GameModule game, Player p, ushort type) : base(game, p, type)
        {

        }

        public override void Initialize()
        {
            TopDoorTexture = ParentModule.Content.Load<Texture2D>(ResourcePool.GLOBAL, "Textures\\Objects\\Tutorial\\door_top");
            // An origin of (width/2, height) puts the top texture's bottom-center on Position, so
            // it is drawn entirely above it.
            TopDoorTextureOrigin = new Vector2(TopDoorTexture.Width * 0.5F, TopDoorTexture.Height);

            BottomDoorTexture = ParentModule.Content.Load<Texture2D>(ResourcePool.GLOBAL, "Textures\\Objects\\Tutorial\\door_bottom");
            // An origin of (width/2, 0) puts the bottom texture's top-center on Position, so it
            // hangs below it.
            BottomDoorTextureOrigin = new Vector2(BottomDoorTexture.Width * 0.5F, 0.0F);

            // Textures and origins are set before base.Initialize runs.
            base.Initialize();
        }

        protected override void InitializePhysicsAndCollision()
        {
            CollisionBody = BodyFactory.Instance.CreateRectangleBody(25.0F, 620.0F, 1.0F);
            CollisionBody.SourceEntity = this;
            CollisionBody.IsStatic = true;

            // The geometry is 2000 tall while the body rectangle is 620.
            CollisionGeometry = GeomFactory.Instance.CreateRectangleGeom(CollisionBody, 25.0F, 2000.0F);
        }

        public override void Draw()
        {
            // Both halves share Position and Rotation; only their origins differ, which is what
            // OpenDoor animates.
            ParentModule.SpriteBatch.Draw(TopDoorTexture, Position, null, Color.White, Rotation, TopDoorTextureOrigin, 1.0F, SpriteEffects.None, 1.0F);
            ParentModule.SpriteBatch.Draw(BottomDoorTexture, Position, null, Color.White, Rotation, BottomDoorTextureOrigin, 1.0F, SpriteEffects.None, 1.0F);
        }

        public void OpenDoor()
        {
            // Doubling origin Y shifts the top half up by its own height: for a 300-tall texture
            // the origin moves from 300 to 600 over 0.5.
            ParentModule.Animator.Animate(this, "TopDoorTextureOrigin", new Vector2(TopDoorTextureOrigin.X, TopDoorTextureOrigin.Y * 2.0F), 0.5F);
            // A Y origin of minus the height pushes the bottom half down by its full height; this
            // tween's completion callback removes the door.
            ParentModule.Animator.Animate(this, "BottomDoorTextureOrigin", new Vector2(BottomDoorTextureOrigin.X, -BottomDoorTexture.Height), 0.5F, delegate()
            {
                Remove();
            });
        }
    }
}
