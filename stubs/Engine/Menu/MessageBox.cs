// Stand-in for the DreamscapeEngine's text elements and message boxes (the maker's own engine, not in
// this repository).
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DreamscapeEngine.Game;

namespace DreamscapeEngine.Drawing
{
    /// <summary>
    /// A line of text in which [A]-style tokens stand for pad buttons; a token is drawn with the button
    /// font, scaled by ButtonScale and vertically centred on the line.
    /// </summary>
    public class TextElement
    {
        private static readonly Regex Token = new Regex(@"\[(\w+)\]");
        private SpriteFont m_font, m_button_font;
        public Vector2 Position;
        public string Text;
        public float ButtonScale = 1.0f;

        public void Initialize(SpriteFont font, SpriteFont buttonFont)
        {
            m_font = font;
            m_button_font = buttonFont;
        }

        public void Draw(SpriteBatch sb, Color color)
        {
            if (string.IsNullOrEmpty(Text)) return;
            Vector2 pos = Position;
            foreach (string line in Text.Split('\n'))
            {
                float height = m_font.LineSpacing;
                int last = 0;
                foreach (Match m in Token.Matches(line))
                {
                    pos.X += DrawText(sb, line.Substring(last, m.Index - last), pos, color);
                    string button = m.Groups[1].Value;
                    Vector2 size = m_button_font.MeasureString(button) * ButtonScale;
                    sb.DrawString(m_button_font, button, new Vector2(pos.X, pos.Y + (height - size.Y) / 2), color, 0, Vector2.Zero, ButtonScale, SpriteEffects.None, 0);
                    pos.X += size.X;
                    last = m.Index + m.Length;
                }
                DrawText(sb, line.Substring(last), pos, color);
                pos = new Vector2(Position.X, pos.Y + height);
            }
        }

        private float DrawText(SpriteBatch sb, string text, Vector2 pos, Color color)
        {
            if (text.Length == 0) return 0;
            sb.DrawString(m_font, text, pos, color);
            return m_font.MeasureString(text).X;
        }
    }
}

namespace DreamscapeEngine
{
    public enum MessageBoxResponse { OK, Cancel, Yes, No }
    public enum MessageBoxButtonLayout { OK, Cancel, OKCancel, YesNo }
    public delegate void MessageBoxResponseDelegate(MessageBoxResponse response);

    /// <summary>
    /// One modal message at a time (later ones wait their turn), answered with A (OK/Yes) or B
    /// (Cancel/No) on the pad of the player it was shown to, or on any pad when shown to nobody.
    /// </summary>
    public static class MessageBox
    {
        private class Message
        {
            public Player Player;
            public string[] Lines;
            public MessageBoxButtonLayout Layout;
            public MessageBoxResponseDelegate Callback;
            public DreamscapeEngine.Drawing.TextElement Buttons;
        }

        private static readonly Queue<Message> s_queue = new Queue<Message>();
        private static Vector2 s_center = new Vector2(640, 360), s_size = new Vector2(560, 240), s_text_area = new Vector2(480, 190);
        private static Vector2 s_text_offset, s_button_offset = new Vector2(200, 180);
        private static Texture2D s_background;
        private static SpriteFont s_font, s_button_font;
        private static Color s_text_color = Color.White, s_button_color = Color.White;
        private static float s_button_scale = 1.0f;

        public static bool IsVisible { get { return s_queue.Count > 0; } }

        /// <summary>
        /// Sets the look of every later box: centre, background size, text area, text offset,
        /// background, font and colours of text and buttons, button font and scale, and the button
        /// line's place from the background's top-left corner.
        /// </summary>
        public static void Customize(Vector2 center, Vector2 size, Vector2 textArea, Vector2 textOffset, Texture2D background,
            SpriteFont font, Color textColor, Color buttonColor, SpriteFont buttonFont, float buttonScale, Vector2 buttonOffset)
        {
            s_center = center; s_size = size; s_text_area = textArea; s_text_offset = textOffset; s_background = background;
            s_font = font; s_text_color = textColor; s_button_color = buttonColor; s_button_font = buttonFont;
            s_button_scale = buttonScale; s_button_offset = buttonOffset;
        }

