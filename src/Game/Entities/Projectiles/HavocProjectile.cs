/*
 * Shared base for the game's projectiles. It adds one rule on top of SimpleProjectile: contact
 * with a tank whose shield is active returns true without running the base collision handling.
 * Every other contact is passed to the base unchanged.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using BattleHavoc;
using BattleHavoc.Game.Entities.Units;
using DreamscapeEngine;
using DreamscapeEngine.Drawing;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Physics;
using DreamscapeEngine.Physics.Collisions;
using DreamscapeEngine.Physics.Dynamics;
using DreamscapeEngine.Physics.Factories;

namespace BattleHavoc.Game.Entities.Projectiles
{
    abstract class HavocProjectile : SimpleProjectile
    {

        public HavocProjectile(GameModule gm, Player p, ushort type)
            : base(gm, p, type)
        {

        }



        public override bool OnEntityCollision(Geom eGeom, ContactList cList)
        {
            // Tank is checked before the cast, and the null check guards entities with no source,
            // so the cast cannot fail.
            if (eGeom.Body.SourceEntity != null && eGeom.Body.SourceEntity is Tank && ((Tank)eGeom.Body.SourceEntity).IsShieldActive)
            {
                return true;
            }
            else return base.OnEntityCollision(eGeom, cList);
        }



    }
}
