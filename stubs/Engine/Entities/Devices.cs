// Stand-in for the DreamscapeEngine (the maker's own engine, not in this repository): devices
// (weapons and gadgets), device lists, inventories, the device shop data and the device factory.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using DreamscapeEngine.Game.Objects.Devices.Management;

namespace DreamscapeEngine.Game.Objects.Devices
{
    /// <summary>
    /// How a device's resource is spent. The game's names fall into three kinds: never spent, one
    /// unit per use (counted), and seconds of use (timed).
    /// </summary>
    public enum DeviceResourceType
    {
        Infinite = 0, Cannon = Infinite,
        Ammo = 1, Ammunition = Ammo, Uses = Ammo, MANUAL = Ammo, Single = Ammo, Charge = Ammo, FiniteResource = Ammo,
        Limited = Ammo, LimitedQuantity = Ammo, ResourceConsumption = Ammo, Continuous = Ammo, OverHeat = Ammo, Time = Ammo,
        Heat = 2, Timer = Heat,
    }

    /// <summary>Which device list of an inventory a device goes into. Every device of the game is used from the bottom (primary) list.</summary>
    public enum DeviceUsageType
    {
        BottomInventory = 0, Primary = BottomInventory, None = BottomInventory, AUTOMATIC = BottomInventory, Button = BottomInventory,
        Combat = BottomInventory, Continuous = BottomInventory, Discretionary = BottomInventory, EquipOnly = BottomInventory,
        Instant = BottomInventory, Preemptive = BottomInventory, Tactical = BottomInventory, UseAlways = BottomInventory,
        Variable = BottomInventory, Weapon = BottomInventory,
    }

    public delegate void DeviceChangedDelegate(Device newDevice);

    /// <summary>
    /// A weapon or gadget. Use runs UseDevice when the device is ready (no cooldown, not locked, has
    /// resource), then spends the resource and starts the use cooldown. Cooldowns run
    /// CooldownMultiplier times faster unless DisableCooldownMultiplier.
    /// </summary>
    public abstract class Device
    {
        public static float CooldownMultiplier = 1.0f;

        public GameModule ParentModule { get; private set; }
        public ushort Type { get; private set; }
        public Player ControllingPlayer { get; internal set; }
        public string Name { get; set; }
        public DeviceResourceType ResourceType { get; set; }
        public DeviceUsageType Usage { get; set; }
        public float MaxResourceLevel { get; set; }
        public float ResourceLevel { get; set; }
        public int UsagePriority { get; set; }
        public float SelectCooldown { get; set; }
        public float UseCooldown { get; set; }
        public bool DisableCooldownMultiplier { get; set; }
        public bool IsLocked { get; set; }
        internal bool IsInUse { get; private set; }

        private float m_cooldown, m_cooldown_length;

        public Device(GameModule gm, ushort type) { ParentModule = gm; Type = type; }

        /// <summary>Part of the cooldown still to run, 0 when ready.</summary>
        public float CurrentCooldownPercent { get { return m_cooldown > 0.0f && m_cooldown_length > 0.0f ? m_cooldown / m_cooldown_length : 0.0f; } }
        internal bool HasResources { get { return ResourceType == DeviceResourceType.Infinite || ResourceLevel > 0.0f; } }

        private void StartCooldown(float seconds) { m_cooldown = m_cooldown_length = seconds; }
        public void ResetCooldown() { m_cooldown = 0.0f; }
        public void FillResources() { ResourceLevel = MaxResourceLevel; }

        public virtual void OnSelect() { StartCooldown(SelectCooldown); }

        public virtual void Use(float elapsed, PlayerInput input)
        {
            if (IsLocked || m_cooldown > 0.0f || !HasResources) return;
            if (!UseDevice(elapsed, input)) return;
            IsInUse = true;

            if (ResourceType == DeviceResourceType.Heat)
            {
                ResourceLevel = Math.Max(0.0f, ResourceLevel - elapsed);
                if (ResourceLevel <= 0.0f) End();
            }
            else
            {
                if (ResourceType != DeviceResourceType.Infinite) ResourceLevel = Math.Max(0.0f, ResourceLevel - 1.0f);
                StartCooldown(UseCooldown);
            }
        }

