// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Net, which MonoGame lacks: sessions are kept inside this process.
// A session's gamers are the local gamers signed in on this machine, a search finds only sessions this process
// hosts, and data sent to the other peers reaches none (there are none). LIVE sessions need a LIVE sign-in.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public class PacketWriter : BinaryWriter
    {
        public PacketWriter() : base(new MemoryStream()) { }
        public int Length { get { return (int)BaseStream.Length; } }
        public int Position { get { return (int)BaseStream.Position; } set { BaseStream.Position = value; } }
        /// <summary>
        /// Only the Vector3 overload of XNA's extra Write overloads is here; XNA's PacketWriter
        /// also writes Vector2, Vector4, Quaternion and Matrix values.
        /// </summary>
        public void Write(Vector3 value) { Write(value.X); Write(value.Y); Write(value.Z); }
        /// <summary>Sending empties the writer for the next packet.</summary>
        internal void Clear() { BaseStream.SetLength(0); }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader() : base(new MemoryStream()) { }
        /// <summary>
        /// Only ReadVector3 is here, while XNA's PacketReader also reads Vector2, Vector4,
        /// Quaternion and Matrix values; nothing in this stub ever fills the reader's stream.
        /// </summary>
        public Vector3 ReadVector3() { return new Vector3(ReadSingle(), ReadSingle(), ReadSingle()); }
    }

    public enum NetworkSessionType { Local, SystemLink, PlayerMatch, Ranked }
    public enum NetworkSessionState { Creating, Lobby, Playing, Ended }
    public enum NetworkSessionEndReason { ClientSignedOut, HostEndedSession, RemovedByHost, Disconnected }
    [Flags] public enum SendDataOptions { None = 0, Reliable = 1, InOrder = 2, ReliableInOrder = 3, Chat = 4 }

    public class NetworkSessionProperties
    {
        readonly int?[] values = new int?[8];
        public int Count { get { return values.Length; } }
        public int? this[int index] { get { return values[index]; } set { values[index] = value; } }
    }

    public class NetworkGamer : Gamer
    {
        bool isReady;
        internal NetworkGamer(NetworkSession session, byte id, string gamertag) { Session = session; Id = id; Gamertag = gamertag; }
        public NetworkSession Session { get; private set; }
        public byte Id { get; private set; }
        public virtual bool IsLocal { get { return false; } }
        /// <summary>
        /// Always false here, whereas XNA reports whether voice from this gamer is coming through.
        /// </summary>
        public bool IsTalking { get { return false; } }
        public bool HasLeftSession { get; internal set; }
        /// <summary>Only a local gamer may set it.</summary>
        public bool IsReady
        {
            get { return isReady; }
            set
            {
                if (!IsLocal) throw new InvalidOperationException("Only a local gamer can change its ready state.");
                isReady = value;
            }
        }
    }

    /// <summary>
    /// Unlike XNA, this local gamer has no ReceiveData or IsDataAvailable, so no packet can be read
    /// back.
    /// </summary>
    public class LocalNetworkGamer : NetworkGamer
    {
        internal LocalNetworkGamer(NetworkSession session, byte id, SignedInGamer gamer) : base(session, id, gamer.Gamertag) { SignedInGamer = gamer; }
        public SignedInGamer SignedInGamer { get; private set; }
        public override bool IsLocal { get { return true; } }

        /// <summary>Sends the packet to every remote gamer of the session; all gamers are local here, so it reaches none.</summary>
        public void SendData(PacketWriter data, SendDataOptions options) { data.Clear(); }

        /// <summary>Sends the packet to one gamer; a local recipient is on this machine already, so it reaches none.</summary>
        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient) { data.Clear(); }
    }

    public class GamerCollection<T> : ReadOnlyCollection<T> where T : NetworkGamer
    {
        internal GamerCollection(IList<T> list) : base(list) { }
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        public GamerJoinedEventArgs(NetworkGamer gamer) { Gamer = gamer; }
        public NetworkGamer Gamer { get; private set; }
    }
    public class GamerLeftEventArgs : EventArgs
    {
        public GamerLeftEventArgs(NetworkGamer gamer) { Gamer = gamer; }
        public NetworkGamer Gamer { get; private set; }
    }
    public class NetworkSessionEndedEventArgs : EventArgs
    {
        public NetworkSessionEndedEventArgs(NetworkSessionEndReason reason) { EndReason = reason; }
        public NetworkSessionEndReason EndReason { get; private set; }
    }

    public class QualityOfService
    {
        /// <summary>
        /// Always zero here; XNA measures the round trip over the network.
        /// </summary>
        public TimeSpan AverageRoundtripTime { get { return TimeSpan.Zero; } }
    }

    public class AvailableNetworkSession
    {
        internal AvailableNetworkSession(NetworkSession session) { Session = session; }
        internal NetworkSession Session { get; private set; }
        public NetworkSessionProperties SessionProperties { get { return Session.SessionProperties; } }
        public int CurrentGamerCount { get { return Session.AllGamers.Count; } }
        /// <summary>
        /// Always zero here, while XNA reports the private slots the host has left open.
        /// </summary>
        public int OpenPrivateGamerSlots { get { return 0; } }
        public int OpenPublicGamerSlots { get { return Session.MaxGamers - Session.AllGamers.Count; } }
        public QualityOfService QualityOfService { get; } = new QualityOfService();
    }

    public class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> list) : base(list) { }
        public void Dispose() { }
    }

    public class NetworkSessionJoinException : Exception
    {
        public NetworkSessionJoinException(string message) : base(message) { }
    }

    public class NetworkSession : IDisposable
    {
        /// <summary>Sessions this process hosts and that accept gamers; the only ones a search can find.</summary>
        static readonly List<NetworkSession> hosted = new List<NetworkSession>();

        readonly List<NetworkGamer> allGamers = new List<NetworkGamer>();
        readonly List<LocalNetworkGamer> localGamers = new List<LocalNetworkGamer>();
        readonly List<EventArgs> pendingEvents = new List<EventArgs>();
        byte nextId;

        NetworkSession(NetworkSessionType type, int maxLocalGamers, int maxGamers)
        {
            SessionType = type;
            MaxLocalGamers = maxLocalGamers;
            MaxGamers = maxGamers;
            SessionProperties = new NetworkSessionProperties();
            AllGamers = new GamerCollection<NetworkGamer>(allGamers);
            LocalGamers = new GamerCollection<LocalNetworkGamer>(localGamers);
            SessionState = NetworkSessionState.Lobby;
        }

        public NetworkSessionType SessionType { get; private set; }
        public NetworkSessionState SessionState { get; private set; }
        public NetworkSessionProperties SessionProperties { get; private set; }
        public int MaxGamers { get; private set; }
        internal int MaxLocalGamers { get; private set; }
        public GamerCollection<NetworkGamer> AllGamers { get; private set; }
        public GamerCollection<LocalNetworkGamer> LocalGamers { get; private set; }
        public NetworkGamer Host { get; private set; }
        public bool IsHost { get { return Host != null && Host.IsLocal; } }
        bool IsDisposed { get; set; }

        public bool IsEveryoneReady
        {
            get
            {
                foreach (NetworkGamer g in allGamers) if (!g.IsReady) return false;
                return true;
            }
        }

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<EventArgs> GameStarted;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        static void CheckCanHost(NetworkSessionType type)
        {
            if (type == NetworkSessionType.PlayerMatch || type == NetworkSessionType.Ranked)
                foreach (SignedInGamer g in SignedInGamer.SignedInGamers)
                    if (!g.IsSignedInToLive) throw new InvalidOperationException("Xbox LIVE sessions need every local gamer signed in to Xbox LIVE.");
        }

        /// <summary>Hosts a session with the signed-in local gamers (up to maxLocalGamers) in it.</summary>
        public static NetworkSession Create(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers)
        {
            // No range check is made on maxLocalGamers or maxGamers here, while XNA rejects values
            // outside 1 to 4 and 2 to 31 with ArgumentOutOfRangeException.
            CheckCanHost(sessionType);
            if (SignedInGamer.SignedInGamers.Count == 0) throw new InvalidOperationException("No gamer is signed in.");
            NetworkSession session = new NetworkSession(sessionType, maxLocalGamers, maxGamers);
            foreach (SignedInGamer g in SignedInGamer.SignedInGamers)
                if (session.localGamers.Count < maxLocalGamers && session.allGamers.Count < maxGamers)
                    session.AddLocalGamer(g);
            session.Host = session.allGamers[0];
            if (sessionType != NetworkSessionType.Local) lock (hosted) hosted.Add(session);
            return session;
        }

        /// <summary>Finds the sessions of the type that this process hosts and that have room for the local gamers.</summary>
        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType, int maxLocalGamers, NetworkSessionProperties searchProperties)
        {
            if (sessionType == NetworkSessionType.Local) throw new ArgumentException("Local sessions cannot be searched for.");
            CheckCanHost(sessionType);
            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
            NetworkSession[] sessions;
            lock (hosted) sessions = hosted.ToArray();
            foreach (NetworkSession s in sessions)
            {
                if (s.SessionType != sessionType || s.SessionState != NetworkSessionState.Lobby) continue;
                if (s.MaxGamers - s.allGamers.Count < maxLocalGamers) continue;
                bool match = true;
                if (searchProperties != null)
                    for (int i = 0; i < searchProperties.Count; i++)
                        if (searchProperties[i] != null && searchProperties[i] != s.SessionProperties[i]) match = false;
                if (match) found.Add(new AvailableNetworkSession(s));
            }
            return new AvailableNetworkSessionCollection(found);
        }

        /// <summary>The search is quick here, so it completes (and calls back) before BeginFind returns.</summary>
        public static IAsyncResult BeginFind(NetworkSessionType sessionType, int maxLocalGamers, NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            FindResult r = new FindResult(asyncState);
            try { r.Result = Find(sessionType, maxLocalGamers, searchProperties); } catch (Exception e) { r.Error = e; }
            if (callback != null) callback(r);
            return r;
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            FindResult r = (FindResult)result;
            if (r.Error != null) throw r.Error;
            return r.Result;
        }

        /// <summary>Joins a found session: this machine's signed-in gamers not yet in it are added.</summary>
        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            NetworkSession s = availableSession.Session;
            if (s.IsDisposed || s.SessionState == NetworkSessionState.Ended) throw new NetworkSessionJoinException("The session no longer exists.");
            foreach (SignedInGamer g in SignedInGamer.SignedInGamers)
                if (s.FindLocalGamer(g) == null && s.allGamers.Count < s.MaxGamers && s.localGamers.Count < s.MaxLocalGamers) s.AddLocalGamer(g);
            return s;
        }

        /// <summary>No invitation reaches this machine (invitations come over Xbox LIVE).</summary>
        public static NetworkSession JoinInvited(int maxLocalGamers)
        {
            throw new NetworkSessionJoinException("There is no invitation to accept.");
        }

        LocalNetworkGamer FindLocalGamer(SignedInGamer g)
        {
            foreach (LocalNetworkGamer l in localGamers) if (l.SignedInGamer == g) return l;
            return null;
        }

        /// <summary>Adds another signed-in gamer of this machine; GamerJoined is raised on the next Update.</summary>
        public void AddLocalGamer(SignedInGamer gamer)
        {
            if (FindLocalGamer(gamer) != null) return;
            if (allGamers.Count >= MaxGamers || localGamers.Count >= MaxLocalGamers) throw new InvalidOperationException("The session is full.");
            LocalNetworkGamer l = new LocalNetworkGamer(this, nextId++, gamer);
            localGamers.Add(l);
            allGamers.Add(l);
            lock (pendingEvents) pendingEvents.Add(new GamerJoinedEventArgs(l));
        }

        public void StartGame()
        {
            // Any member may start the game here, while XNA lets only the host call StartGame.
            if (SessionState != NetworkSessionState.Lobby) throw new InvalidOperationException("The game can only start from the lobby.");
            SessionState = NetworkSessionState.Playing;
            lock (pendingEvents) pendingEvents.Add(EventArgs.Empty);
        }

        /// <summary>Raises the session's events in order; gamers who signed out leave, and the session ends when its host leaves.</summary>
        public void Update()
        {
            if (IsDisposed || SessionState == NetworkSessionState.Ended) return;
            for (int i = localGamers.Count - 1; i >= 0; i--)
            {
                LocalNetworkGamer l = localGamers[i];
                bool signedIn = false;
                foreach (SignedInGamer g in SignedInGamer.SignedInGamers) if (g == l.SignedInGamer) signedIn = true;
                if (signedIn) continue;
                localGamers.RemoveAt(i);
                allGamers.Remove(l);
                l.HasLeftSession = true;
                lock (pendingEvents) pendingEvents.Add(new GamerLeftEventArgs(l));
                if (l == Host)
                {
                    SessionState = NetworkSessionState.Ended;
                    lock (hosted) hosted.Remove(this);
                    lock (pendingEvents) pendingEvents.Add(new NetworkSessionEndedEventArgs(NetworkSessionEndReason.ClientSignedOut));
                }
            }
            EventArgs[] events;
            lock (pendingEvents)
            {
                events = pendingEvents.ToArray();
                pendingEvents.Clear();
            }
            foreach (EventArgs e in events)
            {
                if (e is GamerJoinedEventArgs j) GamerJoined?.Invoke(this, j);
                else if (e is GamerLeftEventArgs gl) GamerLeft?.Invoke(this, gl);
                else if (e is NetworkSessionEndedEventArgs se) SessionEnded?.Invoke(this, se);
                else GameStarted?.Invoke(this, EventArgs.Empty);
                if (IsDisposed) break;
            }
        }

        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            lock (hosted) hosted.Remove(this);
            SessionState = NetworkSessionState.Ended;
            foreach (NetworkGamer g in allGamers) g.HasLeftSession = true;
            lock (pendingEvents) pendingEvents.Clear();
        }

        class FindResult : IAsyncResult
        {
            readonly System.Threading.ManualResetEvent done = new System.Threading.ManualResetEvent(true);
            public FindResult(object state) { AsyncState = state; }
            public AvailableNetworkSessionCollection Result;
            public Exception Error;
            public object AsyncState { get; private set; }
            public System.Threading.WaitHandle AsyncWaitHandle { get { return done; } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
    }
}
