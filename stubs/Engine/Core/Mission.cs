// Stand-in for the DreamscapeEngine's levels (the maker's own engine, not in this repository). Levels
// are engine scenes and are not written: every mission is an empty 1280x720 level with nothing to draw.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DreamscapeEngine.Game;

namespace DreamscapeEngine.Game.Level
{
    public class Mission
    {
        public Vector2 MissionSize { get { return Level.Layout.LayoutSize; } }
        public LevelData Level { get; private set; } = new LevelData();

        public void Load(GameModule module) { }
        public void UnLoad() { }
        public void MissionEntityCreated(Guid id) { }
    }

    public class LevelData
    {
        public LevelLayout Layout { get; private set; } = new LevelLayout();
        public ResourceManager Resources { get; set; }
    }

    public class LevelLayout
    {
        public Vector2 LayoutSize = new Vector2(1280, 720);
        public void DrawBackground(SpriteBatch sb, ResourceManager resources, RectangleF clip, bool parallax, bool sky) { }
        public void DrawForeground(SpriteBatch sb, ResourceManager resources, RectangleF clip) { }
    }
}
