/*
 * Runs the game module's single-player mode. A background thread loads shared assets and the
 * player's tank, and after that play switches between a stage selector and timed stages.
 * LoadSinglePlayer must run first, because it fills the stage cache, save cache, displays and tank
 * that the other methods read. LoadStage unloads the current stage and loads a mission on a worker
 * thread, ending in RefreshStage. ExitStage and BeginStageSelect go back to the selector.
 * UpdateSinglePlayer and DrawSinglePlayer choose their work each frame from the loading flags, and
 * FinalizeSinglePlayer waits for any pending stage load and then releases everything.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using DreamscapeEngine;
using DreamscapeEngine.Drawing;
using DreamscapeEngine.Animation;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Objects;
using DreamscapeEngine.Game.Objects.Devices;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Game.Entities.Management;
using DreamscapeEngine.Game.Damage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

using BattleHavoc.Game.Entities;
using BattleHavoc.Game.Entities.Projectiles;
using BattleHavoc.Game.Entities.Units;
using BattleHavoc.Game.HUD;
using BattleHavoc.Game.Module.Menu;
using BattleHavoc.Game.Module.Singleplayer;

namespace BattleHavoc
{
    internal partial class BattleHavocModule : GameModule, IAnimatable
    {     
        private void LoadSinglePlayer()
        {
            // A second call throws instead of returning. This happens while a mission or the
            // single-player content is loading, and also once a mission is loaded.
            if (IsMissionLoading || IsMissionLoaded || IsSinglePlayerLoading)
                throw new Exception("Content is loading or already loaded.");

            EndSong();

            // The flag is raised before the worker starts and cleared only as the worker's last
            // step. Until then, DrawSinglePlayer uses only the loading-screen branch or draws
            // nothing.
            IsSinglePlayerLoading = true;

            RenderManager.RenderScene = RenderSinglePlayerScene;

            // The loading screen is built on the calling thread, so UpdateSinglePlayer and
            // DrawSinglePlayer can use it before the worker has done anything.
            SingleplayerLoadingScreen = new SinglePlayerLoadScreen(this);

            ThreadStart ts_mission_loader = delegate
            {
                // Pins the loader thread to hardware thread 3. LoadStage's worker uses thread 4
                // instead.
                Thread.CurrentThread.SetProcessorAffinity(3);

                SingleplayerSaveCache = SingleplayerSaveData.Load(MasterPlayer);
                SingleplayerStageCache = Content.Load<SingleplayerStageInformation[]>(ResourcePool.LevelModule, @"Levels\Singleplayer\SingleplayerStages");

                SingleplayerStageSelector = new StageSelector(this, SingleplayerStageCache, SingleplayerSaveCache);

                SingleplayerLoadingBackground = Content.Load<Texture2D>(ResourcePool.LevelModule, @"Textures\Interface\SinglePlayer\loading_bg");
                SingleplayerTargetReadoutBackground = Content.Load<Texture2D>(ResourcePool.LevelModule, @"Textures\Interface\SinglePlayer\target_readout");
                SingleplayerTimerReadoutBackground = Content.Load<Texture2D>(ResourcePool.LevelModule, @"Textures\Interface\SinglePlayer\time_readout");

                SinglePlayerObjectiveDisplay = new ObjectiveDisplay(this);
                SinglePlayerOutOfTimeDisplay = new OutOfTimeDisplay(this);
                SingleplayerExitDisplay = new ExitDisplay(this);

                OutOfTimeBuzzer = Content.Load<SoundEffect>(ResourcePool.LevelModule, @"Sounds\Events\endround_buzzer");
                EndMatchSoundEffect = Content.Load<SoundEffect>(ResourcePool.LevelModule, @"Sounds\Events\winner_applause");

                // Starts at the first stage. The loop below then moves this forward past every
                // leading stage the save data shows as beaten.
                SingleplayerStage = 0;

                NetworkManager.CreateSinglePlayerGame(4, 4);

                PreloadGameResources();
                PreloadGameEntities();
                PreloadWeaponEffects();
                PreloadSoundEffects();

                // The tank is requested only after the preload calls above have run.
                SinglePlayerTank = EntityFactory.Request(EntityTypeLibrary.GetType("Tank"), MasterPlayer, 0, false, true) as Tank;
                SinglePlayerTank.DamageModule.OnDestroyed += OnSinglePlayerTankDestroyed;
                SinglePlayerTank.RespawnDelay = 5.0f;

                HUD = new GameHUD(this);
                SinglePlayerMenu = new SPMenu(this);

                ScreenBoundsTexture = Content.Load<Texture2D>(ResourcePool.LevelModule, @"Textures\Interface\screen_bounds");

                // Stage i is unlocked when stage i - 1 is complete with a best time strictly under
                // its bronze time, and the loop stops at the first stage that fails. For example,
                // with 4 stages where stages 0 and 1 are beaten under bronze and stage 2 is not,
                // SingleplayerStage ends at 2. The last stage's own statistics are never checked
                // here, so the highest value reached is Length - 1.
                for (int i = 1; i < SingleplayerStageCache.Length; i++)
                {
                    int i_stage = i - 1;
                    var stats = SingleplayerSaveCache.GetStageStatistics(i_stage);
                    if (stats.IsComplete && stats.BestTime < SingleplayerStageCache[i_stage].TimeForBronze)
                    {
                        SingleplayerStage = i;
                        continue;
                    }
                    else break;
                }

                // No fade is used here, because the loading screen is still covering the display
                // while this runs.
                BeginStageSelect(false);

                NetworkManager.ActiveSession.StartGame();
                Players.ResetAllStates();

                IsSinglePlayerLoading = false;

            };
            
            t_mission_loader = new Thread(ts_mission_loader);
            t_mission_loader.Start();
        }

        void OnSinglePlayerTankDestroyed(DamageModule module, float damage_delta, Entity source)
        {
            // The seconds are fixed at 5 here and are not read from RespawnDelay, which
            // LoadSinglePlayer also sets to 5. The two values only agree while both are changed
            // together.
            Announce(string.Format("You will respawn in {0} seconds", (byte)5), Color.White, true);
        }

        internal void ExitStage(bool goToNextStage)
        {
            // A following stage exists only when Length > SingleplayerStage + 1. For example, with
            // 5 stages, stage 4 never advances and always goes back to the selector.
            if (SingleplayerStageCache.Length > (SingleplayerStage + 1))
            {
                SingleplayerStageInformation stage = SingleplayerStageCache[SingleplayerStage];
                SingleplayerStageStatistics stats = SingleplayerSaveCache.GetStageStatistics(SingleplayerStage);

                // This uses the same strict "under bronze" unlock test as the loop in
                // LoadSinglePlayer. Stages that are unfinished, or whose best time is equal to or
                // over bronze, return to the selector on the same stage.
                if (stats.IsComplete && stats.BestTime < stage.TimeForBronze)
                {
                    if (goToNextStage) LoadStage(SingleplayerStage + 1);
                    else
                    {
                        // This moves the selector's starting stage to the next one without loading
                        // it. BeginStageSelect then passes this index to the selector.
                        SingleplayerStage++;
                        BeginStageSelect(true);
                    }
                }
                else BeginStageSelect(true);
            }
            else BeginStageSelect(true);
        }

        internal void BeginStageSelect(bool fade)
        {
            if (fade)
            {
                // With a fade, the unload and selector switch happen in the FadeOut completion
                // callback, while the screen is covered. FadeIn then reveals the selector.
                AnimationInstance.AnimationFinishedDelegate load_callback = delegate
                {
                    UnloadCurrentStage();
                    if (SinglePlayerObjectiveDisplay.IsActive) SinglePlayerObjectiveDisplay.DeActivate();
                    if (SinglePlayerOutOfTimeDisplay.IsActive) SinglePlayerOutOfTimeDisplay.DeActivate();
                    SingleplayerStageSelector.Activate(SingleplayerStage);

                    FadeIn(null);
                };

                FadeOut(load_callback);
            }
            else
            {
                // These are the same steps as the fade callback, but they run at once with no
                // screen transition.
                UnloadCurrentStage();
                if (SinglePlayerObjectiveDisplay.IsActive) SinglePlayerObjectiveDisplay.DeActivate();
                if (SinglePlayerOutOfTimeDisplay.IsActive) SinglePlayerOutOfTimeDisplay.DeActivate();
                SingleplayerStageSelector.Activate(SingleplayerStage);
            }
        }

        internal void LoadStage(int stage)
        {
            // Returns silently when a load is already in progress, so repeated requests are
            // dropped rather than queued.
            if (IsLoadingActive) return;

            IsMissionLoading = true;
            
            // Unloads on the calling thread before the worker starts; the worker loads the
            // chosen stage's level, as LoadTutorial does.
            UnloadCurrentStage();

            ThreadStart ts_mission_loader = delegate
            {
                Thread.CurrentThread.SetProcessorAffinity(4);

                // The stage index is assigned on the worker before RefreshStage runs, so
                // RefreshStage reads this stage's entry in the cache.
                SingleplayerStage = stage;
                ActiveMission = ParentGame.ResourceManager.Load<DreamscapeEngine.Game.Level.Mission>(ResourcePool.GameLevel, SingleplayerStageCache[stage].MissionFile);
                ActiveMission.Load(this);
                RefreshStage();
                // IsMissionLoaded is set before IsMissionLoading is cleared. This way
                // DrawSinglePlayer never sees "not loading" while the loaded flag is still false
                // from UnloadCurrentStage.
                IsMissionLoaded = true;
                IsMissionLoading = false;
            };

            t_mission_loader = new Thread(ts_mission_loader);
            t_mission_loader.Start();
        }

        void UnloadCurrentStage()
        {
            // This does nothing when no mission is active, so it can be called whether or not a
            // stage was loaded.
            if (ActiveMission != null)
            {
                // The loaded flag is cleared first, so DrawSinglePlayer stops taking the mission
                // branch before the mission and its entities are removed.
                IsMissionLoaded = false;

                RemoveTanks();

                ActiveMission.UnLoad();
                ActiveMission = null;

                LoadedMissionEntities.Clear();

                EffectManager.ClearGenericEffects();
                Animator.CancelAllAnimations(false);
                EntityManager.RemoveAllEntities(true);
                EntityFactory.ClearRecycleBin();

                ShadowManager.Clean();

                if (SinglePlayerMenu.IsActive) SinglePlayerMenu.Close();

                // The level content pool is released last, after every entity and effect that
                // could use it has been cleared.
                Content.Unload(ResourcePool.GameLevel);
            }
        }

        public void RefreshStage()
        {            
            DeviceList weapons = SinglePlayerTank.Inventory.GetDeviceList(DeviceUsageType.Primary);
            
            // This keeps only primary devices whose resource type is Cannon. After a Remove, the
            // later devices shift down one slot, so i is decremented to check the same index
            // again. For example, with [Cannon, Missile, Cannon], removing index 1 drops i to 0,
            // and the loop's i++ then checks the second Cannon at index 1.
            for (int i = 0; i < weapons.Devices.Count; i++)
            {
                if (weapons.Devices[i].ResourceType != DeviceResourceType.Cannon)
                {
                    weapons.Remove(i);
                    i--;
                }
            }

            PowerupTextModule.RecycleAllItems();
            DamageTextModule.RecycleAllItems();
            ScreenAnnouncementModule.RecycleAllItems();

            EntityManager.RemoveTemporaryEntities(true);
            EntityManager.RefreshAllEntities();

            // Resetting the remaining-target count to the stage total means kills starts at 0. A
            // stage with 6 targets shows "0/6".
            CurrentStageTargets = SingleplayerStageCache[SingleplayerStage].NumberOfTargets;
            CurrentStageBronzeTime = SingleplayerStageCache[SingleplayerStage].TimeForBronze;

            CurrentStageDuration = 0;
            
            // Clearing this re-arms the out-of-time buzzer in UpdateSinglePlayer for the new
            // attempt.
            SinglePlayerBuzzerSounded = false;
            CurrentStageTimeSpan = TimeSpan.Zero;
            // Once this string is non-null, DrawSinglePlayer draws the HUD and the target and
            // timer readouts.
            CurrentStageTimeString = "0:00";

            int max_targets = SingleplayerStageCache[SingleplayerStage].NumberOfTargets;
            int kills = max_targets - CurrentStageTargets;
            CurrentStageTargetString = string.Format("{0}/{1}", kills, max_targets);

            SinglePlayerTank.DamageModule.Repair();
            SinglePlayerTank.ResetAllStates();
            // Tanks are frozen before they are spawned. The objective display activated below is
            // shown over the frozen stage.
            FreezeTanks(true);
            SpawnTanks();
            PlayNextActionSong();

            SinglePlayerObjectiveDisplay.Activate(SinglePlayerTank, SingleplayerStageCache[SingleplayerStage], SingleplayerSaveCache.GetStageStatistics(SingleplayerStage));
        }

        public bool OnSinglePlayerReachedExit()
        {
            // Reaching the exit counts only after every target is destroyed. Otherwise it returns
            // false and changes nothing.
            if (CurrentStageTargets == 0)
            {
                SinglePlayerTank.ResetBasicStates();

                SingleplayerStageStatistics stats = SingleplayerSaveCache.GetStageStatistics(SingleplayerStage);

                // Set timers
                if (!stats.IsComplete || stats.BestTime > CurrentStageDuration)
                {
                    stats.BestTime = CurrentStageDuration;
                    stats.IsComplete = true;
                }

                // Award gold achievement
                bool got_gold = true;

                // Gold requires every stage to be complete with a best time at or under its gold
                // time. A best time of 60 against a gold time of 60 still passes, while 61 fails
                // and ends the scan.
                for (int i = 0; i < SingleplayerStageCache.Length; i++)
                {
                    if (SingleplayerStageCache[i].TimeForGold < SingleplayerSaveCache.GetStageStatistics(i).BestTime || !SingleplayerSaveCache.GetStageStatistics(i).IsComplete)
                    {
                        got_gold = false;
                        break;
                    }
                }

                // Writes 1 to setting index 0 on the master player once the gold test above
                // passes.
                if (got_gold) MasterPlayer.SetSetting(0, 1);

                FastestTimeManager.ReportTime(SingleplayerStage, MasterPlayer.Name, CurrentStageDuration, MasterPlayer.LocalGamer.IsSignedInToLive);

                // The last argument is the same strict under-bronze test that ExitStage uses to
                // decide whether the next stage is open.
                SingleplayerExitDisplay.Activate(SingleplayerStageCache[SingleplayerStage], stats, CurrentStageDuration, stats.BestTime < SingleplayerStageCache[SingleplayerStage].TimeForBronze);
                EndMatchSoundEffect.Play();
                return true;
            }
            else return false;
        }

        public void OnSinglePlayerTargetDestroyed()
        {
            // For example, with 6 targets and two already destroyed, this leaves 4, giving 2 kills
            // and the readout "2/6".
            CurrentStageTargets--;

            int max_targets = SingleplayerStageCache[SingleplayerStage].NumberOfTargets;
            int kills = max_targets - CurrentStageTargets;
            CurrentStageTargetString = string.Format("{0}/{1}", kills, max_targets);

            // The announcement is made when the count reaches exactly zero. After that,
            // OnSinglePlayerReachedExit will accept the exit.
            if (CurrentStageTargets == 0)
                Announce("Great! You destroyed all the targets!", Color.White, true);
        }

        private void FinalizeSinglePlayer()
        {
            // Waits for a running stage-load worker, so the unload below does not run while the
            // worker is still loading the mission.
            if (IsMissionLoading)
            {
                t_mission_loader.Join();
            }

            if (ActiveMission != null)
                UnloadCurrentStage();

            EntityManager.RemoveAllEntities(true);
            EntityFactory.ClearRecycleBin();
            ShadowManager.Clean();

            // Always disposes the tank at index 0. The loop relies on Dispose taking the tank out
            // of Tank.ActiveTanks and ends only when that list is empty.
            while (Tank.ActiveTanks.Count > 0)
            {
                Tank.ActiveTanks[0].Dispose();
            }

            PowerupTextModule.RecycleAllItems();
            DamageTextModule.RecycleAllItems();
            ScreenAnnouncementModule.RecycleAllItems();

            SingleplayerLoadingBackground = null;
            SoundManager.Clear();

            if (SinglePlayerMenu.IsActive) SinglePlayerMenu.Close();

            EndSong();

            // The session is left before the module-wide content pool is unloaded, and that pool
            // is released last.
            NetworkManager.LeaveGame();
            Content.Unload(ResourcePool.LevelModule);
        }

        public void UpdateSinglePlayer(float elapsed)
        {
            // While the loading screen is active, it takes the whole update. Nothing else runs,
            // including the save check at the end.
            if (SingleplayerLoadingScreen.IsActive)
            {
                SingleplayerLoadingScreen.Update(elapsed);
            }
            else if (!IsLoadingActive)
            {
                if (SingleplayerStageSelector.IsActive)
                {
                    SingleplayerStageSelector.Update(elapsed);
                }
                else
                {
                    if (!IsGamePaused)
                    {
                        // The stage clock stops while a single-player overlay is active, but
                        // entities still update below.
                        if (!IsSinglePlayerOverlayActive) CurrentStageDuration += elapsed;
                        // The display string is rebuilt only when the whole minutes or seconds
                        // change. For example, 75.4 seconds gives Minutes 1 and Seconds 15, so it
                        // shows "1:15". TimeSpan.Minutes runs from 0 to 59, so runs of an hour or
                        // more show only the leftover minutes.
                        TimeSpan ts = TimeSpan.FromSeconds(CurrentStageDuration);

                        if (CurrentStageTimeSpan.Seconds != ts.Seconds || CurrentStageTimeSpan.Minutes != ts.Minutes)
                        {
                            CurrentStageTimeSpan = ts;
                            CurrentStageTimeString = string.Format("{0}:{1:00}", CurrentStageTimeSpan.Minutes, CurrentStageTimeSpan.Seconds);
                        }

                        // Fires once per attempt when the clock reaches the bronze time. The flag
                        // is reset only in RefreshStage.
                        if (CurrentStageDuration >= CurrentStageBronzeTime && !SinglePlayerBuzzerSounded)
                        {
                            SinglePlayerOutOfTimeDisplay.Activate(SingleplayerStageCache[SingleplayerStage], CurrentStageTargets);
                            OutOfTimeBuzzer.Play();
                            SinglePlayerBuzzerSounded = true;
                        }

                        if (SinglePlayerTank.IsDestroyed)
                        {
                            // The respawn countdown runs only while the tank is destroyed. The
                            // tank reappears at its controlling player's spawn point 0 once the
                            // countdown reaches zero.
                            SinglePlayerTank.UpdateRespawn(elapsed);
                            if (SinglePlayerTank.TimeToRespawn <= 0) SinglePlayerTank.Respawn(SinglePlayerTank.ControllingPlayer.GetSpawnPoint(0));
                        }

                        EntityManager.Update(elapsed);
                        PhysicsSimulator.Update(elapsed);

                        DamageTextModule.Update(elapsed);
                        PowerupTextModule.Update(elapsed);
                        ScreenAnnouncementModule.Update(elapsed);

                        // Runs from the last index down. If Remove takes an entity out of
                        // ActiveEntities, the entities not yet visited keep their indices.
                        for (int i = EntityManager.ActiveEntities.Count - 1; i >= 0; i--)
                        {
                            Entity e = EntityManager.ActiveEntities[i];

                            // Network shadows that have not yet received a sync are skipped
                            // entirely.
                            if (e.IsNetworkShadow && !e.ReceivedNetworkSync) continue;

                            if (e.Position.Y < -5000)
                                e.Remove();

                            if (e.CollisionGeometry != null)
                            {
                                // Entities with flag bit 32 are removed once their bounding box
                                // lies entirely past the left edge (Max.X < 0) or the right edge
                                // (Min.X > mission width).
                                if (((int)e.Flags & 32) == 32 &&
                                    (e.CollisionGeometry.AABB.Max.X < 0 || e.CollisionGeometry.AABB.Min.X > ActiveMission.MissionSize.X))
                                {
                                    e.Remove();
                                }
                                else if (((int)e.Flags & 8) == 8 && e.CollisionGeometry.AABB.Min.X < 96f)
                                {
                                    e.Move(96f - e.CollisionGeometry.AABB.Min.X, 0);
                                    if (e.LinearVelocity.X < 0) e.LinearVelocity = new Vector2(e.LinearVelocity.X * -e.CollisionGeometry.RestitutionCoefficient, e.LinearVelocity.Y);
                                }
                                else if (((int)e.Flags & 8) == 8 && e.CollisionGeometry.AABB.Max.X > ActiveMission.MissionSize.X - 96f)
                                {
                                    e.Move((ActiveMission.MissionSize.X - 96f) - e.CollisionGeometry.AABB.Max.X, 0);
                                    if (e.LinearVelocity.X > 0) e.LinearVelocity = new Vector2(e.LinearVelocity.X * -e.CollisionGeometry.RestitutionCoefficient, e.LinearVelocity.Y);
                                }

                                // Flag bit 16 clamps the top of the box to Y = 35 and reflects
                                // upward velocity the same way. This test is separate from the
                                // side checks, so one entity can be corrected on both axes in the
                                // same frame.
                                if (((int)e.Flags & 16) == 16 && e.CollisionGeometry.AABB.Min.Y < 35f)
                                {
                                    e.Move(0, 35f - e.CollisionGeometry.AABB.Min.Y);
                                    if (e.LinearVelocity.Y < 0) e.LinearVelocity = new Vector2(e.LinearVelocity.X, e.LinearVelocity.Y * -e.CollisionGeometry.RestitutionCoefficient);
                                }
                            }
                        }
                    }

                    // The menu and overlays below still update while the game is paused, but Start
                    // opens the menu only when play is not paused.
                    if (SinglePlayerMenu.IsActive) SinglePlayerMenu.Update(elapsed);
                    else if (!IsGamePaused)
                    {
                        if (MasterPlayerInput.ButtonStart.IsNewlyPressed)
                            SinglePlayerMenu.Activate(MasterPlayer);
                    }

                    if (SinglePlayerObjectiveDisplay.IsActive) SinglePlayerObjectiveDisplay.Update(elapsed);
                    if (SinglePlayerOutOfTimeDisplay.IsActive) SinglePlayerOutOfTimeDisplay.Update(elapsed);
                    if (SingleplayerExitDisplay.IsActive) SingleplayerExitDisplay.Update(elapsed);

                }

                // Checked every frame outside the loading screen, including during the stage
                // selector, so any change marked as needing a save is written promptly.
                if (SingleplayerSaveCache.NeedSave) SingleplayerSaveCache.Save();
            }
        }

        private void DrawSinglePlayer()
        {
            if (SingleplayerLoadingScreen.IsActive)
            {
                SingleplayerLoadingScreen.Draw();
            }
            else if (IsSinglePlayerLoading == false && SingleplayerStageSelector.IsActive)
            {
                SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
                SingleplayerStageSelector.Draw();
                SpriteBatch.End();
            }
            else if (IsSinglePlayerLoading == false && IsMissionLoading == false && IsMissionLoaded)
            {
                RenderManager.RenderScreen();

                SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);

                ScreenAnnouncementModule.Draw();

                if (CurrentStageTimeString != null)
                {
                    HUD.Draw();
                    
                    SpriteBatch.Draw(SingleplayerTargetReadoutBackground, new Vector2(240, 57), Color.White);
                    SpriteBatch.DrawString(ScreenFontSmall, CurrentStageTargetString, new Vector2(275, 66), Color.White);

                    SpriteBatch.Draw(SingleplayerTimerReadoutBackground, new Vector2(240, 97), Color.White);
                    SpriteBatch.DrawString(ScreenFontSmall, CurrentStageTimeString, new Vector2(275, 106), Color.White);
                }

                if (SinglePlayerObjectiveDisplay.IsActive) SinglePlayerObjectiveDisplay.Draw();
                if (SinglePlayerOutOfTimeDisplay.IsActive) SinglePlayerOutOfTimeDisplay.Draw();
                if (SingleplayerExitDisplay.IsActive) SingleplayerExitDisplay.Draw();
                if (SinglePlayerMenu.IsActive) SinglePlayerMenu.Draw();

                SpriteBatch.End();
            }
            else if (IsSinglePlayerLoading == false)
            {
                // During a stage load, this shows the loading background if one has been loaded.
                // FinalizeSinglePlayer clears it to null.
                if (SingleplayerLoadingBackground != null)
                {
                    SpriteBatch.Begin();
                    SpriteBatch.Draw(SingleplayerLoadingBackground, new Vector2(0, 210), Color.White);
                    SpriteBatch.End();
                }
            }
        }

        void RenderSinglePlayerScene(Camera c)
        {
            // Draws in world space using the camera transform. Background, entities, effects and
            // foreground are drawn in that order, and the border textures go on top.
            SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, c.Transform);

            ActiveMission.Level.Layout.DrawBackground(SpriteBatch, ActiveMission.Level.Resources, c.ScreenClip, true, true);

            EntityManager.Draw();
            EffectManager.Draw(c.Transform);

            ActiveMission.Level.Layout.DrawForeground(SpriteBatch, ActiveMission.Level.Resources, c.ScreenClip);

            DamageTextModule.Draw();
            PowerupTextModule.Draw();

            SpriteBatch.Draw(ScreenBoundsTexture, Vector2.Zero, Color.White);

            // Missions taller than 2048 units get a second copy of each border texture. On the
            // left the copy is at BottomLeftScreenBorder, and on the right it is at Y = 2048.
            if (ActiveMission.MissionSize.Y > 2048f)
            {
                SpriteBatch.Draw(ScreenBoundsTexture, BottomLeftScreenBorder, Color.White);
            }

            // The right border is the same texture flipped horizontally and placed 96 units in
            // from the mission's right edge.
            SpriteBatch.Draw(ScreenBoundsTexture, new Vector2(ActiveMission.MissionSize.X - 96f, 0), null, Color.White, 0, Vector2.Zero, 1.0f, SpriteEffects.FlipHorizontally, 1.0f);
            if (ActiveMission.MissionSize.Y > 2048f)
            {
                SpriteBatch.Draw(ScreenBoundsTexture, new Vector2(ActiveMission.MissionSize.X - 96f, 2048f), null, Color.White, 0, Vector2.Zero, 1.0f, SpriteEffects.FlipHorizontally, 1.0f);
            }

            SpriteBatch.End();

            // Post-process effects run after the batch has ended, so they apply to the completed
            // scene.
            EffectManager.ExecutePostProcessEffects(c.Transform);
        }

        void PlaySignSound()
        {
            // The first call plays the sound and keeps the returned instance. Later calls stop
            // that instance if it is not already stopped, then call Resume on it instead of
            // creating a new one.
            if (SignSwapSoundEffectInstance == null) SignSwapSoundEffectInstance = SignSwapSoundEffect.Play(1.0f);
            else
            {
                if (SignSwapSoundEffectInstance.State != SoundState.Stopped) SignSwapSoundEffectInstance.Stop();
                SignSwapSoundEffectInstance.Resume();
            }
        }
    }

}