        public static void Show(Player player, string text) { Show(player, text, MessageBoxButtonLayout.OK, null); }
        public static void Show(Player player, string text, MessageBoxButtonLayout layout) { Show(player, text, layout, null); }

        public static void Show(Player player, string text, MessageBoxButtonLayout layout, MessageBoxResponseDelegate callback)
        {
            Message m = new Message { Player = player, Lines = Wrap(text), Layout = layout, Callback = callback };
            if (s_font != null)
            {
                m.Buttons = new DreamscapeEngine.Drawing.TextElement();
                m.Buttons.ButtonScale = s_button_scale;
                m.Buttons.Initialize(s_font, s_button_font ?? s_font);
                m.Buttons.Position = s_center - s_size / 2 + s_button_offset;
                m.Buttons.Text = layout == MessageBoxButtonLayout.OK ? "[A] OK" : layout == MessageBoxButtonLayout.Cancel ? "[B] Cancel"
                    : layout == MessageBoxButtonLayout.OKCancel ? "[A] OK  [B] Cancel" : "[A] Yes  [B] No";
            }
            s_queue.Enqueue(m);
        }

        /// <summary>Reads the answer to the front box; the game loop calls this once a frame after input.</summary>
        public static void Update()
        {
            if (s_queue.Count == 0) return;
            Message m = s_queue.Peek();
            for (int i = 0; i < 4; i++)
            {
                PlayerInput input = m.Player != null ? m.Player.Input : PlayerInput.Get((PlayerIndex)i);
                bool a = input.ButtonA.IsNewlyPressed, b = input.ButtonB.IsNewlyPressed;
                bool accept = a && m.Layout != MessageBoxButtonLayout.Cancel;
                bool decline = b && m.Layout != MessageBoxButtonLayout.OK;
                if (accept || decline)
                {
                    input.ButtonA.VoidLastPress();
                    input.ButtonB.VoidLastPress();
                    s_queue.Dequeue();
                    MessageBoxResponse r = m.Layout == MessageBoxButtonLayout.YesNo ? (accept ? MessageBoxResponse.Yes : MessageBoxResponse.No)
                        : accept ? MessageBoxResponse.OK : MessageBoxResponse.Cancel;
                    if (m.Callback != null) m.Callback(r);
                    return;
                }
                if (m.Player != null) return;
            }
        }

        /// <summary>Draws the front box; call inside SpriteBatch.Begin/End.</summary>
        public static void Draw(SpriteBatch sb)
        {
            if (s_queue.Count == 0 || s_font == null) return;
            Message m = s_queue.Peek();
            if (s_background != null)
                sb.Draw(s_background, new Rectangle((int)(s_center.X - s_size.X / 2), (int)(s_center.Y - s_size.Y / 2), (int)s_size.X, (int)s_size.Y), Color.White);
            Vector2 pos = s_center - s_text_area / 2 + s_text_offset;
            foreach (string line in m.Lines)
            {
                sb.DrawString(s_font, line, pos, s_text_color);
                pos.Y += s_font.LineSpacing;
            }
            if (m.Buttons != null) m.Buttons.Draw(sb, s_button_color);
        }

        /// <summary>Breaks the text into lines that fit the text area (by word).</summary>
        private static string[] Wrap(string text)
        {
            if (s_font == null) return new[] { text };
            List<string> lines = new List<string>();
            StringBuilder line = new StringBuilder();
            foreach (string word in text.Split(' '))
            {
                string tried = line.Length == 0 ? word : line + " " + word;
                if (line.Length > 0 && s_font.MeasureString(tried).X > s_text_area.X)
                {
                    lines.Add(line.ToString());
                    line.Clear().Append(word);
                }
                else line.Clear().Append(tried);
            }
            lines.Add(line.ToString());
            return lines.ToArray();
        }
    }
}
