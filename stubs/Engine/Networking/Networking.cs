// Stand-in for the DreamscapeEngine's networking (the maker's own engine, not in this repository): sessions,
// messages, network shadows and game events, over the in-process XNA Net stand-in.
using System;
using System.Collections.Generic;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Networking.Messaging;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace DreamscapeEngine.Networking
{
    /// <summary>An object whose state is written to its shadows on the other machines (matched by shadow id).</summary>
    public interface INetworkShadowSyncObject
    {
        ushort NetworkShadowID { get; }
        void SetNetworkShadowID(ushort id);
        bool RequiresNetworkSync { get; }
        bool IsSyncImportant { get; }
        void WriteNetworkSync(PacketWriter writer);
        void ReadNetworkSync(PacketReader reader);
        void ReadNetworkMessage(PacketReader reader);
    }

    /// <summary>Packs values into fewer bytes for sending.</summary>
    public static class Compression
    {
        /// <summary>Each coordinate is rounded to a whole unit and kept in 16 bits (-32768..32767).</summary>
        public static uint Pack(Vector2 value)
        {
            short x = (short)MathHelper.Clamp((float)Math.Round(value.X), short.MinValue, short.MaxValue);
            short y = (short)MathHelper.Clamp((float)Math.Round(value.Y), short.MinValue, short.MaxValue);
            return (uint)(ushort)x | ((uint)(ushort)y << 16);
        }

        public static Vector2 UnPackVector2(uint value)
        {
            return new Vector2((short)(ushort)(value & 0xFFFF), (short)(ushort)(value >> 16));
        }

        /// <summary>The angle, wrapped to one turn, in 256 steps.</summary>
        public static byte PackRotation(float rotation)
        {
            float turn = rotation / MathHelper.TwoPi;
            turn -= (float)Math.Floor(turn);
            return (byte)((int)Math.Round(turn * 256) & 0xFF);
        }

        public static float UnPackRotation(byte value)
        {
            return MathHelper.WrapAngle(value * MathHelper.TwoPi / 256f);
        }
    }

    /// <summary>Local sync objects (sent each frame they require it) and shadows (fed by other machines), by shadow id.
    /// Missions register theirs from their loader thread, so the lists are locked.</summary>
    public class ShadowManager
    {
        readonly List<INetworkShadowSyncObject> localObjects = new List<INetworkShadowSyncObject>();
        readonly Dictionary<ushort, INetworkShadowSyncObject> shadows = new Dictionary<ushort, INetworkShadowSyncObject>();

        public void RegisterLocalSyncObject(INetworkShadowSyncObject obj) { lock (localObjects) if (!localObjects.Contains(obj)) localObjects.Add(obj); }
        public void UnRegisterLocalSyncObject(INetworkShadowSyncObject obj) { lock (localObjects) localObjects.Remove(obj); }
        public void RegisterShadow(INetworkShadowSyncObject obj) { lock (shadows) shadows[obj.NetworkShadowID] = obj; }

        public void UnRegisterShadow(INetworkShadowSyncObject obj)
        {
            INetworkShadowSyncObject registered;
            lock (shadows)
                if (shadows.TryGetValue(obj.NetworkShadowID, out registered) && registered == obj) shadows.Remove(obj.NetworkShadowID);
        }

        public void Clean()
        {
            lock (localObjects) localObjects.Clear();
            lock (shadows) shadows.Clear();
        }

        internal INetworkShadowSyncObject[] LocalObjects { get { lock (localObjects) return localObjects.ToArray(); } }
    }

    /// <summary>Requests for entities made by clients to the host; this machine makes none while it hosts.</summary>
    public class EntityRequestManager
    {
        public bool AreRequestsPending { get { return false; } }
    }

    /// <summary>Hosts, joins and leaves sessions for the module, and ties session gamers to the module's players.</summary>
    public class NetworkManager
    {
        public delegate void NetworkEventDelegate();

        readonly GameModule module;

        public NetworkManager(GameModule module)
        {
            this.module = module;
            MessageManager = new MessageManager(this);
            EntityRequestManager = new EntityRequestManager();
        }

        public MessageManager MessageManager { get; private set; }
        public EntityRequestManager EntityRequestManager { get; private set; }
        public NetworkSession ActiveSession { get; private set; }

        /// <summary>This machine is the authority when it hosts the session, or has none.</summary>
        public bool IsServer { get { return ActiveSession == null || ActiveSession.IsHost; } }

        /// <summary>Entity syncs to a gamer are sent at once, so none are ever queued.</summary>
        public bool IsSendingEntitySyncs { get { return false; } }

        public event NetworkEventDelegate OnGameStarted;

        public void CreateSinglePlayerGame(int maxLocalGamers, int maxGamers) { Create(NetworkSessionType.Local, maxLocalGamers, maxGamers); }
        public void CreateSystemLinkGame(int maxLocalGamers, int maxGamers) { Create(NetworkSessionType.SystemLink, maxLocalGamers, maxGamers); }
        public void CreatePlayerMatchGame(int maxLocalGamers, int maxGamers) { Create(NetworkSessionType.PlayerMatch, maxLocalGamers, maxGamers); }

        void Create(NetworkSessionType type, int maxLocalGamers, int maxGamers)
        {
            LeaveGame();
            Attach(NetworkSession.Create(type, maxLocalGamers, maxGamers));
        }

        /// <summary>Joins the found session; the callback runs when the attempt ends, with ActiveSession null on failure.</summary>
        public void JoinSession(AvailableNetworkSession session, NetworkEventDelegate callback)
        {
            LeaveGame();
            try { Attach(NetworkSession.Join(session)); }
            catch (NetworkSessionJoinException) { }
            if (callback != null) callback();
        }

        public void JoinInvitedSession(int maxLocalGamers)
        {
            LeaveGame();
            try { Attach(NetworkSession.JoinInvited(maxLocalGamers)); }
            catch (NetworkSessionJoinException) { }
        }

        public void LeaveGame()
        {
            NetworkSession session = ActiveSession;
            if (session == null) return;
            ActiveSession = null;
            module.HasConnectionBeenAccepted = false;
            foreach (Player p in module.Players) if (p.NetGamer != null && p.NetGamer.Session == session) p.NetGamer = null;
            session.Dispose();
        }

        void Attach(NetworkSession session)
        {
            session.GamerJoined += Session_GamerJoined;
            session.GamerLeft += Session_GamerLeft;
            session.GameStarted += delegate { if (OnGameStarted != null) OnGameStarted(); };
            session.SessionEnded += delegate(object s, NetworkSessionEndedEventArgs e) { module.CurrentNetworkSessionEnded(e.EndReason); };
            // The local gamers are tied to their players at once, so tanks made before the next update know their gamer.
            foreach (LocalNetworkGamer g in session.LocalGamers) Bind(g);
            ActiveSession = session;
        }

        Player Bind(LocalNetworkGamer gamer)
        {
            Player p = module.Players.GetPlayer(gamer.SignedInGamer.PlayerIndex);
            if (p != null) p.NetGamer = gamer;
            return p;
        }

        void Session_GamerJoined(object sender, GamerJoinedEventArgs e)
        {
            LocalNetworkGamer local = e.Gamer as LocalNetworkGamer;
            if (local == null)
            {
                module.HandleInitialDataSyncRequest(e.Gamer, false);
                return;
            }
            Player p = Bind(local);
            if (p != null) module.RegisterNewPlayer(p, true);
        }

        void Session_GamerLeft(object sender, GamerLeftEventArgs e)
        {
            foreach (Player p in module.Players)
                if (p.NetGamer == e.Gamer)
                {
                    p.NetGamer = null;
                    module.UnRegisterPlayer(p);
                    break;
                }
        }

        /// <summary>Sends the entity's full state to one gamer.</summary>
        public void SyncEntityToGamer(Entity entity, NetworkGamer gamer)
        {
            if (ActiveSession == null || gamer.IsLocal) return;
            entity.ForceFullSync();
            PacketWriter writer = MessageManager.BeginShadowMessage(entity.ID);
            entity.WriteNetworkSync(writer);
            MessageManager.SendShadowMessage(gamer, SendDataOptions.Reliable);
        }

        /// <summary>Call once a frame: the session's events, the connection handshake, gamers who signed in, and the syncs of local objects.</summary>
        public void Update()
        {
            NetworkSession session = ActiveSession;
            if (session == null) return;
            session.Update();
            if (ActiveSession != session || session.SessionState == NetworkSessionState.Ended) return;

            if (!module.HasConnectionBeenAccepted)
            {
                module.HasConnectionBeenAccepted = true;
                module.AcceptConnection();
            }

            if (module.CanAddGamers && session.SessionState == NetworkSessionState.Lobby)
                foreach (Microsoft.Xna.Framework.GamerServices.SignedInGamer g in Microsoft.Xna.Framework.GamerServices.SignedInGamer.SignedInGamers)
                    if (session.AllGamers.Count < session.MaxGamers && session.LocalGamers.Count < session.MaxLocalGamers
                        && module.Players.GetPlayer(g.PlayerIndex) != null)
                        session.AddLocalGamer(g);

            foreach (INetworkShadowSyncObject obj in module.ShadowManager.LocalObjects)
                if (obj.RequiresNetworkSync)
                {
                    PacketWriter writer = MessageManager.BeginShadowMessage(obj.NetworkShadowID);
                    obj.WriteNetworkSync(writer);
                    MessageManager.SendShadowMessage(null, obj.IsSyncImportant ? SendDataOptions.Reliable : SendDataOptions.None);
                }
        }
    }
}

