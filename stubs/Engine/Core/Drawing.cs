// Stand-in for the DreamscapeEngine's drawing (the maker's own engine, not in this repository):
// cameras, the split-screen render manager and scrolling text.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DreamscapeEngine.Game;

namespace DreamscapeEngine
{
    public struct RectangleF
    {
        public float X, Y, Width, Height;
        public RectangleF(float x, float y, float width, float height) { X = x; Y = y; Width = width; Height = height; }
        public bool Contains(Vector2 p) { return p.X >= X && p.X <= X + Width && p.Y >= Y && p.Y <= Y + Height; }
        public bool Intersects(RectangleF r) { return r.X < X + Width && X < r.X + r.Width && r.Y < Y + Height && Y < r.Y + r.Height; }
    }

    /// <summary>Screen shake shared by every camera.</summary>
    public static class CameraFramework
    {
        private static float s_time, s_duration, s_x, s_y;
        public static Vector2 ShakeOffset { get; private set; }

        public static void ShakeCamera(float duration, float x, float y) { s_time = s_duration = duration; s_x = x; s_y = y; }

        internal static void Update(float elapsed)
        {
            if (s_time <= 0) { ShakeOffset = Vector2.Zero; return; }
            s_time = Math.Max(0, s_time - elapsed);
            float f = s_time / s_duration;
            ShakeOffset = new Vector2(DreamRandom.Float(-s_x, s_x) * f, DreamRandom.Float(-s_y, s_y) * f);
        }
    }
}

namespace DreamscapeEngine.Drawing
{
    /// <summary>A view of the world: ScreenClip is the world rectangle shown, Transform maps world to screen.</summary>
    public class Camera
    {
        public GameModule ParentModule { get; private set; }
        public RectangleF ScreenClip;
        public Matrix Transform = Matrix.Identity;
        public Viewport Viewport;

        public Camera(GameModule module) { ParentModule = module; }

        public virtual void UpdateCamera() { Transform = Matrix.CreateTranslation(-ScreenClip.X, -ScreenClip.Y, 0); }
    }

    /// <summary>Renders the scene once for each registered camera, side by side (one camera per local tank).</summary>
    public class SplitScreenRenderManager
    {
        public delegate void RenderSceneDelegate(Camera camera);

        private readonly GameModule m_module;
        private readonly List<Camera> m_cameras = new List<Camera>();
        public RenderSceneDelegate RenderScene;

        public SplitScreenRenderManager(GameModule module) { m_module = module; }

        public void RegisterCamera(Camera c) { if (!m_cameras.Contains(c)) m_cameras.Add(c); }
        public void UnRegisterCamera(Camera c) { m_cameras.Remove(c); }

        public void RenderScreen()
        {
            GraphicsDevice device = m_module.ParentGame.GraphicsDevice;
            Viewport full = device.Viewport;
            for (int i = 0; i < m_cameras.Count; i++)
            {
                Camera c = m_cameras[i];
                int w = full.Width / m_cameras.Count;
                c.Viewport = new Viewport(full.X + i * w, full.Y, w, full.Height);
                device.Viewport = c.Viewport;
                c.UpdateCamera();
                if (RenderScene != null) RenderScene(c);
            }
            device.Viewport = full;
        }
    }

    /// <summary>Short texts that drift and fade out (damage numbers, powerup and screen announcements).</summary>
    public class ScrollingTextModule
    {
        private class ScrollingText { public string Text; public Color Color; public Vector2 Position, Velocity; public float Scale, Duration, Time; public Texture2D Image; }

        private readonly IDreamscapeGame m_game;
        private readonly SpriteFont m_font;
        private readonly int m_capacity;
        private readonly bool m_world_space;
        private readonly List<ScrollingText> m_items = new List<ScrollingText>();
        public Vector2 ShadowOffset = new Vector2(1, 1);

        public ScrollingTextModule(IDreamscapeGame game, SpriteFont font, int capacity, bool worldSpace)
        {
            m_game = game; m_font = font; m_capacity = capacity; m_world_space = worldSpace;
        }

        public void PostText(string text, Color color, Vector2 position) { PostText(text, color, position, 1.0f, 2.0f, new Vector2(0, -20), null); }

        public void PostText(string text, Color color, Vector2 position, Texture2D image) { PostText(text, color, position, 1.0f, 2.0f, new Vector2(0, -20), image); }

        public void PostText(string text, Color color, Vector2 position, float scale, float duration, Vector2 velocity, Texture2D image)
        {
            lock (m_items)
            {
                if (m_items.Count >= m_capacity) m_items.RemoveAt(0);
                m_items.Add(new ScrollingText { Text = text, Color = color, Position = position, Scale = scale, Duration = duration, Velocity = velocity, Image = image });
            }
        }

        public void RecycleAllItems() { lock (m_items) m_items.Clear(); }

        public void Update(float elapsed)
        {
            lock (m_items)
                foreach (ScrollingText t in m_items.ToArray())
                {
                    t.Time += elapsed;
                    t.Position += t.Velocity * elapsed;
                    if (t.Time >= t.Duration) m_items.Remove(t);
                }
        }

        /// <summary>Draws into the sprite batch the caller has begun.</summary>
        public void Draw()
        {
            SpriteBatch sb = m_game.SpriteBatch;
            lock (m_items)
                foreach (ScrollingText t in m_items)
                {
                    float alpha = 1 - t.Time / t.Duration;
                    Vector2 origin = m_font.MeasureString(t.Text) * 0.5f;
                    sb.DrawString(m_font, t.Text, t.Position + ShadowOffset, Color.Black * alpha, 0, origin, t.Scale, SpriteEffects.None, 0);
                    sb.DrawString(m_font, t.Text, t.Position, t.Color * alpha, 0, origin, t.Scale, SpriteEffects.None, 0);
                    if (t.Image != null) sb.Draw(t.Image, t.Position - new Vector2(origin.X + t.Image.Width + 4, t.Image.Height * 0.5f), Color.White * alpha);
                }
        }
    }
}
