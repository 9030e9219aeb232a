// Stand-in for the DreamscapeEngine's settings and global storage (the maker's own engine, not in this
// repository): the game's volumes and options, and the game-wide save folder.
using System.IO;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

namespace DreamscapeEngine
{
    public static class Settings
    {
        /// <summary>Options of the game; the volumes are applied to sound effects and music at once.</summary>
        public static class Game
        {
            private static float s_sound = 1.0f, s_music = 1.0f;
            public static float SoundVolume { get { return s_sound; } set { s_sound = value; SoundEffect.MasterVolume = value; } }
            public static float MusicVolume { get { return s_music; } set { s_music = value; MediaPlayer.Volume = value; } }
            public static bool ShowPlayerNames = true;
        }

        public static class Environment
        {
            /// <summary>Names the game's folder under the user's data folder.</summary>
            public static string GameName;
        }
    }

    /// <summary>The game-wide save folder.</summary>
    public static class GlobalStorageManager
    {
        public static bool CanPromptForStorage;
        /// <summary>Storage is a folder on disk here, always there.</summary>
        public static bool CanSaveData { get { return true; } }
        public static string RootPath { get { return new StorageContainer("Global").Path; } }
    }
}