namespace DreamscapeEngine.Networking.Messaging
{
    /// <summary>A message with an id; Write and Read carry its fields in the same order.</summary>
    public abstract class NetworkMessage
    {
        protected NetworkMessage(ushort messageID) { MessageID = messageID; }
        public ushort MessageID { get; private set; }
        public abstract void Write(PacketWriter writer);
        public abstract void Read(PacketReader reader);
    }

    /// <summary>Handles the incoming messages with its id.</summary>
    public abstract class NetworkMessageHandler
    {
        protected NetworkMessageHandler(ushort messageID) { MessageID = messageID; }
        public ushort MessageID { get; private set; }
        public abstract void HandleIncomingMessage(PacketReader reader);
    }

    /// <summary>Sends messages, shadow messages and game events to the other machines of the session.</summary>
    public class MessageManager
    {
        /// <summary>Packet kinds, the first byte of every packet.</summary>
        internal enum PacketKind : byte { Message, Shadow, GameEvent }

        readonly NetworkManager manager;
        readonly Dictionary<ushort, NetworkMessageHandler> handlers = new Dictionary<ushort, NetworkMessageHandler>();
        readonly PacketWriter writer = new PacketWriter();

        internal MessageManager(NetworkManager manager) { this.manager = manager; }

        public void AddMessageHandler(NetworkMessageHandler handler) { handlers[handler.MessageID] = handler; }

