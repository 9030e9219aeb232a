// Stand-in for the DreamscapeEngine (the maker's own engine, not in this repository): the entity base
// class, its orientation, mount points and the field-save attribute.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using DreamscapeEngine.Game.Damage;
using DreamscapeEngine.Game.Objects;
using DreamscapeEngine.Networking;
using DreamscapeEngine.Physics.Collisions;
using DreamscapeEngine.Physics.Dynamics;

namespace DreamscapeEngine.Game.Entities
{
    /// <summary>Entity flags. Names the game spells several ways for one engine value are equal.</summary>
    [Flags]
    public enum EntityFlags
    {
        None = 0,
        IsDrawable = 1,
        IsNetworkObject = 2,
        PartialSync = 4,
        ExplicitRemove = 8,
        PickUp = 16,
        DRAWS_BY_DISTANCE = 32,
        // Removed once the whole box is off the level horizontally.
        RemoveOnHorizontalLevelAdvance = 64, DestroyOnOutOfBounds = RemoveOnHorizontalLevelAdvance,
        // Pushed back from the 96 unit side borders (a tank is platform-collideable).
        BounceLeftRightAtBorders = 128, CheckLevelBoundaryX = BounceLeftRightAtBorders, IsPlatformCollideable = BounceLeftRightAtBorders,
        // Pushed back from the top bound (a tank is interactive).
        BounceAtTopBounds = 256, CheckLevelBoundaryY = BounceAtTopBounds, IsInteractive = BounceAtTopBounds,
    }

    /// <summary>Position and rotation of an entity without a physics body, and its previous position.</summary>
    public class EntityOrientation
    {
        public Vector2 Position;
        public Vector2 PreviousPosition;
        public float Rotation;
    }

    public class StaticEntitiyOrientation : EntityOrientation { }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class EntityFieldSaveAttribute : Attribute
    {
        public bool LocalOnly { get; set; }
    }

    /// <summary>A point fixed to an entity at an offset, with its own rotation.</summary>
    public class MountPoint
    {
        public Entity ParentEntity { get; private set; }
        private readonly Vector2 Offset;
        public float BaseRotation;
        public bool LockOffsetToParentRotation = true;
        public bool LockRotationToParent = true;

        public MountPoint(Entity parent, Vector2 offset) { ParentEntity = parent; Offset = offset; }

        public Vector2 WorldPosition
        {
            get
            {
                Vector2 o = LockOffsetToParentRotation ? Vector2.Transform(Offset, Matrix.CreateRotationZ(ParentEntity.Rotation)) : Offset;
                return ParentEntity.Position + o;
            }
        }
    }

    /// <summary>
    /// Base of every game object: position and rotation (from its physics body when it has one),
    /// collision, damage, powerups, flags and its life cycle (Initialize, ReCondition, Implement,
    /// Update, Draw, Remove, Dispose). Entities live on one machine here, so every entity is its own
    /// network master and none is a shadow.
    /// </summary>
    public class Entity : IAnimatable, INetworkShadowSyncObject
    {
        private static ushort s_next_id;

        public GameModule ParentModule { get; private set; }
        public Player ControllingPlayer { get; protected set; }
        public ushort Type { get; private set; }
        public ushort ID { get; private set; }
        public EntityFlags Flags { get; set; }

        public Body CollisionBody { get; protected set; }
        public Geom CollisionGeometry { get; protected set; }
        public EntityOrientation OrientationObject { get; protected set; }
        public DamageModule DamageModule { get; private set; }

        public bool IsImplemented { get; private set; }
        public bool IsFlaggedForRemoval { get; set; }
        public bool IsTemporary { get; set; }
        public bool IgnoreUpdate { get; set; }
        public bool LockPositionToSimulation { get; set; }
        internal bool IsDisposed { get; private set; }
        public uint ReferenceID { get; set; }

        private bool m_initialized;
        private bool m_collision_implemented;
        private float m_ground_time;
        private readonly List<Powerup> m_powerups = new List<Powerup>();

        public Entity(GameModule parentModule, Player p, ushort type)
        {
            ParentModule = parentModule;
            ControllingPlayer = p;
            Type = type;
            ID = ++s_next_id;
            if (ID == 0) ID = ++s_next_id;
            OrientationObject = new EntityOrientation();
            Flags = EntityFlags.IsDrawable;
        }

        public virtual bool Initialized { get { return m_initialized; } }

        // Position and motion
        public Vector2 Position { get { return CollisionBody != null ? CollisionBody.Position : OrientationObject.Position; } }
        public Vector2 SimulationPosition { get { return Position; } }
        public float Rotation { get { return CollisionBody != null ? CollisionBody.Rotation : OrientationObject.Rotation; } }

        public Vector2 LinearVelocity
        {
            get { return CollisionBody != null ? CollisionBody.LinearVelocity : Vector2.Zero; }
            set { if (CollisionBody != null) CollisionBody.LinearVelocity = value; }
        }

