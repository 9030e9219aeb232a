/*
 * Shows the score sign between rounds and, after the last round, the final podium. Reset takes a
 * copy of the module's players and sorts it by total score, then round kills. It marks the top
 * player as leader unless their score is zero, sets presence for local players, and drops the sign
 * in by animating ScoreboardOffsetY. The animator writes that value back through Animate, and Draw
 * reads it each frame as the sign's vertical position. On the final round, Reset also schedules a
 * swap six seconds later that lifts the sign off screen, switches ShowLeaderBoard on and drops the
 * podium in.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using DreamscapeEngine;
using DreamscapeEngine.Animation;
using DreamscapeEngine.Game;

namespace BattleHavoc.Game
{
    internal class ScoreBoard : IAnimatable
    {
        private BattleHavocModule ParentModule;
        private Texture2D PlayerSwatchTexture;
        private Texture2D ScoreboardTexture;
        private SpriteFont ScoreboardFont;
        private SpriteFont ScoreboardFontSmall;
        /// <summary>
        /// Sorted copy taken in Reset; Draw depends on its order, with index 0 as the top player.
        /// </summary>
        private List<Player> Players = new List<Player>();
        /// <summary>
        /// Chooses which board Draw renders; only the final-round animation callback sets it to
        /// true.
        /// </summary>
        private bool ShowLeaderBoard = false;
        private Texture2D LeaderBoardTexture;
        private Texture2D BaseTankTexture;
        private Texture2D PaintTankTexture;
        private Texture2D HighlightsTankTexture;
        private SoundEffect SignSwapSoundEffect;
        private SoundEffectInstance SignSwapSoundEffectInstance;

        /// <summary>
        /// Y position of the sign's top edge; negative values hide part of it above the screen,
        /// e.g. -50 shows all but the top 50 pixels.
        /// </summary>
        public float ScoreboardOffsetY = 0;

        // BEGIN ANIMATABLE INTERFACE IMPLEMENTATION _________________

        private string[] m_animatable_fields = new string[] { "ScoreboardOffsetY" };
        public string[] AnimatableFields { get { return m_animatable_fields; } }

        public void Animate(string property, float value)
        {
            // Only ScoreboardOffsetY can be animated; any other name, or any other value type,
            // throws.
            if (property == m_animatable_fields[0]) ScoreboardOffsetY = value;
            else throw new NotImplementedException("This property has not been implemented for animation!");
        }

        public void Animate(string property, Vector2 value)
        {
            throw new NotImplementedException("This property has not been implemented for animation!");
        }

        public void Animate(string property, Vector3 value)
        {
            throw new NotImplementedException("This property has not been implemented for animation!");
        }

        public void Animate(string property, Vector4 value)
        {
            throw new NotImplementedException("This property has not been implemented for animation!");
        }

        // END ANIMATABLE INTERFACE IMPLEMENTATION ___________________


        private string RoundString;

        // CUSTOM CURVES
        Curve BounceInCurve;

        public ScoreBoard(BattleHavocModule module)
        {
            ParentModule = module;

            SignSwapSoundEffect = module.Content.Load<SoundEffect>(ResourcePool.Global, @"Sounds\Objects\sign_swap");

            PlayerSwatchTexture = module.Content.Load<Texture2D>(ResourcePool.Global, @"Textures\Interface\Menu\player_color");
            ScoreboardTexture = module.Content.Load<Texture2D>(ResourcePool.Global, @"Textures\Interface\ScoreBoard\background");
            ScoreboardFont = module.Content.Load<SpriteFont>(ResourcePool.System, @"Fonts\Bionic_18");
            ScoreboardFontSmall = module.Content.Load<SpriteFont>(ResourcePool.System, @"Fonts\Bionic_14");
            LeaderBoardTexture = module.Content.Load<Texture2D>(ResourcePool.Global, @"Textures\Interface\ScoreBoard\winnerboard_background");
            BaseTankTexture = module.Content.Load<Texture2D>(ResourcePool.Global, @"Textures\Interface\ScoreBoard\tank_base");
            PaintTankTexture = module.Content.Load<Texture2D>(ResourcePool.Global, @"Textures\Interface\ScoreBoard\tank_color");
            HighlightsTankTexture = module.Content.Load<Texture2D>(ResourcePool.Global, @"Textures\Interface\ScoreBoard\tank_highlights");

            BounceInCurve = module.Content.Load<Curve>(ResourcePool.System, @"Curves\bounce_in");
        }

        public void Reset()
        {
            ShowLeaderBoard = false;
            // Reset the players to their current standing.
            Players.Clear();
            // A copy is used so that sorting does not reorder the module's own player list.
            Players.AddRange(ParentModule.Players);
            Players.Sort(SortPlayersOnScore);

            for (int i = 0; i < Players.Count; i++)
            {
                // Only the first player after sorting can be leader, and not with a total of zero,
                // so a fresh match has no leader.
                Players[i].IsLeader = ((i == 0) && (Players[i].TotalScore != 0));

                // Presence is set only for players on this machine.
                if (Players[i].IsLocal)
                {
                    if (ShowLeaderBoard)
                    {
                        if (Players[i].IsLeader) Players[i].SetPresenceMode(GamerPresenceMode.TankWithTotalScoreALeader, (int)Players[i].TotalScore);
                        else Players[i].SetPresenceMode(GamerPresenceMode.TankWithTotalScore, (int)Players[i].TotalScore);
                    }
                    else
                    {
                        if (Players[i].IsLeader) Players[i].SetPresenceMode(GamerPresenceMode.TankWithPendingScoreALeader, (int)Players[i].TotalScore);
                        else Players[i].SetPresenceMode(GamerPresenceMode.TankWithPendingScore, (int)Players[i].TotalScore);

                    }
                }
            }

            // On the final round, the caption becomes fixed text and the podium swap is scheduled.
            if (ParentModule.CurrentRound == ParentModule.MaxRounds)
            {
                RoundString = String.Format("Final Score", Players[0].Name);

                // Schedule the leaderboard animation
                ParentModule.TaskScheduler.ScheduleTask(6.0f, delegate {
                    PlaySignSound();
                    // Raises the sign to 20 pixels beyond its own height, e.g. a 300-pixel texture
                    // goes to -320. The completion delegate then switches boards, places the
                    // podium fully above the screen and drops it to -50 the same way Reset drops
                    // the sign.
                    ParentModule.Animator.Animate(this, "ScoreboardOffsetY", ScoreboardOffsetY, -20 - ScoreboardTexture.Height, 
                        0.5f, delegate { 
                            ShowLeaderBoard = true;
                            ScoreboardOffsetY = -ScoreboardTexture.Height;

                            ParentModule.Animator.Animate(this, "ScoreboardOffsetY", ScoreboardOffsetY, -50, 0.5f, null, BounceInCurve);
                            ParentModule.EndMatchSoundEffect.Play(); 
                        }, BounceInCurve);
                });
            }
            else RoundString = String.Format("Round {0} of {1}", ParentModule.CurrentRound, ParentModule.MaxRounds);

            // Starts fully above the screen and drops to -50 over half a second along the bounce
            // curve; on the final round this runs now and the scheduled swap follows six seconds
            // later.
            ScoreboardOffsetY = -ScoreboardTexture.Height;
            ParentModule.Animator.Animate(this, "ScoreboardOffsetY", ScoreboardOffsetY, -50, 0.5f, null, BounceInCurve);
            PlaySignSound();
        }

        /// <summary>
        /// Orders players by total score, highest first, then by round kills; e.g. totals 5, 5, 8
        /// with kills 1, 3, 0 sort as the 8, then the 5 with 3 kills, then the 5 with 1 kill.
        /// </summary>
        private int SortPlayersOnScore(Player p1, Player p2)
        {
            if (p2.TotalScore != p1.TotalScore) return p2.TotalScore.CompareTo(p1.TotalScore);
            else return p2.RoundKills.CompareTo(p1.RoundKills);
        }

        public void Draw()
        {
            Vector2 rowPosition;
            Vector2 position;

            if (ShowLeaderBoard)
            {
                // Uses the same horizontal anchor as the score sign; only Y is animated.
                position = new Vector2(277, ScoreboardOffsetY);
                ParentModule.SpriteBatch.Draw(LeaderBoardTexture, position, Color.White);

                // The podium slots are drawn third, second, then first, each only if that many
                // players exist, at 55%, 75% and full scale.
                if (Players.Count > 2)
                {
                    rowPosition = new Vector2(position.X + 556, position.Y + 234);

                    ParentModule.SpriteBatch.Draw(BaseTankTexture, rowPosition, null, Color.White, 0, Vector2.Zero, 0.55f, SpriteEffects.None, 1);
                    ParentModule.SpriteBatch.Draw(PaintTankTexture, rowPosition, null, Players[2].Color.Color, 0, Vector2.Zero, 0.55f, SpriteEffects.None, 1);
                    ParentModule.SpriteBatch.Draw(HighlightsTankTexture, rowPosition, null, Color.White, 0, Vector2.Zero, 0.55f, SpriteEffects.None, 1);
                    // Each name is centred on a fixed point by subtracting half of its measured
                    // size.
                    ParentModule.SpriteBatch.DrawString(ScoreboardFontSmall, Players[2].Name, position + new Vector2(589, 480) - ScoreboardFontSmall.MeasureString(Players[2].Name) / 2, Color.Black);
                }

                if (Players.Count > 1)
                {
                    rowPosition = new Vector2(position.X + 125, position.Y + 192);

                    ParentModule.SpriteBatch.Draw(BaseTankTexture, rowPosition, null, Color.White, 0, Vector2.Zero, 0.75f, SpriteEffects.None, 1);
                    ParentModule.SpriteBatch.Draw(PaintTankTexture, rowPosition, null, Players[1].Color.Color, 0, Vector2.Zero, 0.75f, SpriteEffects.None, 1);
                    ParentModule.SpriteBatch.Draw(HighlightsTankTexture, rowPosition, null, Color.White, 0, Vector2.Zero, 0.75f, SpriteEffects.None, 1);
                    ParentModule.SpriteBatch.DrawString(ScoreboardFontSmall, Players[1].Name, position + new Vector2(144, 480) - ScoreboardFontSmall.MeasureString(Players[1].Name) / 2, Color.Black);
                }

                if (Players.Count > 0)
                {
                    rowPosition = new Vector2(position.X + 318, position.Y + 178);

                    ParentModule.SpriteBatch.Draw(BaseTankTexture, rowPosition, null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
                    ParentModule.SpriteBatch.Draw(PaintTankTexture, rowPosition, null, Players[0].Color.Color, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
                    ParentModule.SpriteBatch.Draw(HighlightsTankTexture, rowPosition, null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
                    ParentModule.SpriteBatch.DrawString(ScoreboardFont, Players[0].Name, position + new Vector2(366, 528) - ScoreboardFont.MeasureString(Players[0].Name) / 2, Color.Black);
                }

                ParentModule.SpriteBatch.DrawString(ScoreboardFont, "Final Results", position + new Vector2(366, 132) - ScoreboardFont.MeasureString("Final Results") / 2, Color.Black);
            }
            else
            {
                position = new Vector2(277, ScoreboardOffsetY);
                ParentModule.SpriteBatch.Draw(ScoreboardTexture, position, Color.White);
                ParentModule.SpriteBatch.DrawString(ScoreboardFont, RoundString, position + new Vector2(366, 183) - ScoreboardFont.MeasureString(RoundString) / 2, Color.Black);

                // Moves to the first row. Each player then takes a 31-pixel row with swatch,
                // gamertag, round score, total score and round kills at fixed column offsets.
                position.X += 55;
                position.Y += 257;

                foreach (Player p in Players)
                {
                    rowPosition = position;
                    ParentModule.SpriteBatch.Draw(PlayerSwatchTexture, rowPosition, null, p.Color.Color, 0, Vector2.Zero, 0.45f, SpriteEffects.None, 1.0f);
                    rowPosition.X += 33;
                    rowPosition.Y += 1;
                    ParentModule.SpriteBatch.DrawString(ScoreboardFont, p.NetGamer.Gamertag, rowPosition, Color.White);
                    rowPosition.X += 265;
                    ParentModule.SpriteBatch.DrawString(ScoreboardFont, p.RoundScore.ToString(), rowPosition, Color.White);
                    rowPosition.X += 150;
                    ParentModule.SpriteBatch.DrawString(ScoreboardFont, p.TotalScore.ToString(), rowPosition, Color.White);
                    rowPosition.X += 120;
                    ParentModule.SpriteBatch.DrawString(ScoreboardFont, p.RoundKills.ToString(), rowPosition, Color.White);
                    position.Y += 31;
                }
            }
        }

        private void PlaySignSound()
        {
            // Reuses one instance: the first call starts it, and later calls resume it only when
            // it is not already playing.
            if (SignSwapSoundEffectInstance == null) SignSwapSoundEffectInstance = SignSwapSoundEffect.Play(1.0f);
            else if (SignSwapSoundEffectInstance.State != SoundState.Playing) SignSwapSoundEffectInstance.Resume();
        }
    }
}
