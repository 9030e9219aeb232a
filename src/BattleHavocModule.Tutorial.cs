/*
 * Runs the single-player tutorial. A background thread loads the tutorial level, the player's
 * tank, the instruction textures and the HUD, while UpdateTutorial and DrawTutorial run each frame
 * and show a loading image until the load finishes. Progress is held in CurrentTutorialStep.
 * AdvanceTutorial moves it forward when a waypoint is reached, the camera reaches a set range, the
 * chain gun is selected or seven targets are destroyed. It slides the instruction panel off
 * screen, lets OnAdvanceTutorial act on the finished step and increment it, then slides the panel
 * back. The loader thread and the frame loop share the IsMissionLoading and IsMissionLoaded flags
 * and lock on ActiveMission, and FinalizeTutorial joins the loader before tearing everything down.
 */
namespace BattleHavoc
{
    using System;
    using System.Threading;
    using BattleHavoc.Game.Entities;
    using BattleHavoc.Game.Entities.Units;
    using BattleHavoc.Game.HUD;
    using BattleHavoc.Game.Module.Menu;
    using BattleHavoc.Game.Objects.Devices.Types;
    using DreamscapeEngine;
    using DreamscapeEngine.Animation;
    using DreamscapeEngine.Drawing;
    using DreamscapeEngine.Game;
    using DreamscapeEngine.Game.Entities;
    using DreamscapeEngine.Game.Entities.Management;
    using DreamscapeEngine.Game.Level;
    using DreamscapeEngine.Game.Objects.Devices;
    using DreamscapeEngine.Game.Objects.Devices.Management;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// Main game module.
    /// </summary>
    internal partial class BattleHavocModule
    {
        /// <summary>
        /// Starts the tutorial load on a new thread and returns at once. It throws if a mission is
        /// already loading or loaded, so FinalizeTutorial must have cleared IsMissionLoaded before
        /// the tutorial can be loaded again.
        /// </summary>
        private void LoadTutorial()
        {
            if (this.IsMissionLoading || this.IsMissionLoaded)
            {
                throw new Exception("Mission is loading or already loaded.");
            }

            // The flag and the loading background are set on the calling thread before the loader
            // starts, so DrawTutorial's loading branch has its image from the first frame.
            this.IsMissionLoading = true;
            this.TutorialLoadingBackground = this.Content.Load<Texture2D>(ResourcePool.Gamemodes, @"Textures\Interface\Tutorial\loading_bg");
            this.RenderManager.RenderScene = RenderTutorialScene;

            // Everything below runs on the loader thread. The frame loop does nothing with the
            // mission until IsMissionLoaded is set at the end of this delegate.
            ThreadStart starter = delegate
            {
                // Pins the loader thread to hardware thread 3 through the platform's affinity
                // call.
                Thread.CurrentThread.SetProcessorAffinity(new[] { 3 });
                this.Players.SetPresenceMode(GamerPresenceMode.TutorialMode);
                this.NetworkManager.CreateSinglePlayerGame(4, 4);
                // Resets all tutorial progress fields so that a second run of the tutorial starts
                // from a clean state.
                this.TutorialTimer = 0;
                this.TutorialDetectedChainGun = false;
                this.TutorialDetectedGuidedMissile = false;
                this.TutorialDetectedGrenade = false;
                this.TutorialDetectedOrbitalLaser = false;
                this.TutorialDetectedDefaultWeapon = false;
                this.TutorialTargetsInView = false;
                this.TutorialTargetsDestroyed = 0;

                this.PreloadGameResources();
                this.PreloadGameEntities();
                this.PreloadWeaponEffects();
                this.PreloadSoundEffects();
                // The checkpoint and target entity types used only by the tutorial are preloaded
                // here, along with the shared game resources.
                this.EntityFactory.PreloadEntity("TutorialCheckpoint");
                this.EntityFactory.PreloadEntity("TutorialTarget");
                this.ActiveMission = this.ParentGame.ResourceManager.Load<Mission>(ResourcePool.Layouts, "Levels\\tutorial_level");
                this.ActiveMission.Load(this);

                this.TutorialInstructionBackground = this.Content.Load<Texture2D>(
                    ResourcePool.Gamemodes, @"Textures\Interface\Tutorial\instruction_panel");
                this.HUD = new GameHUD(this);
                this.GameMenu = new IGMenu(this);
                // Builds the per-step instruction textures and resets CurrentTutorialStep.
                // DrawTutorial indexes these, and it only does so once IsMissionLoaded is true.
                this.InitializeTutorialSteps();
                
                this.ScreenBoundsTexture = this.Content.Load<Texture2D>(ResourcePool.Gamemodes, @"Textures\Interface\screen_bounds");
                this.SignSwapSoundEffect = this.Content.Load<SoundEffect>(ResourcePool.Gamemodes, @"Sounds\Objects\sign_swap");

                // The tank is requested for MasterPlayer and placed at that player's first spawn
                // point. It starts with jump jets disabled, and OnAdvanceTutorial enables and
                // disables them as the steps require.
                this.TutorialTank = this.EntityFactory.Request(EntityTypeLibrary.GetType("Tank"), MasterPlayer, 0) as Tank;
                this.TutorialTank.DisableJumpJets(0);
                this.TutorialTank.SetPosition(MasterPlayer.GetSpawnPoint(0));
                this.TutorialTank.Implement();
                this.EntityManager.RegisterEntity(this.TutorialTank);

                this.ControllerOverlayTexture = this.Content.Load<Texture2D>(ResourcePool.Gamemodes, @"Textures\Interface\Tutorial\controls_panel"); 

                this.TutorialPopupInstruction2 = this.Content.Load<Texture2D>(ResourcePool.Gamemodes, @"Textures\Interface\Tutorial\instructions_2");
                this.TutorialPopupInstruction3 = this.Content.Load<Texture2D>(ResourcePool.Gamemodes, @"Textures\Interface\Tutorial\instructions_3");
                this.TutorialPopupInstruction4 = this.Content.Load<Texture2D>(ResourcePool.Gamemodes, @"Textures\Interface\Tutorial\instructions_4");
                this.TutorialPopupInstruction5 = this.Content.Load<Texture2D>(ResourcePool.Gamemodes, @"Textures\Interface\Tutorial\instructions_5");

                this.TutorialPopupInstruction7 = this.Content.Load<Texture2D>(ResourcePool.Gamemodes, @"Textures\Interface\Tutorial\instructions_7");
                this.TutorialPopupInstruction8 = this.Content.Load<Texture2D>(ResourcePool.Gamemodes, @"Textures\Interface\Tutorial\instructions_8");

                this.TutorialPopupInstruction10 = this.Content.Load<Texture2D>(ResourcePool.Gamemodes, @"Textures\Interface\Tutorial\instructions_10");
                this.TutorialPopupInstruction11 = this.Content.Load<Texture2D>(ResourcePool.Gamemodes, @"Textures\Interface\Tutorial\instructions_11");
                this.TutorialPopupInstruction12 = this.Content.Load<Texture2D>(ResourcePool.Gamemodes, @"Textures\Interface\Tutorial\instructions_12");
                this.TutorialPopupInstruction13 = this.Content.Load<Texture2D>(ResourcePool.Gamemodes, @"Textures\Interface\Tutorial\instructions_13");

                this.TutorialPopupInstruction14 = this.Content.Load<Texture2D>(ResourcePool.Gamemodes, @"Textures\Interface\Tutorial\instructions_14");
                this.TutorialPopupInstruction16 = this.Content.Load<Texture2D>(ResourcePool.Gamemodes, @"Textures\Interface\Tutorial\instructions_16");
                this.TutorialPopupInstruction18 = this.Content.Load<Texture2D>(ResourcePool.Gamemodes, @"Textures\Interface\Tutorial\instructions_18");
                this.TutorialPopupInstruction19 = this.Content.Load<Texture2D>(ResourcePool.Gamemodes, @"Textures\Interface\Tutorial\instructions_19");
                this.TutorialPopupInstruction20 = this.Content.Load<Texture2D>(ResourcePool.Gamemodes, @"Textures\Interface\Tutorial\instructions_20");

                this.TutorialPopupInstruction21 = this.Content.Load<Texture2D>(ResourcePool.Gamemodes, @"Textures\Interface\Tutorial\instructions_21");

                this.TutorialPopupDefaultWeapon = this.Content.Load<Texture2D>(ResourcePool.Gamemodes, @"Textures\Interface\Tutorial\weapon_defaultweapon");
                this.TutorialPopupChainGun1 = this.Content.Load<Texture2D>(ResourcePool.Gamemodes, @"Textures\Interface\Tutorial\weapon_chaingun1");
                this.TutorialPopupChainGun2 = this.Content.Load<Texture2D>(ResourcePool.Gamemodes, @"Textures\Interface\Tutorial\weapon_chaingun2");
                this.TutorialPopupGrenade = this.Content.Load<Texture2D>(ResourcePool.Gamemodes, @"Textures\Interface\Tutorial\weapon_grenade");
                this.TutorialPopupGuidedMissile1 = this.Content.Load<Texture2D>(ResourcePool.Gamemodes, @"Textures\Interface\Tutorial\weapon_guidedmissile1");
                this.TutorialPopupGuidedMissile2 = this.Content.Load<Texture2D>(ResourcePool.Gamemodes, @"Textures\Interface\Tutorial\weapon_guidedmissile2");
                this.TutorialPopupOrbitalLaser = this.Content.Load<Texture2D>(ResourcePool.Gamemodes, @"Textures\Interface\Tutorial\weapon_orbitallaser");

                // The "[Y] Show Controls" hint drawn by DrawTutorial. It uses one font for the
                // text and a separate font for button glyphs.
                this.ControllerYText = new TextElement();
                this.ControllerYText.ButtonScale = 0.8f;
                this.ControllerYText.Initialize(
                    this.Content.Load<SpriteFont>(ResourcePool.Interface, @"Fonts\Bionic_18"),
                    this.Content.Load<SpriteFont>(ResourcePool.Interface, @"Fonts\havok_button_font"));
                this.ControllerYText.Position = new Vector2(900, 625);
                this.ControllerYText.Text = "[Y] Show Controls";
                // Starts the session, resets player states and starts the music only after all
                // assets and the tank exist.
                this.NetworkManager.ActiveSession.StartGame();
                this.Players.ResetAllStates();
                this.PlayNextActionSong();

                // IsMissionLoaded is set before IsMissionLoading is cleared, so at no moment are
                // both false. That keeps DrawTutorial in one of its two branches throughout.
                this.IsMissionLoaded = true;
                this.IsMissionLoading = false;

                // The opening popups are queued only after loading completes, so they appear over
                // the running level.
                this.ShowOnStartPopup();
            };
            // The thread is kept in a field so FinalizeTutorial can Join it if teardown starts
            // mid-load.
            this.t_mission_loader = new Thread(starter);
            this.t_mission_loader.Start();
        }