        public float AngularVelocity
        {
            get { return CollisionBody != null ? CollisionBody.AngularVelocity : 0.0f; }
            set { if (CollisionBody != null) CollisionBody.AngularVelocity = value; }
        }

        /// <summary>True while the entity touched something below its centre in the last tenth of a second.</summary>
        public bool IsOnGround { get { return m_ground_time > 0.0f; } }

        public void SetPosition(Vector2 position)
        {
            if (CollisionBody != null) CollisionBody.Position = position;
            OrientationObject.Position = position;
            OrientationObject.PreviousPosition = position;
        }

        protected void SetRotation(float rotation)
        {
            if (CollisionBody != null) CollisionBody.Rotation = rotation;
            OrientationObject.Rotation = rotation;
        }

        public void Move(float x, float y) { SetPosition(new Vector2(Position.X + x, Position.Y + y)); }

        public MountPoint CreateMountPoint(Vector2 offset) { return new MountPoint(this, offset); }

        // Life cycle
        protected virtual void InitializePhysicsAndCollision() { }

        public virtual void Initialize()
        {
            InitializePhysicsAndCollision();
            HookCollision();
            m_initialized = true;
        }

        /// <summary>Routes the collision callback of the entity's geometry to OnCollision.</summary>
        internal void HookCollision()
        {
            if (CollisionGeometry != null) CollisionGeometry.OnCollision = HandleCollision;
        }

        /// <summary>Gets a reused or new entity ready for its (new) owner.</summary>
        public virtual void ReCondition(Player p)
        {
            ControllingPlayer = p;
            IsFlaggedForRemoval = false;
            m_ground_time = 0.0f;
            ClearPowerups();
            if (CollisionBody != null) { CollisionBody.LinearVelocity = Vector2.Zero; CollisionBody.AngularVelocity = 0.0f; }
            if (DamageModule != null && DamageModule.IsDestroyed) DamageModule.Repair();
        }

        public virtual void Implement()
        {
            IsImplemented = true;
            IsFlaggedForRemoval = false;
            ImplementCollision();
        }

        public virtual void DeImplement()
        {
            IsImplemented = false;
            DeImplementCollision();
        }

        public virtual void ImplementCollision()
        {
            if (m_collision_implemented || CollisionBody == null || ParentModule.PhysicsSimulator == null) return;
            ParentModule.PhysicsSimulator.Add(CollisionBody);
            if (CollisionGeometry != null) ParentModule.PhysicsSimulator.Add(CollisionGeometry);
            m_collision_implemented = true;
        }

        public virtual void DeImplementCollision()
        {
            if (!m_collision_implemented) return;
            if (CollisionGeometry != null) ParentModule.PhysicsSimulator.Remove(CollisionGeometry);
            ParentModule.PhysicsSimulator.Remove(CollisionBody);
            m_collision_implemented = false;
        }

        /// <summary>Level entities are refreshed when a round or stage starts again.</summary>
        public virtual void Refresh() { }

        /// <summary>Flags the entity; the entity manager takes it out (and to the recycle bin) on its next update.</summary>
        public virtual void Remove()
        {
            IsFlaggedForRemoval = true;
            if (IsImplemented && !ParentModule.EntityManager.IsRegistered(this)) DeImplement();
        }

        public virtual void Dispose()
        {
            if (IsImplemented) DeImplement();
            ClearPowerups();
            IsDisposed = true;
        }

        public void ReleaseID() { ID = 0; }

        public virtual void Update(float elapsed)
        {
            OrientationObject.PreviousPosition = Position;
            if (m_ground_time > 0.0f) m_ground_time -= elapsed;
            m_sync_time += elapsed;

            for (int i = m_powerups.Count - 1; i >= 0; i--)
            {
                Powerup p = m_powerups[i];
                p.Duration -= elapsed;
                if (p.Duration <= 0.0f) { m_powerups.RemoveAt(i); p.DeActivate(); }
            }

            if (!IsNetworkShadow) UpdateLocal(elapsed);
        }

        /// <summary>Runs on the machine that owns the entity; a local player's input goes to UpdateInput.</summary>
        protected virtual void UpdateLocal(float elapsed)
        {
            if (ControllingPlayer != null && ControllingPlayer.IsLocal && ControllingPlayer.Input != null) UpdateInput(ControllingPlayer.Input, elapsed);
        }

        protected virtual void UpdateInput(PlayerInput input, float elapsed) { }

        public virtual void Draw() { }

        public virtual RectangleF CreateBoundsRectangleF()
        {
            RectangleF r = new RectangleF();
            r.X = Position.X;
            r.Y = Position.Y;
            return r;
        }

