// Stand-in for the DreamscapeEngine's players and awards (the maker's own engine, not in this
// repository): one Player per local pad, with money, score, kills, awards and settings; awards and
// settings are kept in the player's storage folder and loaded when the player's gamer signs in.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using XnaColor = Microsoft.Xna.Framework.Color;

namespace DreamscapeEngine.Game
{
    /// <summary>An award a player can unlock once.</summary>
    public class Award
    {
        internal ushort ID { get; private set; }
        public string Title { get; private set; }
        public string Description { get; private set; }
        public bool Unlocked { get; internal set; }

        public static Award Create(ushort id, string title, string description)
        {
            return new Award { ID = id, Title = title, Description = description };
        }
    }

    /// <summary>A player's colour: its name picks the tank sprites.</summary>
    public class PlayerColor
    {
        public string Name { get; private set; }
        public Color Color { get; private set; }
        public PlayerColor(string name, Color color) { Name = name; Color = color; }
    }

    /// <summary>Rumble of a player's pad for a while.</summary>
    public class RumbleManager
    {
        private readonly Player m_player;
        private float m_time_left;
        internal RumbleManager(Player player) { m_player = player; }

        /// <summary>Shakes both motors with the strength (capped at 1) for the given seconds.</summary>
        public void Rumble(float strength, float seconds)
        {
            float s = MathHelper.Clamp(strength, 0, 1);
            m_time_left = seconds;
            GamePad.SetVibration(m_player.LocalPlayerIndex, s, s);
        }

        internal void Update(float elapsed)
        {
            if (m_time_left <= 0) return;
            m_time_left -= elapsed;
            if (m_time_left <= 0) GamePad.SetVibration(m_player.LocalPlayerIndex, 0, 0);
        }
    }

    public class Player
    {
        public static readonly PlayerColor[] PlayerColors =
        {
            new PlayerColor("Red", XnaColor.Red), new PlayerColor("Blue", XnaColor.Blue), new PlayerColor("Green", XnaColor.Green),
            new PlayerColor("Yellow", XnaColor.Yellow), new PlayerColor("Orange", XnaColor.Orange), new PlayerColor("Purple", XnaColor.Purple),
            new PlayerColor("Pink", XnaColor.Pink), new PlayerColor("White", XnaColor.White),
        };

        /// <summary>The awards every player can earn, in display order; the game fills it at load.</summary>
        public static readonly List<Award> DefaultAwardList = new List<Award>();
        public static bool CanPromptForStorage;

        private const string C_AWARDS_FILE = "awards.dat";
        private const string C_SETTINGS_FILE = "settings.dat";

        private readonly GameModule ParentModule;
        public PlayerIndex LocalPlayerIndex { get; private set; }
        public PlayerInput Input { get { return PlayerInput.Get(LocalPlayerIndex); } }
        public RumbleManager RumbleManager { get; private set; }
        public PlayerColor Color = PlayerColors[0];
        /// <summary>The player's gamer in the network session, set by the session.</summary>
        public NetworkGamer NetGamer { get; set; }
        public bool IsLocal { get { return NetGamer == null || NetGamer.IsLocal; } }
        public bool HasPendingSyncRequests { get; internal set; }

        public int TotalMoney { get; private set; }
        public int TotalScore { get; private set; }
        public int RoundScore { get; private set; }
        public int RoundKills { get; private set; }
        /// <summary>Rounds this player won as the last tank standing.</summary>
        public int RoundWins;
        public bool IsLeader { get; set; }

        /// <summary>Per-player settings by index (e.g. 0: tank mode), kept in the storage folder.</summary>
        public int[] Settings { get; private set; } = new int[4];

        private readonly List<Award> m_awards = new List<Award>();
        private string m_loaded_gamertag;

        public Player(GameModule module)
        {
            ParentModule = module;
            RumbleManager = new RumbleManager(this);
        }

        public void SetPlayerIndex(PlayerIndex index) { LocalPlayerIndex = index; }

        /// <summary>The signed-in gamer of this player's pad, or null.</summary>
        public SignedInGamer LocalGamer { get { return IsLocal ? Gamer.SignedInGamers[LocalPlayerIndex] : null; } }
        /// <summary>No gamer pictures here.</summary>
        public GamerProfile Profile { get { return null; } }

        public string Name
        {
            get
            {
                if (NetGamer != null) return NetGamer.Gamertag;
                SignedInGamer g = LocalGamer;
                return g != null ? g.Gamertag : "Player " + ((int)LocalPlayerIndex + 1);
            }
        }

        /// <summary>The player's awards, one per DefaultAwardList entry and in its order.</summary>
        public List<Award> Awards
        {
            get
            {
                for (int i = m_awards.Count; i < DefaultAwardList.Count; i++)
                    m_awards.Add(Award.Create(DefaultAwardList[i].ID, DefaultAwardList[i].Title, DefaultAwardList[i].Description));
                return m_awards;
            }
        }

