/*
 * Defines a small destructible platform. Initialize runs the base setup first, then sets the
 * textures, the destruction sound and particle paths, position locking, an eight-point collision
 * outline and 70 hitpoints.
 */
using System.Collections.Generic;
using DreamscapeEngine.Game.Entities.Objects;
using Microsoft.Xna.Framework;
using DreamscapeEngine.Drawing.Sprites;
using DreamscapeEngine.Networking;
using DreamscapeEngine.Game;

namespace BattleHavoc.Game.Entities.Objects.Platforms
{
    class PlatformSmall : DestructableRigidDecoration
    {
        public PlatformSmall(GameModule parentModule, DreamscapeEngine.Game.Player p, ushort type)
            : base(parentModule, p, type)
        {
                
        }


        public override void Initialize()
        {
            base.Initialize();

            DestructableTexturePaths = new string[] 
            { 
                "Textures\\Objects\\small_platform",
                "Textures\\Objects\\small_platform_damage" 
            };

            LockPositionToSimulation = true;

            DestroyedSoundEffectPatch = "Sounds\\Weapons\\explosion_small";
            DestroyedParticleEffectPath = "Effects\\Particles\\default_explosion";

            // The points go in order around the outline: along the top from left to right, down
            // the right end, then back along the bottom. They are local coordinates spanning x -30
            // to 32 and y -15 to 7.
            List<Vector2> vertices = new List<Vector2>();
            vertices.Add(new Vector2(-30, -10));
            vertices.Add(new Vector2(-24, -15));
            vertices.Add(new Vector2(25, -15));
            vertices.Add(new Vector2(31, -11));
            vertices.Add(new Vector2(32, -1));
            vertices.Add(new Vector2(23, 5));
            vertices.Add(new Vector2(-20, 7));
            vertices.Add(new Vector2(-30, -1));

            CollisionVertices = vertices;

            Hitpoints = 70;
        }
    }
}
