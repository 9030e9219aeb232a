// Stand-in for the DreamscapeEngine (the maker's own engine, not in this repository): hit points and
// damage (damage module, radius and strip damage, damage text).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using DreamscapeEngine.Drawing;
using DreamscapeEngine.Game.Entities;

namespace DreamscapeEngine.Game.Damage
{
    public delegate void DamageEventDelegate(DamageModule module, float delta, Entity source);

    /// <summary>
    /// An entity's hit points. Damage is scaled by the source's DamageModifier and this module's
    /// ArmorModifier; nothing is taken while invulnerable or destroyed. With tracking on, the damage
    /// each player dealt is kept until ClearTemporaryDamage.
    /// </summary>
    public class DamageModule
    {
        public Entity ParentEntity { get; private set; }
        public ushort MaxHitpoints { get; private set; }
        public float Hitpoints { get; private set; }
        public bool IsDestroyed { get; private set; }
        public bool IsInvulnerable { get; set; }
        public float ArmorModifier { get; set; } = 1.0f;
        public float DamageModifier { get; set; } = 1.0f;

        public event DamageEventDelegate OnDamage;
        public event DamageEventDelegate OnDestroyed;
        public event DamageEventDelegate OnRepair;

        private Dictionary<Player, float> m_tracking;
        public float TemporaryDamage { get; private set; }

        public DamageModule(Entity parent, ushort hitpoints)
        {
            ParentEntity = parent;
            MaxHitpoints = hitpoints;
            Hitpoints = hitpoints;
        }

        /// <summary>Hit points lost, rounded up.</summary>
        public ushort CurrentDamage { get { return (ushort)Math.Ceiling(MaxHitpoints - Hitpoints); } }
        public float LifePercentage { get { return MaxHitpoints == 0 ? 0.0f : Hitpoints / MaxHitpoints; } }

        public void ChangeMaxHitpoints(ushort hitpoints)
        {
            if (hitpoints == MaxHitpoints) return;
            float lost = MaxHitpoints - Hitpoints;
            MaxHitpoints = hitpoints;
            if (!IsDestroyed) Hitpoints = Math.Max(1.0f, Math.Min(hitpoints, hitpoints - lost));
        }

        public void ApplyDamage(float damage, Entity source)
        {
            if (IsDestroyed || IsInvulnerable || damage <= 0.0f) return;
            if (source != null && source.DamageModule != null && source.DamageModule != this) damage *= source.DamageModule.DamageModifier;
            damage *= ArmorModifier;
            float delta = Math.Min(damage, Hitpoints);
            Hitpoints -= delta;

            if (m_tracking != null && source != null && source.ControllingPlayer != null && source.ControllingPlayer != ParentEntity.ControllingPlayer)
            {
                float d;
                m_tracking.TryGetValue(source.ControllingPlayer, out d);
                m_tracking[source.ControllingPlayer] = d + delta;
                TemporaryDamage += delta;
            }

            DamageFramework.PostDamageText(ParentEntity, delta);
            if (OnDamage != null) OnDamage(this, delta, source);

            if (Hitpoints <= 0.0f)
            {
                Hitpoints = 0.0f;
                IsDestroyed = true;
                if (OnDestroyed != null) OnDestroyed(this, delta, source);
            }
        }

        /// <summary>Repairs fully.</summary>
        public void Repair() { Repair(MaxHitpoints, null); }

        public void Repair(float amount, Entity source)
        {
            float delta = Math.Min(amount, MaxHitpoints - Hitpoints);
            bool was_destroyed = IsDestroyed;
            Hitpoints += Math.Max(0.0f, delta);
            if (Hitpoints > 0.0f) IsDestroyed = false;
            if ((delta > 0.0f || was_destroyed) && OnRepair != null) OnRepair(this, delta, source);
        }

        public void InitializeDamageTracking() { m_tracking = new Dictionary<Player, float>(); }

        public void ClearTemporaryDamage()
        {
            if (m_tracking != null) m_tracking.Clear();
            TemporaryDamage = 0.0f;
        }

        /// <summary>The player who dealt the most tracked damage, or null.</summary>
        public Player GetHighestTemporaryDamagePlayer()
        {
            Player best = null;
            float most = 0.0f;
            if (m_tracking != null)
                foreach (KeyValuePair<Player, float> kv in m_tracking)
                    if (kv.Value > most) { most = kv.Value; best = kv.Key; }
            return best;
        }
    }

    /// <summary>Damage over an area: a radius around a point, or a vertical strip between two X values.</summary>
    public static class DamageFramework
    {
        private static ScrollingTextModule s_text;

        /// <summary>Damage taken is shown as text over the entity.</summary>
        public static void RegisterTextModule(ScrollingTextModule module) { s_text = module; }

        internal static void PostDamageText(Entity e, float damage)
        {
            int shown = (int)Math.Round(damage);
            if (s_text != null && shown > 0) s_text.PostText(shown.ToString(), Color.Red, new Vector2(e.Position.X, e.Position.Y - 15.0f));
        }

        /// <summary>Distance from a point to the entity's collision box (or position).</summary>
        private static float DistanceTo(Entity e, Vector2 p)
        {
            if (e.CollisionGeometry == null) return Vector2.Distance(e.Position, p);
            var box = e.CollisionGeometry.AABB;
            Vector2 c = Vector2.Clamp(p, box.Min, box.Max);
            return Vector2.Distance(c, p);
        }

        /// <summary>Damages every destroyable entity within the radius; with falloff the damage drops linearly to the edge.</summary>
        public static void ApplyRadiusDamage(float damage, Vector2 position, float radius, bool falloff, Entity source) { ApplyRadiusDamage(damage, position, radius, falloff, source, null); }

        internal static void ApplyRadiusDamage(float damage, Vector2 position, float radius, bool falloff, Entity source, Entity except)
        {
            if (source == null) return;
            foreach (Entity e in source.ParentModule.EntityManager.ActiveEntities.ToArray())
            {
                if (e == except || e == source || !e.IsImplemented || !e.IsDestroyable || e.IsDestroyed) continue;
                float d = DistanceTo(e, position);
                if (d > radius) continue;
                float amount = falloff ? damage * (1.0f - d / radius) : damage;
                if (amount > 0.0f) e.DamageModule.ApplyDamage(amount, source);
            }
        }

        /// <summary>Damages every destroyable entity whose box reaches into the strip from x1 to x2.</summary>
        public static void ApplyDamageBetweenX(float x1, float x2, float damage, Entity source)
        {
            if (source == null) return;
            foreach (Entity e in source.ParentModule.EntityManager.ActiveEntities.ToArray())
            {
                if (e == source || !e.IsImplemented || !e.IsDestroyable || e.IsDestroyed) continue;
                float min = e.Position.X, max = e.Position.X;
                if (e.CollisionGeometry != null) { var box = e.CollisionGeometry.AABB; min = box.Min.X; max = box.Max.X; }
                if (max >= x1 && min <= x2) e.DamageModule.ApplyDamage(damage, source);
            }
        }
    }
}