        /// <summary>
        /// Queues the controls panel followed by instruction images 2 to 5, in that order. It runs
        /// once, at the end of loading.
        /// </summary>
        private void ShowOnStartPopup()
        {
            this.ImageOverlayManager.PushOverlay(this.ControllerOverlayTexture);
            this.ImageOverlayManager.PushOverlay(this.TutorialPopupInstruction2);
            this.ImageOverlayManager.PushOverlay(this.TutorialPopupInstruction3);
            this.ImageOverlayManager.PushOverlay(this.TutorialPopupInstruction4);
            this.ImageOverlayManager.PushOverlay(this.TutorialPopupInstruction5);
        }

        /// <summary>
        /// Queued by OnAdvanceTutorial when the Driving step finishes.
        /// </summary>
        private void ShowCheckpointOnePopup()
        {
            this.ImageOverlayManager.PushOverlay(this.TutorialPopupInstruction7);
            this.ImageOverlayManager.PushOverlay(this.TutorialPopupInstruction8);
        }

        /// <summary>
        /// Queued by OnAdvanceTutorial when the Shooting step finishes.
        /// </summary>
        private void ShowTargetDestroyedPopup()
        {
            this.ImageOverlayManager.PushOverlay(this.TutorialPopupInstruction10);
            this.ImageOverlayManager.PushOverlay(this.TutorialPopupInstruction11);
            this.ImageOverlayManager.PushOverlay(this.TutorialPopupInstruction12);
            this.ImageOverlayManager.PushOverlay(this.TutorialPopupInstruction13);
        }