        PacketWriter Begin(PacketKind kind, ushort id)
        {
            writer.Clear();
            writer.Write((byte)kind);
            writer.Write(id);
            return writer;
        }

        /// <summary>Sends from the local gamer to every other gamer of the session (no gamer, to all).</summary>
        void Send(LocalNetworkGamer sender, NetworkGamer recipient, SendDataOptions options)
        {
            NetworkSession session = manager.ActiveSession;
            if (sender == null && session != null && session.LocalGamers.Count > 0) sender = session.LocalGamers[0];
            if (sender == null || sender.HasLeftSession) return;
            if (recipient == null) sender.SendData(writer, options);
            else sender.SendData(writer, options, recipient);
        }

        public void SendMessageToAllClients(LocalNetworkGamer sender, NetworkMessage message, SendDataOptions options)
        {
            message.Write(Begin(PacketKind.Message, message.MessageID));
            Send(sender, null, options);
        }

        public void SendMessageToClient(LocalNetworkGamer sender, NetworkMessage message, NetworkGamer recipient, SendDataOptions options)
        {
            message.Write(Begin(PacketKind.Message, message.MessageID));
            Send(sender, recipient, options);
        }

        /// <summary>Starts a message to the shadows of the object with this id; write its fields, then SendShadowMessage.</summary>
        public PacketWriter BeginShadowMessage(ushort shadowID) { return Begin(PacketKind.Shadow, shadowID); }

        public void SendShadowMessage() { Send(null, null, SendDataOptions.Reliable); }

        internal void SendShadowMessage(NetworkGamer recipient, SendDataOptions options) { Send(null, recipient, options); }

        /// <summary>Sends the entity's whole state to its shadows now.</summary>
        public void ForceSyncNow(Entity entity)
        {
            entity.ForceFullSync();
            entity.WriteNetworkSync(BeginShadowMessage(entity.ID));
            Send(null, null, SendDataOptions.Reliable);
        }

        internal void SendGameEvent(ushort eventID)
        {
            Begin(PacketKind.GameEvent, eventID);
            Send(null, null, SendDataOptions.ReliableInOrder);
        }
    }
}

namespace DreamscapeEngine.Game
{
    using DreamscapeEngine.Networking;

    public abstract partial class GameModule
    {
        NetworkManager networkManager;
        ShadowManager shadowManager;

        public NetworkManager NetworkManager { get { return networkManager ?? (networkManager = new NetworkManager(this)); } }
        public ShadowManager ShadowManager { get { return shadowManager ?? (shadowManager = new ShadowManager()); } }

        /// <summary>Whether signed-in gamers are added to the session's lobby.</summary>
        public virtual bool CanAddGamers { get { return true; } }

        /// <summary>True once this machine's connection to the session is accepted.</summary>
        public bool HasConnectionBeenAccepted { get; internal set; }

        internal void AcceptConnection() { ConnectionAccepted(); }

        /// <summary>Runs once the session accepts this machine (the host's own session at once).</summary>
        protected virtual void ConnectionAccepted() { }

        /// <summary>The session ended while this machine was in it (not by leaving it).</summary>
        public virtual void CurrentNetworkSessionEnded(NetworkSessionEndReason reason) { }

        /// <summary>A gamer on another machine joined and needs this machine's state.</summary>
        public virtual void HandleInitialDataSyncRequest(NetworkGamer gamer, bool isResponse) { }

        /// <summary>A gamer of the session has a player now.</summary>
        public virtual void RegisterNewPlayer(Player p, bool syncEntities) { }

        /// <summary>A gamer left the session.</summary>
        public virtual void UnRegisterPlayer(Player p) { }

        /// <summary>A game event arrived (the sender's own events included).</summary>
        public virtual void HandleGameEvent(ushort eventID) { }

        /// <summary>Sends a game event to every machine of the session, this one included.</summary>
        public void SendGameEvent(ushort eventID)
        {
            NetworkManager.MessageManager.SendGameEvent(eventID);
            HandleGameEvent(eventID);
        }

        /// <summary>A network entity of the mission was created.</summary>
        public virtual void MissionEntityCreated(Guid guid) { }
    }
}
