/*
 * Drives the singleplayer stage-select screen, which shows the chosen stage in the centre with its
 * neighbours on either side, along with medal target times, the player's best times and medals.
 * SelectStage recomputes the three slot indices and caches the display strings and save
 * statistics, so Update and Draw only read that cached state. Update handles input. The best-times
 * panel takes over input while it is open. Left and right move the selection, B returns to the
 * menu, and A starts the stage only when trial rules and the previous stage's medal allow it. Draw
 * repeats those lock rules to put overlays on locked thumbnails.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using DreamscapeEngine;
using DreamscapeEngine.Drawing;
using DreamscapeEngine.Animation;
using DreamscapeEngine.Game;

namespace BattleHavoc.Game.Module.Singleplayer
{
    class StageSelector
    {
        /// <summary>
        /// Prefix joined to a formatted best time, e.g. "YOUR BEST: 1:15:45".
        /// </summary>
        private const string C_YOURBEST = "YOUR BEST: ";
        private const string C_LOCKED_FOR_TRIAL = "LOCKED FOR TRIAL";

        private BattleHavocModule ParentModule;
        private SpriteFont LargeText, MediumText;

        /// <summary>
        /// Statistics and best-time text for the slot left of the selection. The stats are null
        /// when the selection is stage 0.
        /// </summary>
        private SingleplayerStageStatistics StageLeftStats;
        private string StageLeftBestTime;

        /// <summary>
        /// Cached values for the centre slot, rebuilt on every SelectStage call so Draw does no
        /// string formatting each frame.
        /// </summary>
        private SingleplayerStageStatistics SelectedStageStats;
        private string SelectedStageTargets, SelectedStageBronzeTime, SelectedStageSilverTime, SelectedStageGoldTime, SelectedStageBestTime;

        private SingleplayerStageStatistics StageRightStats;
        private string StageRightBestTime;

        /// <summary>
        /// Save data queried by stage index for completion flags and best times.
        /// </summary>
        private SingleplayerSaveData SaveCache;
        
        private SingleplayerStageInformation[] StageInformation;
        /// <summary>
        /// One thumbnail per stage, indexed the same way as StageInformation.
        /// </summary>
        private Texture2D[] StageThumbs;
        private Texture2D LockedThumbOverlay;
        private Texture2D LeftThumbOverlay, RightThumbOverlay;
        /// <summary>
        /// Half the measured size of the selected stage's name, used as the draw origin so the name
        /// is centred on its position.
        /// </summary>
        private Vector2 SelectedStageOrigin;

        private Texture2D SelectorPanelBackground;
        private Texture2D MedalGold, MedalSilver, MedalBronze, Transparent;

        /// <summary>
        /// The side slot indices always sit one either side of SelectedStage. A value of -1 or the
        /// stage count means that side has no stage, and Draw shows a filler overlay instead.
        /// </summary>
        private int StageLeft = -1;
        private int SelectedStage = 0;
        private int StageRight = 1;

        private TextElement BackText, StartGameText, ShowBestTimes, UnlockFullVersionText;

        private BestTimesPanel BestTimesPanel;

        private SoundEffect SelectionChangeSoundEffect;
        /// <summary>
        /// The instance returned by the first Play call is kept and reused by the Play methods
        /// below.
        /// </summary>
        private SoundEffectInstance SelectionChangeSoundEffectInstance;

        private SoundEffect UseSoundEffect;
        private SoundEffectInstance UseSoundEffectInstance;

        private SoundEffect BackSoundEffect;
        private SoundEffectInstance BackSoundEffectInstance;

        public bool IsActive { get; private set; }

        public void LoadSelectionChangedSound(string soundPath)
        {
            SelectionChangeSoundEffect = ParentModule.Content.Load<SoundEffect>(ResourcePool.COMMON, soundPath);
        }

        public void PlaySelectionChangeSound()
        {
            // Nothing plays until the sound has been loaded. The first call plays at volume 0.1
            // and stores the instance. Later calls only resume that instance if it is paused, and
            // otherwise do nothing.
            if (SelectionChangeSoundEffect != null)
            {
                if (SelectionChangeSoundEffectInstance == null)
                    SelectionChangeSoundEffectInstance = SelectionChangeSoundEffect.Play(0.1f);
                else
                {
                    if (SelectionChangeSoundEffectInstance.State == SoundState.Paused)
                        SelectionChangeSoundEffectInstance.Resume();
                }
            }
        }

        public void LoadUseSound(string soundPath)
        {
            UseSoundEffect = ParentModule.Content.Load<SoundEffect>(ResourcePool.COMMON, soundPath);
        }

        public void PlayUseSound()
        {
            // Works the same way as PlaySelectionChangeSound: the first call plays at volume 0.1,
            // and later calls only resume a paused instance.
            if (UseSoundEffect != null)
            {
                if (UseSoundEffectInstance == null)
                    UseSoundEffectInstance = UseSoundEffect.Play(0.1f);
                else
                {
                    if (UseSoundEffectInstance.State == SoundState.Paused)
                        UseSoundEffectInstance.Resume();
                }
            }
        }

        public void LoadBackSound(string soundPath)
        {
            BackSoundEffect = ParentModule.Content.Load<SoundEffect>(ResourcePool.COMMON, soundPath);
        }

        public void PlayBackSound()
        {
            // Works the same way as the other Play methods: the first call plays at volume 0.1,
            // and later calls only resume a paused instance.
            if (BackSoundEffect != null)
            {
                if (BackSoundEffectInstance == null)
                    BackSoundEffectInstance = BackSoundEffect.Play(0.1f);
                else
                {
                    if (BackSoundEffectInstance.State == SoundState.Paused)
                        BackSoundEffectInstance.Resume();
                }
            }
        }

        /// <summary>
        /// The stages array must be non-empty, because SelectStage(0) at the end indexes element 0.
        /// </summary>
        public StageSelector(BattleHavocModule parent, SingleplayerStageInformation[] stages, SingleplayerSaveData saveCache)
        {
            ParentModule = parent;
            SaveCache = saveCache;
            StageInformation = stages;
            // Thumbnails are loaded once, in the same order as the stage array, so any stage index
            // is also a thumbnail index.
            StageThumbs = new Texture2D[stages.Length];
            for (int i = 0; i < StageInformation.Length; i++)
                StageThumbs[i] = parent.Content.Load<Texture2D>(ResourcePool.COMMON_TEXTURE, StageInformation[i].MissionThumb);

            LargeText = ParentModule.Content.Load<SpriteFont>(ResourcePool.COMMON_FONT, @"Fonts\Bionic_24");
            // MediumText must be loaded before SelectStage runs, because SelectStage measures the
            // stage name with it.
            MediumText = ParentModule.Content.Load<SpriteFont>(ResourcePool.COMMON_FONT, @"Fonts\Bionic_18");
            SelectorPanelBackground = parent.Content.Load<Texture2D>(ResourcePool.COMMON_TEXTURE, @"Textures\Interface\Singleplayer\level_select_bg");
            LockedThumbOverlay = parent.Content.Load<Texture2D>(ResourcePool.COMMON_TEXTURE, @"Textures\Interface\Singleplayer\locked_thumb");
            MedalGold = parent.Content.Load<Texture2D>(ResourcePool.COMMON_TEXTURE, @"Textures\Interface\Singleplayer\gold_icon");
            MedalSilver = parent.Content.Load<Texture2D>(ResourcePool.COMMON_TEXTURE, @"Textures\Interface\Singleplayer\silver_icon");
            MedalBronze = parent.Content.Load<Texture2D>(ResourcePool.COMMON_TEXTURE, @"Textures\Interface\Singleplayer\bronze_icon");
            Transparent = parent.Content.Load<Texture2D>(ResourcePool.COMMON_TEXTURE, @"Textures\Interface\transparent");
            LeftThumbOverlay = parent.Content.Load<Texture2D>(ResourcePool.COMMON_TEXTURE, @"Textures\Interface\Singleplayer\filler_thumb_left");
            RightThumbOverlay = parent.Content.Load<Texture2D>(ResourcePool.COMMON_TEXTURE, @"Textures\Interface\Singleplayer\filler_thumb_right");

            BackText = new TextElement();
            BackText.ButtonScale = 0.8f;
            BackText.Initialize(ParentModule.Content.Load<SpriteFont>(ResourcePool.COMMON_FONT, @"Fonts\Bionic_18"),
                ParentModule.Content.Load<SpriteFont>(ResourcePool.COMMON_FONT, @"Fonts\havok_button_font"));
            BackText.Position = new Vector2(1055f, 618f);
            BackText.Text = "[B] Back";

            StartGameText = new TextElement();
            StartGameText.ButtonScale = 0.8f;
            StartGameText.Initialize(ParentModule.Content.Load<SpriteFont>(ResourcePool.COMMON_FONT, @"Fonts\Bionic_18"),
                ParentModule.Content.Load<SpriteFont>(ResourcePool.COMMON_FONT, @"Fonts\havok_button_font"));
            StartGameText.Position = new Vector2(963f, 590f);
            StartGameText.Text = "[A] Start Game";

            ShowBestTimes = new TextElement();
            ShowBestTimes.ButtonScale = 0.8f;
            ShowBestTimes.Initialize(ParentModule.Content.Load<SpriteFont>(ResourcePool.COMMON_FONT, @"Fonts\Bionic_18"),
                ParentModule.Content.Load<SpriteFont>(ResourcePool.COMMON_FONT, @"Fonts\havok_button_font"));
            ShowBestTimes.Position = new Vector2(125f, 618f);
            ShowBestTimes.Text = "[Y] Leader Board";

            // The buy prompt is only created in trial mode. Draw also checks IsTrialMode before
            // drawing it, so it is never drawn while null.
            if (Guide.IsTrialMode)
            {
                UnlockFullVersionText = new TextElement();
                UnlockFullVersionText.ButtonScale = 0.8f;
                UnlockFullVersionText.Initialize(ParentModule.Content.Load<SpriteFont>(ResourcePool.COMMON_FONT, @"Fonts\Bionic_18"),
                    ParentModule.Content.Load<SpriteFont>(ResourcePool.COMMON_FONT, @"Fonts\havok_button_font"));
                UnlockFullVersionText.Position = new Vector2(889f, 562f);
                UnlockFullVersionText.Text = "[X] Buy Full Version";
            }

            LoadSelectionChangedSound(@"Sounds\GUI\move");
            LoadUseSound(@"Sounds\GUI\select");
            LoadBackSound(@"Sounds\GUI\back");

            // The best-times panel is owned by this selector, which gives it input and draws it
            // while it is active.
            BestTimesPanel = new BestTimesPanel(parent);

            // Fills the cached slot and text state so the screen can be drawn even before Activate
            // is called.
            SelectStage(0);
        }

        /// <summary>
        /// Restarts the menu music and moves the selection to currentStage, which must be a valid
        /// stage index. The screen then counts as active until DeActivate runs.
        /// </summary>
        public void Activate(int currentStage)
        {
            ParentModule.EndSong();
            ParentModule.PlayMenuSong();
            SelectStage(currentStage);
            IsActive = true;
        }

        public void DeActivate()
        {
            IsActive = false;
        }

        /// <summary>
        /// TimeSpan's Minutes, Seconds and Milliseconds are components, not totals. For example,
        /// 75.456 seconds gives 1 minute, 15 seconds and 456 ms, which formats as "1:15:45" with ms
        /// and "1:15" without. The hundredths come from 456 / 10 = 45. Whole hours are not shown,
        /// so 3700 seconds becomes "1:40".
        /// </summary>
        private string GenerateTimeString(float seconds, bool ms)
        {
            TimeSpan span = TimeSpan.FromSeconds(seconds);
            if (ms)
            {
                int milli = span.Milliseconds / 10;
                return string.Format("{0}:{1:00}:{2:00}", span.Minutes, span.Seconds, milli);
            }
            else
                return string.Format("{0}:{1:00}", span.Minutes, span.Seconds);
        }

        /// <summary>
        /// Checks are ordered gold, then silver, then bronze, each with a strict less-than, so a
        /// best time exactly equal to a threshold falls to the next tier. For example, with targets
        /// of 60, 90 and 120, a best of 60 earns silver and a best of 120 earns nothing. An
        /// incomplete stage gets the transparent texture.
        /// </summary>
        private Texture2D GetMedalTextureForStage(SingleplayerStageInformation info, SingleplayerStageStatistics stats)
        {
            if (!stats.IsComplete)
                return Transparent;
            if (stats.BestTime < info.TimeForGold)
                return MedalGold;
            if (stats.BestTime < info.TimeForSilver)
                return MedalSilver;
            if (stats.BestTime < info.TimeForBronze)
                return MedalBronze;
            return Transparent;
        }

        private void SelectNextStage()
        {
            // Stops at the last stage, so SelectedStage never goes past the end and the sound
            // plays only when the selection actually moves.
            if (SelectedStage < (StageInformation.Length - 1))
            {
                SelectStage(SelectedStage + 1);
                PlaySelectionChangeSound();
            }
        }

        private void SelectPreviousStage()
        {
            // Stops at stage 0, so the index never goes negative.
            if (SelectedStage > 0)
            {
                SelectStage(SelectedStage - 1);
                PlaySelectionChangeSound();
            }
        }

        private void SelectStage(int stage)
        {
            // For example, SelectStage(0) gives slots -1, 0 and 1. Only the in-range side slots
            // load statistics.
            StageLeft = stage - 1;
            SelectedStage = stage;
            StageRight = stage + 1;
            StageLeftStats = StageLeft < 0 ? null : SaveCache.GetStageStatistics(StageLeft);
            // The left best-time string is only rewritten when that stage is complete. Draw only
            // shows it under the same condition.
            if ((StageLeftStats != null) && StageLeftStats.IsComplete)
                StageLeftBestTime = C_YOURBEST + GenerateTimeString(StageLeftStats.BestTime, true);
            var currentStageInfo = StageInformation[SelectedStage];

            SelectedStageStats = SaveCache.GetStageStatistics(SelectedStage);
            SelectedStageOrigin = MediumText.MeasureString(StageInformation[SelectedStage].Name) * 0.5f;
            // The centre slot always gets a best-time string, with "-" when there is no completed
            // run, so its text is never left over from an earlier selection.
            if (SelectedStageStats != null && SelectedStageStats.IsComplete)
                SelectedStageBestTime = C_YOURBEST + GenerateTimeString(SelectedStageStats.BestTime, true);
            else
                SelectedStageBestTime = "YOUR BEST: -";
            // Medal targets are shown without hundredths.
            SelectedStageBronzeTime = GenerateTimeString(currentStageInfo.TimeForBronze, false);
            SelectedStageSilverTime = GenerateTimeString(currentStageInfo.TimeForSilver, false);
            SelectedStageGoldTime = GenerateTimeString(currentStageInfo.TimeForGold, false);
            SelectedStageTargets = currentStageInfo.NumberOfTargets.ToString();

            // The right slot has no statistics when the selection is the last stage.
            StageRightStats = StageRight >= StageInformation.Length ? null : SaveCache.GetStageStatistics(StageRight);
            if ((StageRightStats != null) && StageRightStats.IsComplete)
                StageRightBestTime = C_YOURBEST + GenerateTimeString(StageRightStats.BestTime, true);
        }

        public void Update(float elapsed)
        {
            // While the best-times panel is open it receives all updates, and the selector ignores
            // input.
            if (BestTimesPanel.IsActive)
            {
                BestTimesPanel.Update(elapsed);
                return;
            }

            if (ParentModule.IsGamePaused)
                return;

            // X is only handled in trial mode. The marketplace opens only for a signed-in gamer
            // who is on Live and allowed to buy content. Anyone else gets an explanatory message
            // box.
            if (Guide.IsTrialMode)
            {
                if (DreamscapeEngine.Game.GameModule.MasterPlayerInput.ButtonX.IsNewlyPressed)
                {
                    var masterPlayerGamerTag = Gamer.SignedInGamers[DreamscapeEngine.Game.GameModule.MasterPlayer.LocalPlayerIndex];
                    if (masterPlayerGamerTag == null || !masterPlayerGamerTag.IsSignedInToLive || !masterPlayerGamerTag.Privileges.AllowPurchaseContent)
                    {
                        MessageBox.Show(null, "You are not able to purchase games. Please ensure you are signed into Xbox LIVE and you do not have parental controls limiting your purchase.");
                    }
                    else
                        Guide.ShowMarketplace(DreamscapeEngine.Game.GameModule.MasterPlayer.LocalPlayerIndex);
                }
            }

            // View best times for level button
            if (DreamscapeEngine.Game.GameModule.MasterPlayerInput.ButtonY.IsNewlyPressed)
                BestTimesPanel.Activate(FastestTimeManager.GetFastestTimesForLevel(SelectedStage), StageInformation[SelectedStage], SelectedStageStats);

            // Selection Movement
            if (DreamscapeEngine.Game.GameModule.MasterPlayerInput.StickLeft.IsNewlyMovedRight ||
                DreamscapeEngine.Game.GameModule.MasterPlayerInput.DPad.Right.IsNewlyPressed)
                SelectNextStage();
            // Right and left are separate checks, so pressing both in one frame moves forward and
            // then back again.
            if (DreamscapeEngine.Game.GameModule.MasterPlayerInput.StickLeft.IsNewlyMovedLeft ||
                DreamscapeEngine.Game.GameModule.MasterPlayerInput.DPad.Left.IsNewlyPressed)
                SelectPreviousStage();

            // Back button
            if (DreamscapeEngine.Game.GameModule.MasterPlayerInput.ButtonB.IsNewlyPressed)
            {
                // B takes priority over A in the same frame, because A is only checked in the else
                // branch.
                PlayBackSound();
                ParentModule.GoToState(BattleHavocModule.BattleHavocSystemStates.Menu);
            }
            else if (DreamscapeEngine.Game.GameModule.MasterPlayerInput.ButtonA.IsNewlyPressed)
            {
                // The trial lock is checked first, so a trial-locked stage reports the trial
                // message even if its medal requirement is also unmet.
                if (Guide.IsTrialMode && !StageInformation[SelectedStage].CanPlayInTrial)
                {
                    MessageBox.Show(null, "This stage is not available in the trial version. Please purchase the full version to continue your singleplayer experience.");
                }
                else
                {
                    // Operator precedence groups this as "no left stats OR (best under bronze AND
                    // complete)". A stage can start when it has no previous stage, or when the
                    // previous stage holds at least a bronze medal. For example, with a bronze
                    // target of 120, a completed best of 110 unlocks the next stage and a best of
                    // 125 does not.
                    if (((StageLeftStats == null) ||
                            (StageLeftStats.BestTime < StageInformation[StageLeft].TimeForBronze) &&
                            (StageLeftStats.IsComplete)))
                    {
                        PlayUseSound();
                        // Everything inside the callback runs once the fade-out finishes: the
                        // stage loads, the selector deactivates, and the screen fades back in.
                        ParentModule.FadeOut(delegate()
                        {
                            // Need this otherwise when the level starts in 'simulation' mode, button A takes us straight back out again!!!
                            DreamscapeEngine.Game.GameModule.MasterPlayerInput.ButtonA.VoidLastPress();
                            // SelectedStage is read when the callback runs, not when it is
                            // created.
                            ParentModule.LoadStage(SelectedStage);
                            DeActivate();
                            ParentModule.FadeIn(null);
                        });
                    }
                    else
                    {
                        // StageLeft is always valid here, because this branch is only reached when
                        // StageLeftStats is non-null, which requires StageLeft to be 0 or above.
                        MessageBox.Show(null, string.Format("You must earn a medal in {0} before you can play {1}", StageInformation[StageLeft].Name, StageInformation[SelectedStage].Name));
                    }
                }
            }
        }

        public void Draw()
        {
            // The left slot's lock depends on the stage before it (SelectedStage - 2). That
            // stage's medal, or the trial flag, decides whether the left stage is playable. When
            // SelectedStage is 1 the left slot is stage 0, and it never gets the overlay.
            if (StageLeft >= 0)
            {
                ParentModule.SpriteBatch.Draw(StageThumbs[StageLeft], new Rectangle(67, 182, 312, 207), Color.White);
                if ((SelectedStage > 1) && ((SaveCache.GetStageStatistics(SelectedStage - 2).BestTime >= StageInformation[SelectedStage - 2].TimeForBronze) ||
                        (!SaveCache.GetStageStatistics(SelectedStage - 2).IsComplete) ||
                        ((!StageInformation[StageLeft].CanPlayInTrial && Guide.IsTrialMode))))
                {
                    // The lock overlay is drawn over the thumbnail, using the same rectangle.
                    ParentModule.SpriteBatch.Draw(LockedThumbOverlay, new Rectangle(67, 182, 312, 207), Color.White);

                    if (!StageInformation[StageLeft].CanPlayInTrial && Guide.IsTrialMode)
                    {
                        ParentModule.SpriteBatch.DrawString(MediumText, C_LOCKED_FOR_TRIAL, new Vector2(118f, 360f), Color.Red);
                    }
                }
            }
            // The right slot is locked when the selected stage has no medal, meaning it is
            // incomplete or its best is at or above bronze, or when the right stage is
            // trial-locked.
            if (StageRight < StageThumbs.Length)
            {
                ParentModule.SpriteBatch.Draw(StageThumbs[StageRight], new Rectangle(907, 184, 312, 207), Color.White);
                if (((StageRightStats != null) &&
                        ((SelectedStageStats.BestTime >= StageInformation[SelectedStage].TimeForBronze) ||
                        (!SelectedStageStats.IsComplete))) ||
                        ((!StageInformation[StageRight].CanPlayInTrial && Guide.IsTrialMode)))
                {
                    ParentModule.SpriteBatch.Draw(LockedThumbOverlay, new Rectangle(907, 184, 312, 207), Color.White);

                    if (!StageInformation[StageRight].CanPlayInTrial && Guide.IsTrialMode)
                    {
                        ParentModule.SpriteBatch.DrawString(MediumText, C_LOCKED_FOR_TRIAL, new Vector2(958f, 360f), Color.Red);
                    }
                }
            }

            ParentModule.SpriteBatch.Draw(StageThumbs[SelectedStage], new Rectangle(416, 131, 452, 300), Color.White);
            // These conditions are the same as the start check in Update, so the centre overlay
            // appears exactly when pressing A would show a message instead of starting.
            if (((StageLeftStats != null) &&
                    ((StageLeftStats.BestTime >= StageInformation[StageLeft].TimeForBronze) ||
                    (!StageLeftStats.IsComplete))) ||
                    ((!StageInformation[SelectedStage].CanPlayInTrial && Guide.IsTrialMode)))
            {
                ParentModule.SpriteBatch.Draw(LockedThumbOverlay, new Rectangle(416, 131, 452, 300), Color.White);
                if (!StageInformation[SelectedStage].CanPlayInTrial && Guide.IsTrialMode)
                {
                    ParentModule.SpriteBatch.DrawString(LargeText, C_LOCKED_FOR_TRIAL, new Vector2(505f, 385f), Color.Red);
                }
            }

            // The panel background is drawn after the thumbnails and at the origin, so it layers
            // over them.
            ParentModule.SpriteBatch.Draw(SelectorPanelBackground, Vector2.Zero, Color.White);

            // Filler art covers a side slot that has no stage, at the first or the last stage.
            if (StageLeft < 0)
            {
                ParentModule.SpriteBatch.Draw(LeftThumbOverlay, new Rectangle(0, 174, 392, 244), Color.White);
            }
            if (!(StageRight < StageThumbs.Length))
            {
                ParentModule.SpriteBatch.Draw(RightThumbOverlay, new Rectangle(888, 174, 392, 244), Color.White);
            }

            // Display selected level information
            ParentModule.SpriteBatch.DrawString(MediumText, StageInformation[SelectedStage].Name, new Vector2(640f, 107f), Color.Black, 0f, SelectedStageOrigin, 1f, SpriteEffects.None, 1f);
            // Display selected target info
            ParentModule.SpriteBatch.DrawString(MediumText, SelectedStageTargets, new Vector2(528f, 484f), Color.White);
            // The bronze target time is drawn at two positions, once beside the target count and
            // once in the row of medal times.
            ParentModule.SpriteBatch.DrawString(MediumText, SelectedStageBronzeTime, new Vector2(762f, 484f), Color.White);
            ParentModule.SpriteBatch.DrawString(MediumText, SelectedStageBronzeTime, new Vector2(492f, 567f), Color.White);
            ParentModule.SpriteBatch.DrawString(MediumText, SelectedStageSilverTime, new Vector2(647f, 567f), Color.White);
            ParentModule.SpriteBatch.DrawString(MediumText, SelectedStageGoldTime, new Vector2(806f, 567f), Color.White);
            // Display the medal
            ParentModule.SpriteBatch.Draw(GetMedalTextureForStage(StageInformation[SelectedStage], SelectedStageStats), new Rectangle(505, 621, 29, 29), Color.White);
            // The medal drawn here reflects the selected stage's best time against its targets,
            // and the transparent texture appears when there is no medal.
            ParentModule.SpriteBatch.DrawString(MediumText, SelectedStageBestTime, new Vector2(540f, 624f), Color.White);

            // Side slots show a medal and best time only for completed stages. This matches the
            // condition under which SelectStage refreshes their text.
            if (StageLeftStats != null && StageLeftStats.IsComplete)
            {
                ParentModule.SpriteBatch.Draw(GetMedalTextureForStage(StageInformation[StageLeft], StageLeftStats), new Rectangle(90, 397, 29, 29), Color.White);
                ParentModule.SpriteBatch.DrawString(MediumText, StageLeftBestTime, new Vector2(125f, 399f), Color.White);
            }
            if (StageRightStats != null && StageRightStats.IsComplete)
            {
                ParentModule.SpriteBatch.Draw(GetMedalTextureForStage(StageInformation[StageRight], StageRightStats), new Rectangle(930, 397, 29, 29), Color.White);
                ParentModule.SpriteBatch.DrawString(MediumText, StageRightBestTime, new Vector2(965f, 399f), Color.White);
            }
            if (Guide.IsTrialMode)
                UnlockFullVersionText.Draw(ParentModule.SpriteBatch, Color.White);
            StartGameText.Draw(ParentModule.SpriteBatch, Color.White);
            BackText.Draw(ParentModule.SpriteBatch, Color.White);
            ShowBestTimes.Draw(ParentModule.SpriteBatch, Color.White);

            // The best-times panel is drawn last, so it overlays the whole selector while it is
            // open.
            if (BestTimesPanel.IsActive)
                BestTimesPanel.Draw();
        }
    }
}
