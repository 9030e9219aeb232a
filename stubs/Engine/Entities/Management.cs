// Stand-in for the DreamscapeEngine (the maker's own engine, not in this repository): entity type
// names, the entity factory with its plugins and recycle bin, and the entity manager.
using System;
using System.Collections.Generic;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Game.Entities.Management;
using DreamscapeEngine.Game.Entities.Objects;
using DreamscapeEngine.Game.Objects.Devices.Management;

namespace DreamscapeEngine.Game.Entities.Management
{
    /// <summary>Maps entity type names to type ids. The engine's own PlayerSpawnPoint is always known.</summary>
    public static class EntityTypeLibrary
    {
        internal const ushort PlayerSpawnPointType = 65000;
        private static readonly Dictionary<string, ushort> s_types = new Dictionary<string, ushort> { { "PlayerSpawnPoint", PlayerSpawnPointType } };

        public static void CreateLookup(string name, ushort type) { s_types[name] = type; }
        public static void DestroyLookup(string name) { s_types.Remove(name); }

        public static ushort GetType(string name)
        {
            ushort t;
            if (!s_types.TryGetValue(name, out t)) throw new ArgumentException("Unknown entity type: " + name);
            return t;
        }
    }

    /// <summary>Builds the game's entities from their type ids.</summary>
    public abstract class EntityFactoryPlugin
    {
        public abstract void RegisterEntityTypes();
        public abstract void UnRegisterEntityTypes();
        public abstract Entity CreateEntity(ushort type, GameModule game, Player player);
    }

    /// <summary>
    /// Hands out entities by type id: a removed entity of the type from the recycle bin, or a new one
    /// from the plugins, initialized, reconditioned for its player, implemented and registered.
    /// </summary>
    public class EntityFactory
    {
        private readonly GameModule m_module;
        private readonly List<EntityFactoryPlugin> m_plugins = new List<EntityFactoryPlugin>();
        private readonly List<Entity> m_bin = new List<Entity>();

        public EntityFactory(GameModule module) { m_module = module; }

        public void AddPlugin(EntityFactoryPlugin plugin) { m_plugins.Add(plugin); plugin.RegisterEntityTypes(); }
        public void RemovePlugin(EntityFactoryPlugin plugin) { if (m_plugins.Remove(plugin)) plugin.UnRegisterEntityTypes(); }

        private Entity Create(ushort type, Player player)
        {
            if (type == EntityTypeLibrary.PlayerSpawnPointType) return new PlayerSpawnPoint(m_module, player, type);
            foreach (EntityFactoryPlugin plugin in m_plugins)
            {
                Entity e = plugin.CreateEntity(type, m_module, player);
                if (e != null) return e;
            }
            return null;
        }

        public Entity Request(ushort type, Player player, uint guid = 0, bool authorityDependent = true, bool initialize = true)
        {
            Entity e = null;
            lock (m_bin)
                for (int i = 0; i < m_bin.Count; i++)
                {
                    Entity b = m_bin[i];
                    if (b.Type != type || b.IsImplemented || b.IsDisposed || m_module.EntityManager.IsRegistered(b)) continue;
                    m_bin.RemoveAt(i);
                    e = b;
                    break;
                }

            if (e == null)
            {
                e = Create(type, player);
                if (e == null) return null;
                if (initialize) e.Initialize();
            }

            e.ReCondition(player);
            e.Implement();
            m_module.EntityManager.RegisterEntity(e);
            return e;
        }

        /// <summary>Creates an entity of the named type ahead of time and keeps it in the recycle bin.</summary>
        public void PreloadEntity(string name)
        {
            ushort type = EntityTypeLibrary.GetType(name);
            lock (m_bin) foreach (Entity b in m_bin) if (b.Type == type) return;
            Entity e = Create(type, null);
            if (e == null) return;
            e.Initialize();
            lock (m_bin) m_bin.Add(e);
        }