        /// <summary>The player's storage folder (named after the signed-in gamer), or null when not signed in.</summary>
        public StorageContainer StorageContainer
        {
            get { SignedInGamer g = LocalGamer; return g != null ? new StorageContainer(Path.Combine("Players", g.Gamertag)) : null; }
        }

        public bool CanSaveData { get { return LocalGamer != null; } }

        public void GiveMoney(int amount, bool sync) { TotalMoney += amount; }
        public void ConsumeMoney(int amount, bool sync) { TotalMoney = Math.Max(0, TotalMoney - amount); }
        public void GiveScore(int amount, bool sync) { RoundScore += amount; TotalScore += amount; }
        public void ConsumeScore(int amount, bool sync) { RoundScore -= amount; TotalScore -= amount; }
        public void GiveKill(bool sync) { RoundKills++; }
        public void ConsumeKill(bool sync) { RoundKills--; }

        /// <summary>Clears what counts for one round.</summary>
        public void ResetRoundStates() { RoundScore = 0; RoundKills = 0; }

        /// <summary>Clears money, scores, kills and leadership for a new game.</summary>
        public void ResetAllStates()
        {
            ResetRoundStates();
            TotalMoney = 0;
            TotalScore = 0;
            IsLeader = false;
        }

        public void SetPresenceMode(GamerPresenceMode mode) { }
        public void SetPresenceMode(GamerPresenceMode mode, int value) { }

        public void SetSetting(int index, int value)
        {
            Settings[index] = value;
            Save();
        }

        /// <summary>Unlocks the award with the id (once), saves it and tells the module.</summary>
        public void UnlockAward(ushort id)
        {
            Award award = Awards.Find(a => a.ID == id);
            if (award == null || award.Unlocked) return;
            award.Unlocked = true;
            Save();
            ParentModule.AwardUnlocked(this, award);
        }

        /// <summary>The position of a registered spawn point, by index wrapped over the spawn points.</summary>
        public Vector2 GetSpawnPoint(int index)
        {
            List<DreamscapeEngine.Game.Entities.Entity> points = new List<DreamscapeEngine.Game.Entities.Entity>();
            ParentModule.EntityManager.Search(typeof(DreamscapeEngine.Game.Entities.PlayerSpawnPoint), ref points);
            if (points.Count == 0) return ParentModule.GetWorldSize() * 0.5f;
            return points[((index % points.Count) + points.Count) % points.Count].Position;
        }

        internal void Update(float elapsed)
        {
            RumbleManager.Update(elapsed);
            SignedInGamer g = LocalGamer;
            if (g != null && g.Gamertag != m_loaded_gamertag)
            {
                m_loaded_gamertag = g.Gamertag;
                Load();
            }
        }

        /// <summary>Writes the unlocked award ids and the settings into the player's folder.</summary>
        private void Save()
        {
            StorageContainer c = StorageContainer;
            if (c == null) return;
            List<string> ids = new List<string>();
            foreach (Award a in Awards) if (a.Unlocked) ids.Add(a.ID.ToString());
            File.WriteAllLines(Path.Combine(c.Path, C_AWARDS_FILE), ids);
            File.WriteAllText(Path.Combine(c.Path, C_SETTINGS_FILE), string.Join(" ", Settings));
        }

        /// <summary>Reads the awards and settings saved in the player's folder.</summary>
        private void Load()
        {
            StorageContainer c = StorageContainer;
            string awards = Path.Combine(c.Path, C_AWARDS_FILE), settings = Path.Combine(c.Path, C_SETTINGS_FILE);
            if (File.Exists(awards))
                foreach (string line in File.ReadAllLines(awards))
                {
                    ushort id;
                    Award a = ushort.TryParse(line.Trim(), out id) ? Awards.Find(x => x.ID == id) : null;
                    if (a != null) a.Unlocked = true;
                }
            if (File.Exists(settings))
            {
                string[] values = File.ReadAllText(settings).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < values.Length && i < Settings.Length; i++) int.TryParse(values[i], out Settings[i]);
            }
        }
    }

    /// <summary>The module's players, in pad order for the local ones.</summary>
    public class Players : List<Player>
    {
        public Player GetPlayer(PlayerIndex index)
        {
            return Find(p => p.IsLocal && p.LocalPlayerIndex == index);
        }

        /// <summary>The player of the session gamer with the id.</summary>
        public Player GetPlayer(byte gamerId) { return Find(p => p.NetGamer != null && p.NetGamer.Id == gamerId); }

        public void SetPresenceMode(GamerPresenceMode mode) { foreach (Player p in this) p.SetPresenceMode(mode); }
        public void ResetAllStates() { foreach (Player p in this) p.ResetAllStates(); }
    }
}