        // Collision
        private bool HandleCollision(Geom g1, Geom g2, ContactList cList)
        {
            if (IsFlaggedForRemoval || !IsImplemented) return false;
            bool response = OnCollision(g1, g2, cList);
            if (response && cList != null)
            {
                Geom other = g1.Body == CollisionBody ? g2 : g1;
                if (!other.IsSensor)
                    for (int i = 0; i < cList.Count; i++)
                        if (cList[i].Position.Y > Position.Y) { m_ground_time = 0.1f; break; }
            }
            return response;
        }

        /// <summary>Returns whether the physics should respond to the contact.</summary>
        protected virtual bool OnCollision(Geom g1, Geom g2, ContactList cList) { return true; }

        // Damage
        public bool IsDestroyable { get { return DamageModule != null; } }
        public bool IsDestroyed { get { return DamageModule != null && DamageModule.IsDestroyed; } }

        public void InitializeDamageModule(ushort hitpoints)
        {
            if (DamageModule != null) { DamageModule.ChangeMaxHitpoints(hitpoints); DamageModule.Repair(); return; }
            DamageModule = new DamageModule(this, hitpoints);
            DamageModule.OnDamage += OnDamage;
            DamageModule.OnDestroyed += OnDestroyed;
            DamageModule.OnRepair += OnRepair;
        }

        protected virtual void OnDamage(DamageModule module, float damage_delta, Entity source) { }
        protected virtual void OnDestroyed(DamageModule module, float damage_delta, Entity source) { }
        protected virtual void OnRepair(DamageModule module, float repair_delta, Entity source) { }

        // Powerups
        /// <summary>Adds and activates a powerup unless one it may not stack with is active.</summary>
        public bool AddPower(Powerup p)
        {
            foreach (Powerup a in m_powerups)
                if (p.IsNotStackableWith(a.GetType()) || a.IsNotStackableWith(p.GetType())) return false;
            m_powerups.Add(p);
            p.Activate(this);
            return true;
        }

        public Powerup GetPowerup(System.Type type)
        {
            foreach (Powerup p in m_powerups) if (type.IsInstanceOfType(p)) return p;
            return null;
        }

        public void ClearPowerups()
        {
            while (m_powerups.Count > 0)
            {
                Powerup p = m_powerups[m_powerups.Count - 1];
                m_powerups.RemoveAt(m_powerups.Count - 1);
                p.DeActivate();
            }
        }

        // Networking: every entity here is its own master; messages to shadows reach no other machine.
        public bool IsNetworkShadow { get { return false; } }
        public bool IsNetworkMaster { get { return true; } }
        public bool ReceivedNetworkSync { get { return true; } }
        public ushort NetworkShadowID { get; protected set; }
        public void SetNetworkShadowID(ushort id) { NetworkShadowID = id; }
        public bool IsSyncImportant { get; protected set; }
        public bool AutoSyncRotation { get; set; }
        public bool PrecisionNetworking { get; set; } = true;

        private float m_sync_delay, m_sync_time;
        private bool m_full_sync;
        public void SetSyncDelay(float seconds) { m_sync_delay = seconds; }
        public bool DueForSync { get { return m_sync_time >= m_sync_delay; } }
        public virtual bool RequiresNetworkSync { get { return m_full_sync && DueForSync; } }
        public virtual void ForceFullSync() { m_full_sync = true; }
        protected virtual void CheckForStateChanges() { }

        public virtual void WriteNetworkSync(PacketWriter writer)
        {
            CheckForStateChanges();
            writer.Write(Position.X); writer.Write(Position.Y);
            writer.Write(LinearVelocity.X); writer.Write(LinearVelocity.Y);
            writer.Write(Rotation);
            m_sync_time = 0.0f;
            m_full_sync = false;
        }

        public virtual void ReadNetworkSync(PacketReader reader)
        {
            Vector2 p = new Vector2(reader.ReadSingle(), reader.ReadSingle());
            Vector2 v = new Vector2(reader.ReadSingle(), reader.ReadSingle());
            float r = reader.ReadSingle();
            SetPosition(p);
            LinearVelocity = v;
            if (AutoSyncRotation) SetRotation(r);
        }

        public virtual void ReadNetworkMessage(PacketReader reader) { }

        /// <summary>Calls the named method on this entity's shadows; shadows exist only on other machines.</summary>
        public void InvokeMethodOnNetworkShadows(string method) { }

        // Animation
        private static readonly string[] s_fields = new string[] { "Position", "Rotation" };
        public virtual string[] AnimatableFields { get { return s_fields; } }
        public virtual void Animate(string property, float value) { if (property == "Rotation") SetRotation(value); }
        public virtual void Animate(string property, Vector2 value) { if (property == "Position") SetPosition(value); }
        public virtual void Animate(string property, Vector3 value) { }
        public virtual void Animate(string property, Vector4 value) { }
    }

    /// <summary>An entity moved by its physics body.</summary>
    public class PhysicsEntity : Entity
    {
        public PhysicsEntity(GameModule parentModule, Player p, ushort type) : base(parentModule, p, type) { }
    }
}
