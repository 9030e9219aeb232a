/*
 * Sets up a medium destructable platform once at initialization: it runs the base setup, then
 * supplies three texture paths, destruction sound and particle paths, an eight-point collision
 * outline and 100 hitpoints. The platform stays locked to its physics simulation position.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using DreamscapeEngine;
using Entity = DreamscapeEngine.Game.Entities.Entity;
using GameModule = DreamscapeEngine.Game.GameModule;
using Player = DreamscapeEngine.Game.Player;
using Objects = DreamscapeEngine.Game.Entities.Objects;

namespace BattleHavoc.Game.Entities.Objects.Platforms
{
    /// <summary>
    /// Destructable medium platform.
    /// </summary>
    class PlatformMedium : DreamscapeEngine.Game.Entities.Objects.DestructableRigidDecoration
    {
        /// <summary>
        /// Creates an instance of this platform.
        /// </summary>
        /// <param name="parentModule">Module this object exists in.</param>
        /// <param name="p">The controlling player.</param>
        /// <param name="type">The type of this entity.</param>
        public PlatformMedium(GameModule parentModule, Player p, ushort type) : base(parentModule, p, type) { }

        /// <summary>
        /// Initializes this object.
        /// </summary>
        public override void Initialize()
        {
            // Runs the base setup first, so the assignments below replace any values it gave these
            // members.
            base.Initialize();

            // Three textures: the intact platform plus two damage variants.
            DestructableTexturePaths = new string[]
            {
                "Textures\\Objects\\medium_platform",
                "Textures\\Objects\\medium_platform_damage1",
                "Textures\\Objects\\medium_platform_damage2"
            };

            LockPositionToSimulation = true;
            DestroyedSoundEffectPatch = "Sounds\\Weapons\\explosion_small";
            DestroyedParticleEffectPath = "Effects\\Particles\\small_explosion";

            // Outline points in local coordinates around the platform's origin, spanning x from
            // -55 to 55 and y from -19 to 8. Each point joins the next in list order around the
            // outline, so reordering them would change the collision shape.
            List<Vector2> vertices = new List<Vector2>();

            vertices.Add(new Vector2(-55, -4));
            vertices.Add(new Vector2(-55, -13));
            vertices.Add(new Vector2(-46, -19));
            vertices.Add(new Vector2(45, -19));
            vertices.Add(new Vector2(53, -12));
            vertices.Add(new Vector2(55, 0));
            vertices.Add(new Vector2(47, 8));
            vertices.Add(new Vector2(-46, 8));

            CollisionVertices = vertices;
            // Hitpoints start at 100.
            Hitpoints = 100;
        }
    }
}
