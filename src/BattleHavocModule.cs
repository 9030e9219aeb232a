/*
 * Sets up the game module: the constructor loads fonts, textures, curves and text modules,
 * registers network message handlers and the default award list, subscribes to game start and then
 * enters the Intro state. LoadGame and UnloadGame add and remove the entity and device plugins
 * around a session. The pause and loading properties combine the base flags with module-specific
 * flags, so a pending state change or a loading mission also pauses play. The Animate overloads
 * let the animator write a handful of public fields by name. FadeOut and FadeIn drive OverlayColor
 * through that path and share flags so that starting one cancels the other.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Input;

using DreamscapeEngine;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Level;
using DreamscapeEngine.Game.Objects;
using DreamscapeEngine.Game.Entities;

using DreamscapeEngine.Physics;

using DreamscapeEngine.Drawing;
using DreamscapeEngine.Drawing.Sprites;

using DreamscapeEngine.Animation;

using BattleHavoc.Game.Entities.Management;
using BattleHavoc.Game.Objects.Devices.Management;

using BattleHavoc.Networking;
using DreamscapeEngine.Networking;
using DreamscapeEngine.Networking.Messaging;

using DE = DreamscapeEngine;

using BattleHavoc.Game.Module.Singleplayer;

using BattleHavoc.Game.Effects;
using BattleHavoc.Game.Entities.Projectiles;
using BattleHavoc.Game.Entities.Units;
using DreamscapeEngine.Game.Entities.Objects;

using BattleHavoc.Game.Module.Menu;

using DreamscapeEngine.Game.Damage;

using BattleHavoc.Game.HUD;
using BattleHavoc.Game;
using DreamscapeEngine.Effects;

namespace BattleHavoc
{
    internal partial class BattleHavocModule : GameModule, IAnimatable
    {
        /// <summary>
        /// Set to true by SignedInGamer_SignedOut when the master player signs out past the
        /// SaveLoad state; nothing in this file resets it.
        /// </summary>
        private bool ForceReturnToMenu = false;

        /// <summary>
        /// The Animate overloads compare against these entries by index, so the order is part of
        /// the contract: 0 and 2 to 3 take Vector4 colors, 1 takes a float and 4 takes a Vector2.
        /// Reordering or inserting entries silently changes which field each overload writes.
        /// </summary>
        private string[] m_animatable_fields = new string[]
        {
            "OverlayColor",
            "LogoScale",
            "TextureDrawColor",
            "EyeDrawColor",
            "TutorialInstructionLocation"
        };
        #region Common

        public override void InitializePhysics()
        {
            // Gravity of 400 along positive Y, which points down the screen in XNA coordinates.
            PhysicsSimulator = new DreamscapeEngine.Physics.PhysicsSimulator(new Vector2(0, 400));
            // Disabling the inactivity controller keeps the simulator from acting on bodies that
            // sit idle.
            PhysicsSimulator.InactivityController.Enabled = false;
        }

        public override void LoadGame()
        {
            // The same plugin instances are removed in UnloadGame, which is why they are held in
            // fields rather than created per call.
            this.EntityFactory.AddPlugin(EntityPlugin);
            this.DeviceFactory.AddPlugin(DevicePlugin);

            //Load our tank object to preload tank resources
            //(Particles mostly)
            new Tank(this, null);
            // Clearing ActiveTanks discards any entry the throwaway tank may have left, so no
            // phantom tank is counted when play starts.
            BattleHavoc.Game.Entities.Units.Tank.ActiveTanks.Clear();
        }
        public override void UnloadGame()
        {
            this.EntityFactory.RemovePlugin(EntityPlugin);
            this.DeviceFactory.RemovePlugin(DevicePlugin);

            // Ends whatever state is current, with None as the next state, before the base class
            // unloads.
            EndState(SystemState, BattleHavocSystemStates.None);
            base.UnloadGame();
        }

        /// <summary>
        /// Gamers can be added in every state except MultiPlayer.
        /// </summary>
        public override bool CanAddGamers { get { return !(SystemState == BattleHavocSystemStates.MultiPlayer); } }

        public override bool IsGamePaused
        {
            get
            {
                // Any one of four sources pauses the game. Because IsLoadingActive includes a
                // pending state change, play is also paused while a transition is queued.
                return base.IsGamePaused || ImageOverlayManager.IsOverlayActive || IsLoadingActive ||
                    this.CheckCurrentStatePauseConditions();
            }
            protected set
            {
                // Only the base flag is written. The getter can still report true through the
                // other conditions, so setting false does not guarantee the game runs.
                base.IsGamePaused = value;
            }
        }

        private bool CheckCurrentStatePauseConditions()
        {
            // SinglePlayer is the only state with its own pause condition; every other state falls
            // through to false.
            switch (this.SystemState)
            {
                case BattleHavocSystemStates.SinglePlayer:
                    return this.IsSinglePlayerPaused;
            }

            return false;
        }

        public override bool IsLoadingActive
        {
            get
            {
                // For example, with nothing loading but PendingSystemState set to Intro, this
                // returns true until the pending state is cleared back to None.
                return base.IsLoadingActive || IsMissionLoading || IsSinglePlayerLoading || PendingSystemState != BattleHavocSystemStates.None;
            }
            set
            {
                // As with IsGamePaused, only the base flag is stored; the mission, single-player
                // and pending-state conditions still apply when read.
                base.IsLoadingActive = value;
            }
        }



        /// <summary>
        /// Exposes the same array instance, so a caller that modifies it changes what the Animate
        /// overloads match against.
        /// </summary>
        public string[] AnimatableFields { get { return m_animatable_fields; } }

        public void Animate(string property, float value)
        {
            // Only index 1, LogoScale, is handled here. Any other name, including a valid field
            // animated with the wrong value type, throws NotImplementedException.
            if (property == m_animatable_fields[1])
                LogoScale = value;
            else throw new NotImplementedException("This property has not been implemented for animation!");
        }
        public void Animate(string property, Vector2 value)
        {
            // Only index 4, TutorialInstructionLocation, accepts a Vector2.
            if (property == m_animatable_fields[4])
                TutorialInstructionLocation = value;
            else throw new NotImplementedException("This property has not been implemented for animation!");
        }
        public void Animate(string property, Vector3 value)
        {
            // None of the animatable fields is a Vector3, so every call throws.
            throw new NotImplementedException("This property has not been implemented for animation!");
        }
        public void Animate(string property, Vector4 value)
        {
            // Handles the three color fields. XNA's Color(Vector4) reads each component in the 0
            // to 1 range, so the animator interpolates colors as normalized RGBA.
            if (property == m_animatable_fields[0])
                OverlayColor = new Color(value);
            else if (property == m_animatable_fields[2])
                TextureDrawColor = new Color(value);
            else if (property == m_animatable_fields[3])
                EyeDrawColor = new Color(value);
            else throw new NotImplementedException("This property has not been implemented for animation!");
        }

        /// <summary>
        /// Each running fade keeps its animation ID and an in-progress flag so the opposite fade
        /// can cancel it.
        /// </summary>
        private uint FadingToBlackID = 0;
        private bool IsFadingToBlack = false;
        private uint FadingToScreenID = 0;
        private bool IsFadingToScreen = false;
        /// <summary>
        /// Becomes true when FadeOut starts and returns to false only after a FadeIn runs to
        /// completion, so a partly faded overlay is still drawn.
        /// </summary>
        private bool DrawOverlay = false;
        public Color OverlayColor = Color.TransparentBlack;
        /// <summary>
        /// Animates OverlayColor to opaque black over 0.25 and calls finishEvent when the animation
        /// finishes. A running fade-in is cancelled first, so the fade-out starts from whatever
        /// partial color it had reached.
        /// </summary>
        internal void FadeOut(AnimationInstance.AnimationFinishedDelegate finishEvent)
        {
            // A second FadeOut while one is already running returns here without registering its
            // finishEvent, so that callback never runs.
            if (IsFadingToBlack) return;
            if (IsFadingToScreen)
            {
                Animator.CancelAnimation(FadingToScreenID);
                IsFadingToScreen = false;
            }

            DrawOverlay = true;
            IsFadingToBlack = true;
            // The completion delegate clears IsFadingToBlack before invoking finishEvent, so the
            // callback can start FadeIn without being rejected by the in-progress check.
            FadingToBlackID = Animator.Animate(this, "OverlayColor", Color.Black, 0.25f, delegate
            {
                IsFadingToBlack = false;
                if (finishEvent != null) finishEvent();
            }, null, true);
        }

        internal void FadeIn(AnimationInstance.AnimationFinishedDelegate finishEvent)
        {
            // When a fade-in is already running or no overlay is shown, finishEvent is called
            // right away and nothing is animated. This lets callers chain on it whether or not a
            // fade-out happened first.
            if (IsFadingToScreen || !DrawOverlay)
            {
                if (finishEvent != null) finishEvent();
                return;
            }
            
            if (IsFadingToBlack)
            {
                // Cancelling mid fade-out means OverlayColor animates back to transparent from its
                // current partial value. For example, FadeIn called halfway through FadeOut
                // returns the overlay to transparent from half-black.
                Animator.CancelAnimation(FadingToBlackID);
                IsFadingToBlack = false;
            }

            IsFadingToScreen = true;
            // Animates to TransparentBlack over 0.25, the same duration as FadeOut.
            FadingToScreenID = Animator.Animate(this, "OverlayColor", Color.TransparentBlack, 0.25f, delegate
            {
                IsFadingToScreen = false;
                // The overlay stops being drawn only once it is fully transparent, which avoids a
                // visible pop.
                DrawOverlay = false;
                if (finishEvent != null) finishEvent();
            }, null, true);
        }

        #region Modules and Common Systems 
        /// <summary>
        /// Created once per module, so LoadGame and UnloadGame always add and remove the same
        /// instances.
        /// </summary>
        private BattleHavocEntityPlugin EntityPlugin = new BattleHavocEntityPlugin();
        private BattleHavocDevicePlugin DevicePlugin = new BattleHavocDevicePlugin();
        #endregion

        #region Core Game Systemics

        public AwardAnnouncer AwardAnnouncer;

        internal Curve Curve_BounceOut;
        internal Curve Curve_BounceIn;
        internal Curve Curve_JiggleIn;
        internal Curve Curve_EaseIn;

        private SpriteFont SystemFont;
        private SpriteFont ScreenFont;
        private SpriteFont ScreenFontSmall;

        private Texture2D BlankWhiteTexture;

        private DynamicSpriteSheetAnimator LoadingIcon;

        private ScrollingTextModule DamageTextModule;
        public ScrollingTextModule PowerupTextModule;
        public ScrollingTextModule ScreenAnnouncementModule;

        public ImageOverlayManager ImageOverlayManager;

        private IGMenu GameMenu;

        private Song FastTrackSong;

        private Texture2D ScreenBoundsTexture;
        /// <summary>
        /// Only this class can change the state; other code can only read it.
        /// </summary>
        public BattleHavocSystemStates SystemState { get => m_system_state; private set => m_system_state = value; }
        private BattleHavocSystemStates m_system_state;

        private StartCountDown StartRoundCountDown;

        private string CurrentRoundString;
        Vector2 CurrentRoundStringPosition = new Vector2(640f, 655f);
        /// <summary>
        /// The shadow is drawn one pixel right and one pixel down from the text position.
        /// </summary>
        Vector2 CurrentRoundStringShadowPosition = new Vector2(641f, 656f);

        Vector2 CurrentRoundStringOrigin = Vector2.Zero;

        int m_last_timer_value;
        int m_timer_value;
        TimeSpan m_timer_span;
        string CurrentRoundTimerString;
        Vector2 CurrentRoundTimerStringPosition = new Vector2(640f, 630f);
        /// <summary>
        /// Same one-pixel shadow offset as the round string.
        /// </summary>
        Vector2 CurrentRoundTimerStringShadowPosition = new Vector2(641f, 631f);
        Vector2 CurrentRoundTimerStringOrigin = Vector2.Zero;

        internal Microsoft.Xna.Framework.Audio.SoundEffect EndMatchSoundEffect;
        private Microsoft.Xna.Framework.Audio.SoundEffect QuickCooldownAlertSound;

        public MultiPlayerStateEnum MultiplayerState;
        #endregion

        #region Intro State

        /// <summary>
        /// While this holds anything other than None, IsLoadingActive and therefore IsGamePaused
        /// report true.
        /// </summary>
        BattleHavocSystemStates PendingSystemState = BattleHavocSystemStates.None;
        uint PendingSystemStateChangeTask = 0;

        protected QuickFingers QuickFingers;

        NM_Announcement AnnouncementMessage = new NM_Announcement();
        Vector2 AnnouncementPosition = new Vector2(640f, 360f);
        #endregion

        #region Multiplayer State

        protected BattleHavoc.Game.HUD.GameHUD HUD;

        private Queue<Guid> LoadedMissionEntities = new Queue<Guid>();

        protected BattleHavoc.Game.ScoreBoard ScoreBoard;
        protected BuyScreen BuyScreen;
        int ActionSongIndex = 0;
        /// <summary>
        /// ActionSongIndex indexes this array, so the valid range is 0 to 4.
        /// </summary>
        string[] ActionSongPaths = new string[]{
            "Sounds\\Music\\Track1",
            "Sounds\\Music\\Track2",
            "Sounds\\Music\\Track3",
            "Sounds\\Music\\Track4",
            "Sounds\\Music\\Track5"
        };

        protected bool EnablePowerupDrops = true;
        /// <summary>
        /// The initial drop delay is drawn between 20 and 40. The constants can be used before
        /// their declaration because they are compile-time constants.
        /// </summary>
        protected float PowerUpDropDelay = DreamRandom.Float(C_MIN_POWERUP_DROP_DELAY, C_MAX_POWERUP_DROP_DELAY);
        protected const float C_MIN_POWERUP_DROP_DELAY = 20.0F;
        protected const float C_MAX_POWERUP_DROP_DELAY = 40.0F;

        protected const byte C_MAX_LIVE_POWERUPS = 5;

        private const byte C_SCREEN_BUFFER_SIDES = 96;
        private const byte C_SCREEN_BUFFER_TOP = 35;
        private const byte C_RESURRECTION_DELAY = 5;

        bool TooFewPlayersThrown = false;

        float FinalizeTimeElapsed = 0;

        bool GP_QuickCoolDownEnabled = false;
        #endregion
        #endregion

        #region MainMenu
        private MainMenu MainMenu;
        #endregion

        #region Singleplayer State
        SingleplayerSaveData SingleplayerSaveCache;
        SingleplayerStageInformation[] SingleplayerStageCache;
        int SingleplayerStage = 0;

        byte CurrentStageTargets = 0;
        float CurrentStageDuration = 0;
        float CurrentStageBronzeTime = 0;
        bool SinglePlayerBuzzerSounded = false;

        bool IsSinglePlayerLoading = false;

        TimeSpan CurrentStageTimeSpan = default(TimeSpan);
        string CurrentStageTimeString;
        string CurrentStageTargetString;

        Tank SinglePlayerTank = null;

        Vector2 BottomLeftScreenBorder = new Vector2(0, 2048);

        Texture2D SingleplayerLoadingBackground;
        Texture2D SingleplayerTargetReadoutBackground;
        Texture2D SingleplayerTimerReadoutBackground;

        SoundEffect OutOfTimeBuzzer;

        SPMenu SinglePlayerMenu;
        ObjectiveDisplay SinglePlayerObjectiveDisplay;
        OutOfTimeDisplay SinglePlayerOutOfTimeDisplay;
        StageSelector SingleplayerStageSelector;
        ExitDisplay SingleplayerExitDisplay;
        SinglePlayerLoadScreen SingleplayerLoadingScreen;
        #endregion

        #region Tutorial State
        private const int C_SHORT_TUTORIAL_TIME = 60;

        Tank TutorialTank;
        Texture2D TutorialInstructionBackground;
        Texture2D TutorialLoadingBackground;

        SoundEffect SignSwapSoundEffect;
        SoundEffectInstance SignSwapSoundEffectInstance;

        DreamscapeEngine.Drawing.TextElement ControllerYText;
        Texture2D ControllerOverlayTexture;

        //To save time using string literals, direct references are used
        //for each instruction texture
        Texture2D TutorialPopupInstruction2;
        Texture2D TutorialPopupInstruction3;
        Texture2D TutorialPopupInstruction4;
        Texture2D TutorialPopupInstruction5;

        Texture2D TutorialPopupInstruction7;
        Texture2D TutorialPopupInstruction8;

        Texture2D TutorialPopupInstruction10;
        Texture2D TutorialPopupInstruction11;
        Texture2D TutorialPopupInstruction12;
        Texture2D TutorialPopupInstruction13;
        Texture2D TutorialPopupInstruction14;

        Texture2D TutorialPopupInstruction16;

        Texture2D TutorialPopupInstruction18;
        Texture2D TutorialPopupInstruction19;
        Texture2D TutorialPopupInstruction20;
        Texture2D TutorialPopupInstruction21;

        Texture2D TutorialPopupDefaultWeapon;
        Texture2D TutorialPopupChainGun1;
        Texture2D TutorialPopupChainGun2;
        Texture2D TutorialPopupGrenade;
        Texture2D TutorialPopupGuidedMissile1;
        Texture2D TutorialPopupGuidedMissile2;
        Texture2D TutorialPopupOrbitalLaser;

        TutorialStep[] TutorialSteps;

        float TutorialTimer = 0;

        bool TutorialDetectedChainGun = false;
        bool TutorialDetectedGuidedMissile = false;
        bool TutorialDetectedGrenade = false;
        bool TutorialDetectedOrbitalLaser = false;
        bool TutorialDetectedDefaultWeapon = false;

        bool TutorialTargetsInView = false;
        int TutorialTargetsDestroyed = 0;

        Vector2 DesiredFlexOffset = Vector2.Zero;

        /// <summary>
        /// Written by the animator through Animate with index 4 of m_animatable_fields.
        /// </summary>
        public Vector2 TutorialInstructionLocation = new Vector2(452f, -10f);

        TutorialStepEnum CurrentTutorialStep = TutorialStepEnum.Driving;
        #endregion

        #region Intro State
        /// <summary>
        /// LogoScale, TextureDrawColor and EyeDrawColor are public because the animator reaches
        /// them through Animate with indices 1, 2 and 3.
        /// </summary>
        public float LogoScale = 0.5f;
        public Color TextureDrawColor = Color.TransparentWhite;
        public Color EyeDrawColor = Color.TransparentWhite;

        Texture2D DravoTiaLogo;
        Vector2 DravoTiaLogoOrigin;
        Texture2D DravoTiaEye;
        Texture2D StartScreenFog1;
        Texture2D StartScreenFog2;
        Texture2D StartScreenFog3;
        Texture2D StartScreenLayer1;
        Texture2D StartScreenLayer2;
        Texture2D StartScreenLayer3;
        Texture2D StartScreenLayer4;

        SoundEffect LogoSoundEffect;

        IntroductionState IntroState = IntroductionState.Introduction;

        Texture2D PressAToStart;

        NM_EMPAction EMPActionMessage = new NM_EMPAction();
        SoundEffect EMPSoundEffect;
        List<Shockwave> EMPShockwaves = new List<Shockwave>();
        #endregion

        #region Multiplayer



        NM_RespawnTank RespawnMessage = new NM_RespawnTank();

        AvailableNetworkSession JoiningSession;
        CreateGameInformation CurrentGameInformation;

        bool IsMissionLoading = false;
        bool IsMissionLoaded = false;

        bool IsJoining = false;
        bool IsCreating = false;

        bool AnnounceJoinSounds = false;

        #region End Game Conditions
        /// <summary>
        /// These values are readonly instance fields rather than constants, but each is fixed when
        /// the module is constructed.
        /// </summary>
        private readonly ushort C_POINTS_FOR_KILL = 50;
        private readonly ushort C_POINTS_FOR_SUICIDE = 50;
        private readonly ushort C_POINTS_FOR_KILLING_LEADER = 50;
        private readonly ushort C_POINTS_FOR_LASTMANSTANDING = 25;

        int NextDeathMatchSpawnPoint = 0;
        List<DreamscapeEngine.Game.Entities.Entity> SpawnPointList = new List<DreamscapeEngine.Game.Entities.Entity>();
        /// <summary>
        /// Entity type names for platforms. Adding a name here is a data-only change to this list.
        /// </summary>
        string[] ValidPlatformTypes = new string[]{
            "PlatformSmall",
            "PlatformMedium",
        };

        List<DreamscapeEngine.Game.Entities.Entity> SpawnPointSearchList = new List<DreamscapeEngine.Game.Entities.Entity>();

        public List<DestructableRigidDecoration> CurrentPlatforms = new List<DestructableRigidDecoration>();
        List<DestructableRigidDecoration> TemporaryPlatformList = new List<DestructableRigidDecoration>();
        protected const float C_MIN_PLATFORM_SPACING = 112.0f;
        protected const float C_PLATFORM_SCREEN_PADDING_X = 140.0f;
        protected const float C_PLATFORM_SCREEN_PADDING_Y = 200.0f;
        #endregion

        #region Lobby State
        DreamscapeEngine.Drawing.TextElement LobbyBackText;
        DreamscapeEngine.Drawing.TextElement LobbyStartText;

        Texture2D m_lobby_background;
        Texture2D m_lobby_loading_icon;
        Texture2D m_lobby_ready_icon;
        Texture2D m_lobby_player_swatch;
        Texture2D m_lobby_voice_chat;

        SoundEffect JoinSoundEffect;
        #endregion

        #region Mission Loading Information
        Vector2 m_mission_info_position = new Vector2(645f, 505f);
        Vector2 m_mission_thumb_position = new Vector2(500f, 132f);

        string m_mission_info_string;
        Texture2D m_mission_thumb_texture;
        System.Threading.Thread t_mission_loader;
        #endregion
        #endregion

        /// <summary>
        /// Order matters here. The storage prompts are disabled and the game name is set first.
        /// Then the message handlers receive this module and the awards, fonts, curves, text
        /// modules and overlay managers are created. The network event is subscribed, and only then
        /// does QuickGoToState run, with everything above already in place.
        /// </summary>
        public BattleHavocModule(DreamscapeEngine.IDreamscapeGame dsg)
            : base(dsg)
        {
            Player.CanPromptForStorage = false;
            GlobalStorageManager.CanPromptForStorage = false;
            Settings.Environment.GameName = "BattleHavoc";

            LoadingIcon = new DynamicSpriteSheetAnimator(Content.Load<DynamicSpriteSheet>(ResourcePool.RP_GAME, "Textures\\Interface\\loading_icon"));
            // The loading icon starts animating immediately, so it can be drawn during the first
            // load.
            LoadingIcon.Play("loading_icon_1", "loading_icon_19", true);

            // Each handler is handed this module, so incoming announcement, EMP, fastest-time and
            // respawn messages act on this instance.
            NetworkManager.MessageManager.AddMessageHandler(new MH_Announcement(this));
            NetworkManager.MessageManager.AddMessageHandler(new MH_EMPAction(this));
            NetworkManager.MessageManager.AddMessageHandler(new MH_ShareFastestTimes(this));
            NetworkManager.MessageManager.AddMessageHandler(new MH_RespawnTank(this));

            // Award IDs are not created in numeric order. IDs 1 to 4 and 8 to 12 are multiplayer
            // awards, 5 and 6 are tutorial awards and 7 is single player. Each ID must stay
            // unique.
            Player.DefaultAwardList.Add(Award.Create(1, "Tank Killer", "Destroy an enemy tank (Multiplayer)"));
            Player.DefaultAwardList.Add(Award.Create(2, "Revolutionary!", "Kill the reigning leader (Multiplayer)"));
            Player.DefaultAwardList.Add(Award.Create(3, "Killer Reflection", "Destroy an enemy using a reflected projectile (Multiplayer)"));
            Player.DefaultAwardList.Add(Award.Create(4, "Poor Planning", "Be Destroyed by your own Orbital Laser (Multiplayer)"));
            Player.DefaultAwardList.Add(Award.Create(8, "Flawless Victory", "Win a round and take no damage with 4+ enemies (Multiplayer)"));
            Player.DefaultAwardList.Add(Award.Create(9, "...And Stay Dead!", "Destroy an enemy while they are resurrecting (Multiplayer)"));
            Player.DefaultAwardList.Add(Award.Create(10, "Jackpot!", "Loot a 100 credit chest (Multiplayer)"));
            Player.DefaultAwardList.Add(Award.Create(11, "Mr. Gates", "End a match with 500 credits (Multiplayer)"));
            Player.DefaultAwardList.Add(Award.Create(12, "Get a Life", "Play 100 matches (Multiplayer)"));

            Player.DefaultAwardList.Add(Award.Create(5, "Well Educated", "Complete the entire tutorial"));
            // The description is built from C_SHORT_TUTORIAL_TIME, giving "under 60 seconds".
            // Changing the constant changes this text too.
            Player.DefaultAwardList.Add(Award.Create(6, "Fast Learner", "Complete the entire tutorial in under " + C_SHORT_TUTORIAL_TIME + " seconds"));

            Player.DefaultAwardList.Add(Award.Create(7, "Golden Touch", "Win a gold medal in any single player level"));

            // Music set through MediaPlayer loops until it is stopped or replaced.
            MediaPlayer.IsRepeating = true;
            
            SystemFont = Content.Load<SpriteFont>(ResourcePool.RP_GAME, "Fonts\\System");
            ScreenFont = Content.Load<SpriteFont>(ResourcePool.RP_GAME, "Fonts\\Bionic_18");
            ScreenFontSmall = Content.Load<SpriteFont>(ResourcePool.RP_GAME, "Fonts\\Bionic_14");

            BlankWhiteTexture = Content.Load<Texture2D>(ResourcePool.RP_GAME, "Textures\\Interface\\white_1px");

            Curve_BounceOut = Content.Load<Curve>(ResourcePool.RP_GAME, "Curves\\bounce_out");
            Curve_BounceIn = Content.Load<Curve>(ResourcePool.RP_GAME, "Curves\\bounce_in");
            Curve_JiggleIn = Content.Load<Curve>(ResourcePool.RP_GAME, "Curves\\jiggle_in");
            Curve_EaseIn = Content.Load<Curve>(ResourcePool.RP_GAME, "Curves\\ease_in");

            // Damage numbers, power-up text and screen announcements each get a separate scrolling
            // text module with its own font and settings.
            DamageTextModule = new ScrollingTextModule(dsg, Content.Load<SpriteFont>(ResourcePool.RP_GAME, "Fonts\\Bionic_18"), 50, true);
            PowerupTextModule = new ScrollingTextModule(dsg, Content.Load<SpriteFont>(ResourcePool.RP_GAME, "Fonts\\Bionic_32"), 10, false);
            PowerupTextModule.ShadowOffset = new Vector2(2f, 2f);
            ScreenAnnouncementModule = new ScrollingTextModule(dsg, Content.Load<SpriteFont>(ResourcePool.RP_GAME, "Fonts\\Bionic_32"), 5, false);
            ScreenAnnouncementModule.ShadowOffset = new Vector2(2f, 2f);
            MessageBox.Customize(new Vector2(640.0f, 360.0f), new Vector2(567.0f, 244.0f), new Vector2(480.0f, 190.0f)
                , new Vector2(-9.0f, 0.0f),
                Content.Load<Texture2D>(ResourcePool.RP_GAME, "Textures\\Interface\\messagebox_background"),
                Content.Load<SpriteFont>(ResourcePool.RP_GAME, "Fonts\\Bionic_18"),
                Color.White, Color.White,
                Content.Load<SpriteFont>(ResourcePool.RP_GAME, "Fonts\\havok_button_font"), 0.8f,
                new Vector2(215.0f, 180.0f));

            // Particle sprites come from a single sprite sheet loaded into the effect manager's
            // particle manager.
            this.EffectManager.ParticleManager.LoadParticleResources(Content.Load<DynamicSpriteSheet>(ResourcePool.RP_GAME, "Textures\\Particles\\ParticlesSpriteSheet"));


            AwardAnnouncer = new AwardAnnouncer(this);
            ImageOverlayManager = new ImageOverlayManager(this);

            // Registering the module with DamageFramework routes damage text into
            // DamageTextModule.
            DamageFramework.RegisterTextModule(DamageTextModule);

            RenderManager = new DreamscapeEngine.Drawing.SplitScreenRenderManager(this);

            NetworkManager.OnGameStarted += new NetworkManager.NetworkEventDelegate(NetworkManager_OnGameStarted);

            // Runs last, after every resource and manager above exists.
            QuickGoToState(BattleHavocSystemStates.Intro);
        }

        protected override void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
        {
            // This relies on the numeric order of BattleHavocSystemStates: only states valued
            // above SaveLoad qualify, and only when the signed-out gamer maps to MasterPlayer. The
            // base handler runs in every case.
            if ((int)SystemState > (int)BattleHavocSystemStates.SaveLoad && Players.GetPlayer(e.Gamer.PlayerIndex) == MasterPlayer)
                ForceReturnToMenu = true;

            base.SignedInGamer_SignedOut(sender, e);
        }

        protected override void OnAwardUnlocked(Player p, Award achv)
        {
            // Unlocked awards are handed to AwardAnnouncer, which receives both the player and the
            // award.
            AwardAnnouncer.Announce(p, achv);
        }
    }

}