        public virtual bool UseDevice(float elapsed, PlayerInput input) { return false; }

        /// <summary>Called when the fire button is let go (or the device is put away) after a use.</summary>
        public virtual void EndUseDevice() { }

        internal void End() { IsInUse = false; EndUseDevice(); }

        internal void Update(float elapsed)
        {
            if (m_cooldown > 0.0f) m_cooldown = Math.Max(0.0f, m_cooldown - elapsed * (DisableCooldownMultiplier ? 1.0f : CooldownMultiplier));
        }
    }

    /// <summary>Devices of one usage, in the order they were added, with one selected.</summary>
    public class DeviceList
    {
        public List<Device> Devices { get; private set; }
        public event DeviceChangedDelegate OnDeviceChanged;
        private int m_selected;

        public DeviceList() { Devices = new List<Device>(); }

        public Device SelectedDevice { get { return Devices.Count > 0 ? Devices[Math.Min(m_selected, Devices.Count - 1)] : null; } }

        internal void Add(Device d) { Devices.Add(d); }

        public void Remove(int index)
        {
            if (index < 0 || index >= Devices.Count) return;
            bool was_selected = index == Math.Min(m_selected, Devices.Count - 1);
            Device d = Devices[index];
            if (d.IsInUse) d.End();
            Devices.RemoveAt(index);
            if (index < m_selected) m_selected--;
            if (m_selected >= Devices.Count) m_selected = Math.Max(0, Devices.Count - 1);
            if (was_selected && Devices.Count > 0) Select(m_selected);
        }

        public bool SelectDevice(int index)
        {
            if (index < 0 || index >= Devices.Count) return false;
            Select(index);
            return true;
        }

        public bool SelectNextDevice() { if (Devices.Count < 2) return false; Select((m_selected + 1) % Devices.Count); return true; }
        public bool SelectPreviousDevice() { if (Devices.Count < 2) return false; Select((m_selected + Devices.Count - 1) % Devices.Count); return true; }

        private void Select(int index)
        {
            Device old = SelectedDevice;
            if (old != null && old.IsInUse) old.End();
            m_selected = index;
            SelectedDevice.OnSelect();
            if (OnDeviceChanged != null) OnDeviceChanged(SelectedDevice);
        }
    }

    /// <summary>
    /// A player's devices, in lists by usage. A fires the selected bottom device while held; letting
    /// go ends its use. Devices whose resource runs out are taken away.
    /// </summary>
    public class DeviceInventory
    {
        public GameModule ParentModule { get; private set; }
        public DeviceList[] DeviceLibrary { get; private set; }
        private Player m_player;

        public DeviceInventory(GameModule gm)
        {
            ParentModule = gm;
            DeviceLibrary = new DeviceList[] { new DeviceList() };
        }

        public DeviceList GetDeviceList(DeviceUsageType usage) { return DeviceLibrary[(int)usage]; }

        public void BindPlayer(Player p)
        {
            m_player = p;
            foreach (DeviceList l in DeviceLibrary) foreach (Device d in l.Devices) d.ControllingPlayer = p;
        }

        public Device Search(ushort type)
        {
            foreach (DeviceList l in DeviceLibrary) foreach (Device d in l.Devices) if (d.Type == type) return d;
            return null;
        }

        /// <summary>The device of the type, created (by the device factory) when the inventory lacks it.</summary>
        public Device AddDevice(ushort type)
        {
            Device d = Search(type);
            if (d != null) return d;
            d = ParentModule.DeviceFactory.CreateDevice(type);
            if (d == null) return null;
            d.ControllingPlayer = m_player;
            GetDeviceList(d.Usage).Add(d);
            OnDeviceCreated(d);
            return d;
        }

        public void GiveResources(ushort type, float amount)
        {
            Device d = AddDevice(type);
            if (d != null) d.ResourceLevel = Math.Min(d.MaxResourceLevel, d.ResourceLevel + amount);
        }