        internal void Recycle(Entity e)
        {
            if (e.IsDisposed) return;
            if (e.Type == 0) { e.Dispose(); return; }
            lock (m_bin) if (!m_bin.Contains(e)) m_bin.Add(e);
        }

        public void ClearRecycleBin()
        {
            Entity[] bin;
            lock (m_bin) { bin = m_bin.ToArray(); m_bin.Clear(); }
            foreach (Entity e in bin) if (!e.IsDisposed && !e.IsImplemented) e.Dispose();
        }
    }

    /// <summary>The registered entities: updated and drawn each frame, searched, refreshed and removed.</summary>
    public class EntityManager
    {
        private readonly GameModule m_module;
        public List<Entity> ActiveEntities { get; private set; }
        public bool AreEntitiesWaitingForSync { get { return false; } }

        public EntityManager(GameModule module) { m_module = module; ActiveEntities = new List<Entity>(); }

        // Missions load on a loader thread, which registers the local tanks; the list is locked for that.
        public void RegisterEntity(Entity e) { lock (ActiveEntities) if (!ActiveEntities.Contains(e)) ActiveEntities.Add(e); }
        internal bool IsRegistered(Entity e) { lock (ActiveEntities) return ActiveEntities.Contains(e); }
        private Entity[] Snapshot() { lock (ActiveEntities) return ActiveEntities.ToArray(); }

        public void Update(float elapsed)
        {
            foreach (Entity e in Snapshot())
                if (e.IsImplemented && !e.IsFlaggedForRemoval && !e.IgnoreUpdate) e.Update(elapsed);
            Sweep();
        }

        /// <summary>Takes out the entities flagged for removal; temporary ones go to the recycle bin for reuse.</summary>
        private void Sweep()
        {
            foreach (Entity e in Snapshot())
            {
                if (!e.IsFlaggedForRemoval) continue;
                lock (ActiveEntities) ActiveEntities.Remove(e);
                if (e.IsImplemented) e.DeImplement();
                if (e.IsTemporary) m_module.EntityFactory.Recycle(e);
            }
        }

        public void Draw()
        {
            foreach (Entity e in Snapshot())
                if (e.IsImplemented && !e.IsFlaggedForRemoval) e.Draw();
        }

        /// <summary>Adds the registered entities of the type (or derived from it) to the list.</summary>
        public void Search(Type type, ref List<Entity> list)
        {
            foreach (Entity e in Snapshot())
                if (type.IsInstanceOfType(e) && !e.IsFlaggedForRemoval) list.Add(e);
        }

        public Entity GetEntityByReferenceID(uint id)
        {
            foreach (Entity e in Snapshot()) if (e.ReferenceID == id) return e;
            return null;
        }

        public void RefreshAllEntities()
        {
            foreach (Entity e in Snapshot()) if (!e.IsFlaggedForRemoval) e.Refresh();
        }

        public void RemoveTemporaryEntities(bool immediate)
        {
            foreach (Entity e in Snapshot()) if (e.IsTemporary) e.Remove();
            if (immediate) Sweep();
        }

        public void RemoveAllEntities(bool immediate)
        {
            foreach (Entity e in Snapshot()) e.Remove();
            if (immediate) Sweep();
        }
    }
}

namespace DreamscapeEngine.Game
{
    public abstract partial class GameModule
    {
        private EntityManager m_entity_manager;
        private EntityFactory m_entity_factory;
        private DeviceFactory m_device_factory;

        /// <summary>The module's entities; the module itself calls EntityManager.Update and Draw.</summary>
        public EntityManager EntityManager { get { return m_entity_manager ?? (m_entity_manager = new EntityManager(this)); } }
        public EntityFactory EntityFactory { get { return m_entity_factory ?? (m_entity_factory = new EntityFactory(this)); } }
        public DeviceFactory DeviceFactory { get { return m_device_factory ?? (m_device_factory = new DeviceFactory(this)); } }
    }
}
