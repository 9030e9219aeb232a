// Stand-in for the DreamscapeEngine's player input (the maker's own engine, not in this repository):
// one PlayerInput per pad, read from MonoGame's GamePad; where no pad is connected, keyboard keys
// stand in for pads One and Two.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace DreamscapeEngine.Game
{
    /// <summary>The input of one pad, updated once a frame by UpdateAll.</summary>
    public class PlayerInput
    {
        /// <summary>A button with its state of this and the last frame; a voided press reads as released until let go.</summary>
        public class Button
        {
            private bool m_down, m_was_down, m_voided;
            public bool IsPressed { get { return m_down && !m_voided; } }
            public bool IsNewlyPressed { get { return m_down && !m_was_down && !m_voided; } }
            public void VoidLastPress() { if (m_down) m_voided = true; }
            internal void Update(bool down)
            {
                m_was_down = m_down;
                m_down = down;
                if (!down) m_voided = false;
            }
        }

        public class DirectionalPad
        {
            public readonly Button Up = new Button(), Down = new Button(), Left = new Button(), Right = new Button();
        }

        /// <summary>A thumb stick: its orientation (Y up), moves past half way, and its click.</summary>
        public class Stick : Button
        {
            public Vector2 StickOrientation { get; private set; }
            private Vector2 m_last;
            public bool IsNewlyMovedUp { get { return StickOrientation.Y > 0.5f && m_last.Y <= 0.5f; } }
            public bool IsNewlyMovedDown { get { return StickOrientation.Y < -0.5f && m_last.Y >= -0.5f; } }
            public bool IsNewlyMovedLeft { get { return StickOrientation.X < -0.5f && m_last.X >= -0.5f; } }
            public bool IsNewlyMovedRight { get { return StickOrientation.X > 0.5f && m_last.X <= 0.5f; } }
            internal void Update(Vector2 orientation, bool click)
            {
                m_last = StickOrientation;
                StickOrientation = orientation;
                Update(click);
            }
        }

        public class TriggerPair
        {
            internal float Left, Right;
            /// <summary>Right trigger minus left trigger, from -1 to 1.</summary>
            public float TriggerSpanValue { get { return Right - Left; } }
        }

        /// <summary>Keys standing in for one pad.</summary>
        private class KeySet
        {
            public Keys[] A, B, X, Y, Start, L, R, Up, Down, Left, Right, LeftTrigger, RightTrigger, RightStickClick;
        }

        // The direction keys push the left stick all the way (every caller that reads the d-pad also reads
        // the stick). Pad One: W/A/S/D left stick, Space or Enter = A, Escape = B, R = X, F = Y, Tab = Start,
        // Z/C = shoulders, Q/E = left/right trigger, V = right stick click.
        private static readonly KeySet KeysOne = new KeySet
        {
            Up = new[] { Keys.W }, Down = new[] { Keys.S }, Left = new[] { Keys.A }, Right = new[] { Keys.D },
            A = new[] { Keys.Space, Keys.Enter }, B = new[] { Keys.Escape }, X = new[] { Keys.R }, Y = new[] { Keys.F },
            Start = new[] { Keys.Tab }, L = new[] { Keys.Z }, R = new[] { Keys.C },
            LeftTrigger = new[] { Keys.Q }, RightTrigger = new[] { Keys.E }, RightStickClick = new[] { Keys.V },
        };

        // Pad Two: arrow keys left stick, Right Ctrl or NumPad0 = A, Right Shift or NumPad1 = B, '/' or NumPad2 = X,
        // '.' or NumPad3 = Y, Backspace or NumPad5 = Start, Insert or NumPad7 / PageUp or NumPad9 =
        // shoulders, Delete or NumPad4 / PageDown or NumPad6 = left/right trigger, End or NumPad8 = right stick click.
        private static readonly KeySet KeysTwo = new KeySet
        {
            Up = new[] { Keys.Up }, Down = new[] { Keys.Down }, Left = new[] { Keys.Left }, Right = new[] { Keys.Right },
            A = new[] { Keys.RightControl, Keys.NumPad0 }, B = new[] { Keys.RightShift, Keys.NumPad1 },
            X = new[] { Keys.OemQuestion, Keys.NumPad2 }, Y = new[] { Keys.OemPeriod, Keys.NumPad3 },
            Start = new[] { Keys.Back, Keys.NumPad5 },
            L = new[] { Keys.Insert, Keys.NumPad7 }, R = new[] { Keys.PageUp, Keys.NumPad9 },
            LeftTrigger = new[] { Keys.Delete, Keys.NumPad4 }, RightTrigger = new[] { Keys.PageDown, Keys.NumPad6 },
            RightStickClick = new[] { Keys.End, Keys.NumPad8 },
        };

        private static readonly PlayerInput[] s_inputs =
        {
            new PlayerInput(PlayerIndex.One), new PlayerInput(PlayerIndex.Two),
            new PlayerInput(PlayerIndex.Three), new PlayerInput(PlayerIndex.Four),
        };

        private readonly PlayerIndex m_index;
        public readonly Button ButtonA = new Button(), ButtonB = new Button(), ButtonX = new Button(), ButtonY = new Button();
        public readonly Button ButtonStart = new Button(), ButtonL = new Button(), ButtonR = new Button();
        public readonly DirectionalPad DPad = new DirectionalPad();
        public readonly Stick StickLeft = new Stick(), StickRight = new Stick();
        public readonly TriggerPair Triggers = new TriggerPair();
        /// <summary>True while a pad, or the keyboard set standing in for it, is there.</summary>
        internal bool IsConnected { get; private set; }

        private PlayerInput(PlayerIndex index) { m_index = index; }

        /// <summary>The input of a pad.</summary>
        internal static PlayerInput Get(PlayerIndex index) { return s_inputs[(int)index]; }

        /// <summary>Reads every pad (and the keyboard); the game loop calls this once a frame.</summary>
        /// <summary>Where the keys are read from (tests hand in their own).</summary>
        internal static Func<KeyboardState> ReadKeyboard = Keyboard.GetState;

        public static void UpdateAll()
        {
            KeyboardState keyboard = ReadKeyboard();
            foreach (PlayerInput input in s_inputs) input.Update(keyboard);
        }

        private void Update(KeyboardState keyboard)
        {
            GamePadState pad = GamePad.GetState(m_index);
            KeySet keys = m_index == PlayerIndex.One ? KeysOne : m_index == PlayerIndex.Two ? KeysTwo : null;
            if (pad.IsConnected || keys == null)
            {
                IsConnected = pad.IsConnected;
                ButtonA.Update(pad.Buttons.A == ButtonState.Pressed);
                ButtonB.Update(pad.Buttons.B == ButtonState.Pressed);
                ButtonX.Update(pad.Buttons.X == ButtonState.Pressed);
                ButtonY.Update(pad.Buttons.Y == ButtonState.Pressed);
                ButtonStart.Update(pad.Buttons.Start == ButtonState.Pressed);
                ButtonL.Update(pad.Buttons.LeftShoulder == ButtonState.Pressed);
                ButtonR.Update(pad.Buttons.RightShoulder == ButtonState.Pressed);
                DPad.Up.Update(pad.DPad.Up == ButtonState.Pressed);
                DPad.Down.Update(pad.DPad.Down == ButtonState.Pressed);
                DPad.Left.Update(pad.DPad.Left == ButtonState.Pressed);
                DPad.Right.Update(pad.DPad.Right == ButtonState.Pressed);
                StickLeft.Update(pad.ThumbSticks.Left, pad.Buttons.LeftStick == ButtonState.Pressed);
                StickRight.Update(pad.ThumbSticks.Right, pad.Buttons.RightStick == ButtonState.Pressed);
                Triggers.Left = pad.Triggers.Left;
                Triggers.Right = pad.Triggers.Right;
                return;
            }

            IsConnected = true;
            Func<Keys[], bool> down = k => Array.Exists(k, keyboard.IsKeyDown);
            ButtonA.Update(down(keys.A));
            ButtonB.Update(down(keys.B));
            ButtonX.Update(down(keys.X));
            ButtonY.Update(down(keys.Y));
            ButtonStart.Update(down(keys.Start));
            ButtonL.Update(down(keys.L));
            ButtonR.Update(down(keys.R));
            DPad.Up.Update(false);
            DPad.Down.Update(false);
            DPad.Left.Update(false);
            DPad.Right.Update(false);
            Vector2 stick = new Vector2((down(keys.Right) ? 1 : 0) - (down(keys.Left) ? 1 : 0), (down(keys.Up) ? 1 : 0) - (down(keys.Down) ? 1 : 0));
            StickLeft.Update(stick, false);
            StickRight.Update(Vector2.Zero, down(keys.RightStickClick));
            Triggers.Left = down(keys.LeftTrigger) ? 1 : 0;
            Triggers.Right = down(keys.RightTrigger) ? 1 : 0;
        }

        /// <summary>
        /// Opens the sign-in for connected pads that have no signed-in gamer yet (up to the given pane
        /// count); the Players of the module follow the signed-in gamers.
        /// </summary>
        public static void CheckForNewControllers(int maxPlayers, bool onlineOnly)
        {
            for (int i = 0; i < s_inputs.Length; i++)
            {
                if (s_inputs[i].IsConnected && Gamer.SignedInGamers[(PlayerIndex)i] == null)
                {
                    Guide.ShowSignIn(maxPlayers, onlineOnly);
                    return;
                }
            }
        }
    }
}