        /// <summary>
        /// Queued by OnAdvanceTutorial when the Flying step finishes.
        /// </summary>
        private void ShowCheckpointTwoPopup()
        {
            this.ImageOverlayManager.PushOverlay(this.TutorialPopupInstruction14);
        }

        /// <summary>
        /// Queued by OnAdvanceTutorial when the FlyingMeter step finishes.
        /// </summary>
        private void ShowCheckpointThreePopup()
        {
            this.ImageOverlayManager.PushOverlay(this.TutorialPopupInstruction16);
        }

        /// <summary>
        /// Queued from UpdateTutorial when, during the UseCamera step, the camera's ScreenClip.X
        /// first falls within the target range.
        /// </summary>
        private void ShowCameraLockPopup()
        {
            this.ImageOverlayManager.PushOverlay(this.TutorialPopupInstruction18);
            this.ImageOverlayManager.PushOverlay(this.TutorialPopupInstruction19);
            this.ImageOverlayManager.PushOverlay(this.TutorialPopupInstruction20);
        }

        /// <summary>
        /// Queued by OnAdvanceTutorial when the DestroyTargets step finishes.
        /// </summary>
        private void ShowAllTargetsDestroyedPopup()
        {
            this.ImageOverlayManager.PushOverlay(this.TutorialPopupInstruction21);
        }

