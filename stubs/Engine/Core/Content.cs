// Stand-in for the DreamscapeEngine's content management (the maker's own engine, not in this
// repository): pools of assets loaded through MonoGame's ContentManager from Content/<path>.xnb. The
// game's art is not in the repository: a missing art asset is a blank placeholder made at load time.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using DreamscapeEngine.Drawing.Sprites;
using DreamscapeEngine.Game.Level;

namespace DreamscapeEngine
{
    /// <summary>
    /// Groups of assets that are unloaded together. The game spells the same groups several ways;
    /// those names are equal members.
    /// </summary>
    public enum ResourcePool
    {
        Global, GLOBAL = Global, Global_Content = Global, Persistent = Global, System = Global, Shared = Global,
        COMMON = Global, CommonResources = Global, COMMON_FONT = Global, COMMON_TEXTURE = Global, Fonts = Global,
        Textures = Global, Graphics = Global, Sprites = Global, Effects = Global, EngineAssets = Global,
        C_STATIC_RESOURCES = Global, All = Global, NoPool = Global, Interface = Global, RP_GAME = Global,
        GAME_RESOURCES = Global, MainResources = Global, ModuleResources = Global, Client = Global, GameData = Global,
        MainMenu, Menu = MainMenu, MenuResources = MainMenu, Menu_Content = MainMenu, UIContent = MainMenu,
        Game, GameAssets = Game, GameContent = Game, InGame = Game, MissionAssets = Game, C_DYNAMIC_RESOURCES = Game,
        Entity,
        Level, LevelModule = Level, GameLevel = Level, Layouts = Level, Gamemodes = Level, StateContent = Level,
    }

    /// <summary>Loads assets through MonoGame and keeps them by pool; makes the placeholders for missing art.</summary>
    public class ResourceManager
    {
        private readonly ContentManager m_content;
        private readonly string m_root;
        private readonly Dictionary<string, object> m_cache = new Dictionary<string, object>();
        private readonly Dictionary<string, ResourcePool> m_pools = new Dictionary<string, ResourcePool>();
        private Texture2D m_blank_texture, m_glyph_texture;
        private SpriteFont m_blank_font;
        private SoundEffect m_silent_sound;

        public ResourceManager(IServiceProvider services, string root)
        {
            m_content = new ContentManager(services, root);
            m_root = root;
            GraphicsDevice device = ((IGraphicsDeviceService)services.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice;
            m_blank_texture = PlainTexture(device, new Color(96, 96, 96));
            m_glyph_texture = PlainTexture(device, Color.White);
        }

        private static Texture2D PlainTexture(GraphicsDevice device, Color color)
        {
            Texture2D t = new Texture2D(device, 32, 32);
            Color[] data = new Color[32 * 32];
            Array.Fill(data, color);
            t.SetData(data);
            return t;
        }

        public T Load<T>(ResourcePool pool, string path)
        {
            string key = path.Replace('\\', '/'), id = key + ":" + typeof(T).Name;
            lock (m_cache)
            {
                object asset;
                if (!m_cache.TryGetValue(id, out asset))
                {
                    asset = File.Exists(Path.Combine(m_root, key + ".xnb")) ? m_content.Load<T>(key) : Placeholder(typeof(T), key);
                    m_cache[id] = asset;
                    m_pools[id] = pool;
                }
                return (T)asset;
            }
        }

        /// <summary>Forgets the pool's assets; they are loaded again when next asked for.</summary>
        public void Unload(ResourcePool pool)
        {
            lock (m_cache)
                foreach (KeyValuePair<string, ResourcePool> p in new List<KeyValuePair<string, ResourcePool>>(m_pools))
                    if (p.Value == pool) { m_cache.Remove(p.Key); m_pools.Remove(p.Key); }
        }

        private object Placeholder(Type t, string path)
        {
            // A plain grey texture; the game's plain white one is white.
            if (t == typeof(Texture2D)) return path.EndsWith("white_1px") ? m_glyph_texture : m_blank_texture;
            if (t == typeof(DynamicSpriteSheet)) return new DynamicSpriteSheet(m_blank_texture);
            if (t == typeof(Mission)) return new Mission();
            if (t == typeof(SpriteFont))
            {
                if (m_blank_font == null)
                {
                    // Every glyph is the same plain box, so text measures and draws as blocks.
                    List<char> chars = new List<char>();
                    List<Rectangle> bounds = new List<Rectangle>(), crops = new List<Rectangle>();
                    List<Vector3> kerning = new List<Vector3>();
                    for (char c = ' '; c <= '~'; c++)
                    {
                        chars.Add(c);
                        bounds.Add(c == ' ' ? Rectangle.Empty : new Rectangle(0, 0, 8, 14));
                        crops.Add(new Rectangle(0, 2, 8, 14));
                        kerning.Add(new Vector3(1, 8, 1));
                    }
                    m_blank_font = new SpriteFont(m_glyph_texture, bounds, crops, chars, 18, 0, kerning, '?');
                }
                return m_blank_font;
            }
            if (t == typeof(SoundEffect))
                return m_silent_sound ?? (m_silent_sound = new SoundEffect(new byte[2205 * 2], 22050, AudioChannels.Mono));
            // A song with no stream behind it: MediaPlayer plays it as silence.
            if (t == typeof(Song)) return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(Song));
            throw new ContentLoadException("Data asset not found: " + path);
        }
    }
}