        public void SetResources(ushort type, float amount)
        {
            Device d = AddDevice(type);
            if (d != null) d.ResourceLevel = Math.Min(d.MaxResourceLevel, amount);
        }

        public virtual void OnDeviceCreated(Device d) { }

        public virtual void HandleInput(PlayerInput input, float elapsed)
        {
            Device d = DeviceLibrary[0].SelectedDevice;
            if (d == null) return;
            if (input.ButtonA.IsPressed) d.Use(elapsed, input);
            else if (d.IsInUse) d.End();
        }

        public void Update(float elapsed)
        {
            foreach (DeviceList l in DeviceLibrary)
                for (int i = l.Devices.Count - 1; i >= 0; i--)
                {
                    Device d = l.Devices[i];
                    d.Update(elapsed);
                    if (!d.HasResources && !d.IsLocked) l.Remove(i);
                }
        }
    }

    /// <summary>One item of the device shop.</summary>
    public struct DeviceShopItem
    {
        public string Name;
        public string Description;
        public ushort Price;
        public ushort DeviceID;
        public float Amount;
        public bool AllowInTrial;
        public string DeviceIcon;
    }

    /// <summary>The items sold between rounds (content Data\DeviceShop).</summary>
    public class DeviceShop
    {
        public List<DeviceShopItem> SaleItems { get; private set; }
        public DeviceShop() { SaleItems = new List<DeviceShopItem>(); }
    }

    /// <summary>
    /// Reads a DeviceShop from an .xnb: an Int32 count, then per item Name (string), Description
    /// (string), Price (UInt16), DeviceID (UInt16), Amount (Single), AllowInTrial (Boolean) and
    /// DeviceIcon (string).
    /// </summary>
    public class DeviceShopReader : ContentTypeReader<DeviceShop>
    {
        protected override DeviceShop Read(ContentReader input, DeviceShop existingInstance)
        {
            DeviceShop shop = existingInstance ?? new DeviceShop();
            int count = input.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                DeviceShopItem item;
                item.Name = input.ReadString();
                item.Description = input.ReadString();
                item.Price = input.ReadUInt16();
                item.DeviceID = input.ReadUInt16();
                item.Amount = input.ReadSingle();
                item.AllowInTrial = input.ReadBoolean();
                item.DeviceIcon = input.ReadString();
                shop.SaleItems.Add(item);
            }
            return shop;
        }
    }
}

namespace DreamscapeEngine.Game.Objects.Devices.Management
{
    /// <summary>Maps device type names to type ids.</summary>
    public static class DeviceTypeLibrary
    {
        private static readonly Dictionary<string, ushort> s_types = new Dictionary<string, ushort>();

        public static void CreateLookup(string name, ushort type) { s_types[name] = type; }
        public static void DestroyLookup(string name) { s_types.Remove(name); }

        public static ushort GetType(string name)
        {
            ushort t;
            if (!s_types.TryGetValue(name, out t)) throw new ArgumentException("Unknown device type: " + name);
            return t;
        }
    }

    /// <summary>Builds the game's devices from their type ids.</summary>
    public abstract class DeviceFactoryPlugin
    {
        public abstract Device CreateDevice(GameModule gm, ushort type);
        public abstract void RegisterDeviceTypes();
        public abstract void UnRegisterDeviceTypes();
    }

    public class DeviceFactory
    {
        private readonly GameModule m_module;
        private readonly List<DeviceFactoryPlugin> m_plugins = new List<DeviceFactoryPlugin>();

        public DeviceFactory(GameModule module) { m_module = module; }

        public void AddPlugin(DeviceFactoryPlugin plugin) { m_plugins.Add(plugin); plugin.RegisterDeviceTypes(); }
        public void RemovePlugin(DeviceFactoryPlugin plugin) { if (m_plugins.Remove(plugin)) plugin.UnRegisterDeviceTypes(); }

        public Device CreateDevice(ushort type)
        {
            foreach (DeviceFactoryPlugin plugin in m_plugins)
            {
                Device d = plugin.CreateDevice(m_module, type);
                if (d != null) return d;
            }
            return null;
        }
    }
}