        /// <summary>
        /// Exposes the current step's enum value as a byte. DrawTutorial uses it directly as the
        /// index into TutorialSteps, so every step value that can be current while drawing must lie
        /// in 0 to 7.
        /// </summary>
        public byte CurrentTutorialStepIndex
        {
            get
            {
                return (byte)this.CurrentTutorialStep;
            }
        }
        
        /// <summary>
        /// Creates the eight step entries, each holding the instruction texture drawn under the
        /// panel for that step, in step order. It also resets CurrentTutorialStep to Driving.
        /// </summary>
        private void InitializeTutorialSteps()
        {
            this.TutorialSteps = new TutorialStep[8];
            this.CurrentTutorialStep = TutorialStepEnum.Driving;
            this.TutorialSteps[0] = new TutorialStep();
            this.TutorialSteps[0].Instructions = this.Content.Load<Texture2D>(
                ResourcePool.Gamemodes, @"Textures\Interface\Tutorial\1_driving");
            this.TutorialSteps[1] = new TutorialStep();
            this.TutorialSteps[1].Instructions = this.Content.Load<Texture2D>(
                ResourcePool.Gamemodes, @"Textures\Interface\Tutorial\2_shooting");
            this.TutorialSteps[2] = new TutorialStep();
            this.TutorialSteps[2].Instructions = this.Content.Load<Texture2D>(
                ResourcePool.Gamemodes, @"Textures\Interface\Tutorial\3_flying");
            this.TutorialSteps[3] = new TutorialStep();
            this.TutorialSteps[3].Instructions = this.Content.Load<Texture2D>(
                ResourcePool.Gamemodes, @"Textures\Interface\Tutorial\4_flyingmeter");
            this.TutorialSteps[4] = new TutorialStep();
            this.TutorialSteps[4].Instructions = this.Content.Load<Texture2D>(
                ResourcePool.Gamemodes, @"Textures\Interface\Tutorial\5_camera");
            this.TutorialSteps[5] = new TutorialStep();
            this.TutorialSteps[5].Instructions = this.Content.Load<Texture2D>(
                ResourcePool.Gamemodes, @"Textures\Interface\Tutorial\6_weapons");
            this.TutorialSteps[6] = new TutorialStep();
            this.TutorialSteps[6].Instructions = this.Content.Load<Texture2D>(
                ResourcePool.Gamemodes, @"Textures\Interface\Tutorial\7_weapons");
            this.TutorialSteps[7] = new TutorialStep();
            this.TutorialSteps[7].Instructions = this.Content.Load<Texture2D>(
                ResourcePool.Gamemodes, @"Textures\Interface\Tutorial\8_exit");
        }

        /// <summary>
        /// Called with the step number a waypoint belongs to. It returns true when the waypoint is
        /// accepted, either as the finish or as the current step, and false for a waypoint
        /// belonging to any other step, which is then ignored.
        /// </summary>
        public bool OnTutorialWaypointReached(byte stepNum)
        {
            TutorialStepEnum number;

            number = (TutorialStepEnum)stepNum;
            // On Complete, one award is always unlocked and a second only when the truncated timer
            // is below C_SHORT_TUTORIAL_TIME. For example, a timer of 89.9 becomes 89 seconds for
            // both the check and the message.
            if (number == TutorialStepEnum.Complete)
            {
                MasterPlayer.UnlockAward((ushort)5);
                int seconds = (int)this.TutorialTimer;
                if (seconds < C_SHORT_TUTORIAL_TIME)
                {
                    MasterPlayer.UnlockAward((ushort)6);
                }
                string message = String.Format("Congratulations! You have completed the tutorial in {0} seconds! " +
                    "You will now be returned to the main menu.", seconds);
                // The callback ignores which button was pressed, so OK and Cancel both return to
                // the menu.
                MessageBoxResponseDelegate callback = delegate(MessageBoxResponse r)
                {
                    this.GoToState(BattleHavocSystemStates.Menu);
                };
                MessageBox.Show(null, message, MessageBoxButtonLayout.OKCancel, callback);
                return true;
            }
            else
            {
                // A waypoint only counts for the step currently active. The advance is scheduled
                // 0.4 seconds later rather than run immediately.
                if (number == this.CurrentTutorialStep)
                {
                    this.TaskScheduler.ScheduleTask(0.4f, new TaskScheduler.ScheduledTaskDelegate(() =>
                        {
                            this.AdvanceTutorial();
                        }));
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Counts destroyed targets only during the DestroyTargets step; targets destroyed earlier
        /// are not counted. The equality check means the step advances exactly once, on the seventh
        /// target.
        /// </summary>
        public void OnTutorialTargetDestroyed()
        {
            if (this.CurrentTutorialStep == TutorialStepEnum.DestroyTargets)
            {
                this.TutorialTargetsDestroyed++;
                if (this.TutorialTargetsDestroyed == 7)
                {
                    this.AdvanceTutorial();
                }
            }
        }

        /// <summary>
        /// Moves to the next step with an animated panel swap. The panel's Y first animates to
        /// minus its own height, fully above the screen, over 0.3 seconds. Only when that finishes
        /// does OnAdvanceTutorial change the step, so the new instruction texture is swapped in
        /// while hidden. The panel then bounces back to Y = -15 over 0.4 seconds.
        /// </summary>
        public void AdvanceTutorial()
        {
            this.PlaySignSound();
            // The animated member is named by a string here, so it has to match the
            // TutorialInstructionLocation property for the animation to apply.
            this.Animator.Animate(
                this,
                "TutorialInstructionLocation",
                new Vector2(TutorialInstructionLocation.X, -TutorialInstructionBackground.Height),
                0.3f,
                delegate()
                {
                    this.OnAdvanceTutorial();
                    this.Animator.Animate(
                        this,
                        "TutorialInstructionLocation",
                        new Vector2(TutorialInstructionLocation.X, -15),
                        0.4f,
                        null,
                        Curve_BounceIn);
                },
                Curve_BounceOut);
        }

        /// <summary>
        /// Performs the actions tied to finishing the current step, then increments it. Steps with
        /// no case below only increment.
        /// </summary>
        public void OnAdvanceTutorial()
        {
            switch (this.CurrentTutorialStep)
            {
                case TutorialStepEnum.Driving:
                    this.ShowCheckpointOnePopup();
                    break;

                case TutorialStepEnum.Shooting:
                    // Jump jets are unlocked once shooting is done, ready for the flying steps.
                    this.TutorialTank.EnableJumpJets();
                    this.ShowTargetDestroyedPopup();
                    break;

                // Opens the door entity the level registers under reference ID 100.
                case TutorialStepEnum.Flying:
                    (this.EntityManager.GetEntityByReferenceID(100) as TutorialDoor).OpenDoor();
                    this.ShowCheckpointTwoPopup();
                    break;

                case TutorialStepEnum.FlyingMeter:
                    // Jump jets are taken away again after the flying-meter step, before the
                    // camera step.
                    this.TutorialTank.DisableJumpJets(0);
                    this.ShowCheckpointThreePopup();
                    break;

                case TutorialStepEnum.UseCamera:
                    // The camera step hands out the weapons used in the later weapon steps.
                    this.TutorialTank.Inventory.GiveResources(DeviceTypeLibrary.GetType("MachineGunWeapon"), C_PLATFORM_SCREEN_PADDING_Y);
                    this.TutorialTank.Inventory.GiveResources(DeviceTypeLibrary.GetType("GrenadeWeapon"), 5);
                    this.TutorialTank.Inventory.GiveResources(DeviceTypeLibrary.GetType("GuidedMissileWeapon"), 5);
                    this.TutorialTank.Inventory.GiveResources(DeviceTypeLibrary.GetType("OrbitalLaserWeapon"), 5);
                    break;

                // Opens the door entity the level registers under reference ID 101.
                case TutorialStepEnum.SelectChainGun:
                    (this.EntityManager.GetEntityByReferenceID(101) as TutorialDoor).OpenDoor();
                    break;

                case TutorialStepEnum.DestroyTargets:
                    // After all targets are destroyed, jump jets return and the camera flex is
                    // snapped.
                    this.TutorialTank.EnableJumpJets();
                    this.TutorialTank.Camera.SnapFlex();
                    this.ShowAllTargetsDestroyedPopup();
                    break;
            }

            // Incremented after the switch, so each case above matches the step being finished,
            // not the one being entered.
            this.CurrentTutorialStep++;
        }

        /// <summary>
        /// Tears the tutorial down. It first waits for a still-running loader, so loading cannot
        /// race with unloading.
        /// </summary>
        private void FinalizeTutorial()
        { 
            if (this.IsMissionLoading)
            {
                t_mission_loader.Join();
            }

            if (this.ActiveMission != null)
            {
                // Unloads under the same ActiveMission lock that UpdateTutorial and DrawTutorial
                // hold. A frame in progress therefore finishes before the mission goes away, and
                // later frames see null and return.
                lock (this.ActiveMission)
                {
                    this.ActiveMission.UnLoad();
                    this.ActiveMission = null;
                    this.IsMissionLoaded = false;
                }
            }

            this.TutorialSteps = null;
            this.SignSwapSoundEffectInstance = null;
            this.EntityManager.RemoveAllEntities(true);
            this.EntityFactory.ClearRecycleBin();
            this.ShadowManager.Clean();
            // This loop ends only if Dispose takes the tank out of Tank.ActiveTanks; it always
            // disposes the first remaining entry.
            while (Tank.ActiveTanks.Count > 0)
            {
                Tank.ActiveTanks[0].Dispose();
            }
            PowerupTextModule.RecycleAllItems();
            DamageTextModule.RecycleAllItems();
            ScreenAnnouncementModule.RecycleAllItems();
            this.SoundManager.Clear();
            this.EffectManager.ClearGenericEffects();
            this.LoadedMissionEntities.Clear();
            // An open in-game menu is closed so it does not carry over into the next state.
            if (this.GameMenu.IsActive) this.GameMenu.Close();
            this.EndSong();
            
            this.NetworkManager.LeaveGame();

            // The content pools are unloaded last, after the entities, effects and sounds that use
            // them are cleared. TutorialLoadingBackground lives in the Gamemodes pool, which is
            // why DrawTutorial checks IsDisposed on it.
            this.Content.Unload(ResourcePool.Layouts);
            this.Content.Unload(ResourcePool.Gamemodes);
        }

        /// <summary>
        /// Do module game logic.
        /// </summary>
        /// <param name="elapsed">The amount of elapsed seconds since the last frame update.</param>
        public void UpdateTutorial(float elapsed)
        {
            // The mission is assigned on the loader thread before IsMissionLoaded is set. Both
            // checks are needed before the frame logic below runs.
            if (this.ActiveMission == null) return;

            lock (this.ActiveMission)
            {
                if (this.IsMissionLoaded)
                {
                    this.EntityManager.Update(elapsed);
                    this.PhysicsSimulator.Update(elapsed);
                    this.DamageTextModule.Update(elapsed);
                    this.PowerupTextModule.Update(elapsed);

                    // Iterates from the end, which keeps the loop valid if Remove takes an entity
                    // out of ActiveEntities immediately.
                    for (int i = this.EntityManager.ActiveEntities.Count - 1; i >= 0; i--)
                    {
                        var entity = this.EntityManager.ActiveEntities[i];

                        // Network shadows that have not yet received a sync are left alone, since
                        // their position is not yet meaningful.
                        if (entity.IsNetworkShadow && !entity.ReceivedNetworkSync)
                        {
                            continue;
                        }

                        // Anything that has fallen below Y = -5000 is removed.
                        if (entity.Position.Y < -5000)
                        {
                            entity.Remove();
                        }

                        if (entity.CollisionGeometry != null)
                        {
                            // Entities flagged DestroyOnOutOfBounds are removed once their box
                            // lies wholly left of 0 or wholly right of MissionSize.X. Otherwise,
                            // the CheckLevelBoundaryX checks below apply.
                            if ((entity.Flags & EntityFlags.DestroyOnOutOfBounds) == EntityFlags.DestroyOnOutOfBounds
                                && (entity.CollisionGeometry.AABB.Max.X < 0 || entity.CollisionGeometry.AABB.Min.X > this.ActiveMission.MissionSize.X))
                            {
                                entity.Remove();
                            }
                            else if ((entity.Flags & EntityFlags.CheckLevelBoundaryX) == EntityFlags.CheckLevelBoundaryX
                                && entity.CollisionGeometry.AABB.Min.X < 96f)
                            {
                                // Pushes the entity back to a 96-unit margin and reflects
                                // inward-moving velocity scaled by restitution. For example, Min.X
                                // = 90 moves it +6, and an X velocity of -200 with restitution 0.5
                                // becomes +100.
                                entity.Move(96f - entity.CollisionGeometry.AABB.Min.X, 0);
                                if (entity.LinearVelocity.X < 0)
                                    entity.LinearVelocity = new Vector2(entity.LinearVelocity.X * -entity.CollisionGeometry.RestitutionCoefficient,
                                                                        entity.LinearVelocity.Y);
                            }
                            else if ((entity.Flags & EntityFlags.CheckLevelBoundaryX) == EntityFlags.CheckLevelBoundaryX
                                && entity.CollisionGeometry.AABB.Max.X > this.ActiveMission.MissionSize.X - 96f)
                            {
                                // Mirrors the left-edge case at MissionSize.X - 96. With a mission
                                // width of 4000 and Max.X = 3910, the entity moves by -6.
                                entity.Move((this.ActiveMission.MissionSize.X - 96f) - entity.CollisionGeometry.AABB.Max.X, 0);
                                if (entity.LinearVelocity.X > 0)
                                    entity.LinearVelocity = new Vector2(entity.LinearVelocity.X * -entity.CollisionGeometry.RestitutionCoefficient,
                                                                        entity.LinearVelocity.Y);
                            }

                            // Checked separately from the X branches. A box whose Min.Y is below
                            // 35 is pushed back up to 35, and negative Y velocity is reflected by
                            // restitution.
                            if ((entity.Flags & EntityFlags.CheckLevelBoundaryY) == EntityFlags.CheckLevelBoundaryY
                                && entity.CollisionGeometry.AABB.Min.Y < 35f)
                            {
                                entity.Move(0, 35f - entity.CollisionGeometry.AABB.Min.Y);
                                if (entity.LinearVelocity.Y < 0)
                                    entity.LinearVelocity = new Vector2(entity.LinearVelocity.X,
                                                                        entity.LinearVelocity.Y * -entity.CollisionGeometry.RestitutionCoefficient);
                            }
                        }
                    }

                    // The UseCamera step advances when the camera's ScreenClip.X is between 960
                    // and 1049 inclusive. TutorialTargetsInView stops this from firing again on
                    // every frame while the panel animation delays the actual step change.
                    if (this.CurrentTutorialStep == TutorialStepEnum.UseCamera && !this.TutorialTargetsInView)
                    {
                        if (this.TutorialTank.Camera.ScreenClip.X >= 960f
                            && this.TutorialTank.Camera.ScreenClip.X <= 1049f)
                        {
                            this.ShowCameraLockPopup();                            
                            this.AdvanceTutorial();
                            this.TutorialTargetsInView = true;
                            // The flex offset at the moment the targets came into view is stored.
                            // The later steps keep snapping the camera back to it.
                            DesiredFlexOffset = TutorialTank.Camera.FlexOffset;
                        }
                    }
                    else if (this.CurrentTutorialStep == TutorialStepEnum.SelectChainGun)
                    {
                        // TutorialDetectedChainGun guards against repeated advances and popups
                        // while the step change is still pending.
                        if (!this.TutorialDetectedChainGun && this.TutorialTank.Inventory.CurrentWeapon is MachineGunWeapon)
                        {
                            this.AdvanceTutorial();
                            this.ImageOverlayManager.PushOverlay(this.TutorialPopupChainGun1);
                            this.ImageOverlayManager.PushOverlay(this.TutorialPopupChainGun2);
                            this.TutorialDetectedChainGun = true;
                        }
                    }
                    else if (this.TutorialTank != null && this.TutorialTank.Inventory.CurrentWeapon.ResourceType == DeviceResourceType.Ammunition
                        && this.TutorialTank.Inventory.CurrentWeapon.ResourceLevel == 1)
                    {
                        this.TutorialTank.Inventory.CurrentWeapon.FillResources();
                    }

                    // During DestroyTargets, each weapon type shows its explanation popup the
                    // first time it is selected, and once only, through its detected flag.
                    if (this.CurrentTutorialStep == TutorialStepEnum.DestroyTargets)
                    {
                        if (!this.TutorialDetectedDefaultWeapon && this.TutorialTank.Inventory.CurrentWeapon is DefaultWeapon)
                        {
                            this.ImageOverlayManager.PushOverlay(this.TutorialPopupDefaultWeapon);
                            this.TutorialDetectedDefaultWeapon = true;
                        }
                        if (!this.TutorialDetectedGrenade && this.TutorialTank.Inventory.CurrentWeapon is GrenadeWeapon)
                        {
                            this.ImageOverlayManager.PushOverlay(this.TutorialPopupGrenade);
                            this.TutorialDetectedGrenade = true;
                        }
                        if (!this.TutorialDetectedGuidedMissile && this.TutorialTank.Inventory.CurrentWeapon is GuidedMissileWeapon)
                        {
                            this.ImageOverlayManager.PushOverlay(this.TutorialPopupGuidedMissile1);
                            this.ImageOverlayManager.PushOverlay(this.TutorialPopupGuidedMissile2);
                            this.TutorialDetectedGuidedMissile = true;
                        }
                        if (!this.TutorialDetectedOrbitalLaser && this.TutorialTank.Inventory.CurrentWeapon is OrbitalLaserWeapon)
                        {
                            this.ImageOverlayManager.PushOverlay(this.TutorialPopupOrbitalLaser);
                            this.TutorialDetectedOrbitalLaser = true;
                        }
                    }

                    // In the last two steps, the camera flex is pulled back to DesiredFlexOffset
                    // whenever it drifts. This is skipped while the camera is following a
                    // temporary target or returning from one.
                    if ((this.CurrentTutorialStep == TutorialStepEnum.DestroyTargets || this.CurrentTutorialStep == TutorialStepEnum.SelectChainGun)
                        && this.TutorialTank.Camera.FlexOffset != this.DesiredFlexOffset
                        && this.TutorialTank.Camera.TemporaryTarget == null && !this.TutorialTank.Camera.ReturningToTarget)
                    {
                        this.TutorialTank.Camera.SnapFlexTo(this.DesiredFlexOffset);
                    }

                    if (this.TutorialTank != null)
                    {
                        // The MessageBox.IsVisible check keeps the message from being reopened
                        // each frame while the tank stays destroyed. Either button repairs the
                        // tank.
                        if (this.TutorialTank.IsDestroyed && !MessageBox.IsVisible)
                        {
                            string message;
                            message = "You have destroyed yourself! Because this is the tutorial your tank " +
                                "will automatically be restored to full health. If this were a real game you " +
                                "would need to wait until the next round.";
                            MessageBoxResponseDelegate callback = delegate(MessageBoxResponse r)
                            {
                                this.TutorialTank.DamageModule.Repair();
                            };
                            MessageBox.Show(null, message, MessageBoxButtonLayout.OKCancel, callback);
                        }
                    }

                    // Time accumulates only while the step's numeric value is above zero. The
                    // total is what OnTutorialWaypointReached reports and compares on completion.
                    if (this.CurrentTutorialStep > 0)
                    {
                        this.TutorialTimer += elapsed;
                    }

                    // An open menu takes the update. Otherwise Start opens it, unless the game is
                    // paused.
                    if (this.GameMenu.IsActive) this.GameMenu.Update(elapsed);
                    else if (!this.IsGamePaused)
                    {
                        if (MasterPlayerInput.ButtonStart.IsNewlyPressed)
                        {
                            this.GameMenu.Activate(MasterPlayer);
                        }
                    }
                    if (!this.IsGamePaused)
                    {
                        // The Y press is consumed through VoidLastPress before the controls panel
                        // is pushed again.
                        if (MasterPlayerInput.ButtonY.IsNewlyPressed)
                        {
                            MasterPlayerInput.ButtonY.VoidLastPress();
                            this.ImageOverlayManager.PushOverlay(this.ControllerOverlayTexture);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draw tutorial-mode graphics.
        /// </summary>
        private void DrawTutorial()
        {
            // Draws the level and tutorial overlay once loaded, or the loading image while the
            // loader thread runs. When neither flag is set, it draws nothing.
            if (this.IsMissionLoaded)
            {
                if (this.ActiveMission == null) return;

                // Held for the whole frame's drawing, so FinalizeTutorial cannot unload the
                // mission partway through.
                lock (this.ActiveMission)
                {
                    this.RenderManager.RenderScreen();

                    // draw overlay
                    this.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);

                    if (this.GameMenu.IsActive) this.GameMenu.Draw();

                    ScreenAnnouncementModule.Draw();

                    // The instruction panel is hidden while the camera is following a temporary
                    // target. The current step's text is drawn 92 units below the panel's top
                    // edge, so it moves with the panel animation.
                    if (this.TutorialTank.Camera.TemporaryTarget == null)
                    {
                        this.SpriteBatch.Draw(this.TutorialInstructionBackground,
                                          this.TutorialInstructionLocation, Color.White);
                        this.SpriteBatch.Draw(this.TutorialSteps[this.CurrentTutorialStepIndex].Instructions,
                            new Vector2(this.TutorialInstructionLocation.X, this.TutorialInstructionLocation.Y + 92), Color.White);
                    }
                    // The "[Y] Show Controls" hint is only drawn while the game is not paused.
                    if (!this.IsGamePaused)
                    {
                        this.ControllerYText.Draw(this.SpriteBatch, Color.White);
                    }
                    this.SpriteBatch.End();
                }
            }
            else if (this.IsMissionLoading)
            {
                // The image may already be disposed if the Gamemodes content pool was unloaded, so
                // it is drawn only while still valid.
                if (this.TutorialLoadingBackground != null && !this.TutorialLoadingBackground.IsDisposed)
                {
                    this.SpriteBatch.Begin();
                    this.SpriteBatch.Draw(this.TutorialLoadingBackground, new Vector2(0, 210), Color.White);
                    this.SpriteBatch.End();
                }
            }
        }
    }
}
