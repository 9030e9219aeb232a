/*
 * Draws the tutorial scene and the logo and start-screen intro, steps the start screen's sign-in
 * check, preloads game content, runs EMP blasts and reads session settings when a client's
 * connection is accepted. InitializeIntro loads the intro textures and, in the Introduction state,
 * starts a timed chain of animations. That chain changes LogoScale, TextureDrawColor, EyeDrawColor
 * and finally IntroState, and DrawIntro reads those same fields every frame. UpdateIntro ignores
 * input until TextureDrawColor reaches full alpha, which the chain reaches only in its last step.
 * ExecuteEMPEffect broadcasts the blast when its source is the network master, then shows a pooled
 * shockwave and shortens or applies EMP time on the tanks this machine controls.
 */
using System;
using DreamscapeEngine;
using DreamscapeEngine.Drawing;
using DreamscapeEngine.Effects;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Networking.Messaging;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using BattleHavoc.Networking;
using DreamscapeEngine.Animation;
using PhysicsEntity = DreamscapeEngine.Game.Entities.PhysicsEntity;
using GamerServices = Microsoft.Xna.Framework.GamerServices;
using BattleHavoc.Game.Entities.Units;
using Microsoft.Xna.Framework.GamerServices;

namespace BattleHavoc
{
    partial class BattleHavocModule : GameModule, IAnimatable
    {
        /// <summary>
        /// Draws the tutorial scene.
        /// </summary>
        private void RenderTutorialScene(Camera c)
        {
            // First pass draws the level background in world space through the camera transform,
            // clipped to the camera's visible area.
            SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, c.Transform);
            ActiveMission.Level.Layout.DrawBackground(SpriteBatch, ActiveMission.Level.Resources, c.ScreenClip, true, true);
            SpriteBatch.End();

            // The HUD is drawn without a transform, so it stays in screen space; batches that end
            // later draw over it, so entities and the foreground cover the HUD.
            SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
            HUD.Draw();
            SpriteBatch.End();

            // Third world-space pass: entities, effects, the level foreground, floating damage and
            // powerup text, then the mission border pieces on top of all of them.
            SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, c.Transform);
            EntityManager.Draw();
            EffectManager.Draw(c.Transform);
            ActiveMission.Level.Layout.DrawForeground(SpriteBatch, ActiveMission.Level.Resources, c.ScreenClip);
            DamageTextModule.Draw();
            PowerupTextModule.Draw();

            // The border texture marks the corners of the mission area; the right-hand copies are
            // flipped horizontally and placed 96 units in from the mission's right edge.
            SpriteBatch.Draw(ScreenBoundsTexture, Vector2.Zero, Color.White); //Top Left Corner

            // Lower corners are added only for missions taller than 2048, and they sit at y =
            // 2048. A 3000-tall mission gets four pieces; a mission exactly 2048 tall gets only
            // the two top ones, because the test is strict.
            if (ActiveMission.MissionSize.Y > 2048f)
            {
                SpriteBatch.Draw(ScreenBoundsTexture, BottomLeftScreenBorder, Color.White); //Bottom Left Corner
            }

            SpriteBatch.Draw(ScreenBoundsTexture, new Vector2(ActiveMission.MissionSize.X - 96, 0), null, Color.White, 0, Vector2.Zero, 1f, SpriteEffects.FlipHorizontally, 1f); //Top Right Corner

            if (ActiveMission.MissionSize.Y > 2048f)
            {
                SpriteBatch.Draw(ScreenBoundsTexture, new Vector2(ActiveMission.MissionSize.X - 96, 2048), null, Color.White, 0, Vector2.Zero, 1f, SpriteEffects.FlipHorizontally, 1f); //Bottom Right Corner
            }
            SpriteBatch.End();

            // Runs after the last batch has ended and gets the same camera transform as the
            // world-space passes.
            EffectManager.ExecutePostProcessEffects(c.Transform);
        }

        /// <summary>
        /// Draws the logo introduction or the start screen.
        /// </summary>
        public void DrawIntro()
        {
            // Only these two states draw anything; any other IntroState leaves the frame empty.
            if (IntroState == IntroductionState.Introduction)
            {
                SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
                // The origin is the logo's centre, set in InitializeIntro, so the LogoScale
                // animation grows the logo about that point rather than its corner.
                SpriteBatch.Draw(DravoTiaLogo, new Vector2(640f, 360f), null, TextureDrawColor, 0, DravoTiaLogoOrigin, LogoScale, SpriteEffects.None, 1f);

                // The eye is drawn unscaled with its own colour, so it fades in and out separately
                // and does not follow LogoScale.
                SpriteBatch.Draw(DravoTiaEye, new Vector2(678, 299), null, EyeDrawColor, 0, Vector2.Zero, 1f, SpriteEffects.None, 1f);
                SpriteBatch.End();
            }
            else if (IntroState == IntroductionState.StartScreen)
            {
                SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
                // Layers are drawn back to front: layer 4 first, then 3, the three fog sheets,
                // then 2, and layer 1 last on top.
                SpriteBatch.Draw(StartScreenLayer4, new Vector2(0, 127), TextureDrawColor);
                SpriteBatch.Draw(StartScreenLayer3, new Vector2(0, 132), TextureDrawColor);

                // Each fog sheet's x position comes from Pulsate over total game time. Each sheet
                // gets a different time offset or rate, so the three sheets do not move in step.
                SpriteBatch.Draw(StartScreenFog1, new Vector2(DreamMath.Pulsate(ParentGame.TotalElapsedGameTime + 90, 0.05f, C_PLATFORM_SCREEN_PADDING_Y, 1100), 280), TextureDrawColor);
                SpriteBatch.Draw(StartScreenFog2, new Vector2(DreamMath.Pulsate(ParentGame.TotalElapsedGameTime, 0.025f, C_PLATFORM_SCREEN_PADDING_Y, 1100), 280), TextureDrawColor);
                SpriteBatch.Draw(StartScreenFog3, new Vector2(DreamMath.Pulsate(ParentGame.TotalElapsedGameTime + 25, 0.05f, C_PLATFORM_SCREEN_PADDING_Y, 1100), 320), TextureDrawColor);

                SpriteBatch.Draw(StartScreenLayer2, new Vector2(0, C_PLATFORM_SCREEN_PADDING_Y), TextureDrawColor);
                SpriteBatch.Draw(StartScreenLayer1, Vector2.Zero, TextureDrawColor);

                // The prompt waits for the fade-in to reach full alpha, the same test UpdateIntro
                // uses, so it appears at the moment presses start being accepted; its own alpha
                // pulses between 0.25 and 1.
                if (TextureDrawColor.A == byte.MaxValue)
                    SpriteBatch.Draw(PressAToStart, new Vector2(616f, 409f), new Color(new Vector4(1, 1, 1, DreamMath.Pulsate(ParentGame.TotalElapsedGameTime, 10.0f, 0.25f, 1.0f))));

                SpriteBatch.End();
            }
        }

        /// <summary>
        /// Stops the current song and resets the animated values to transparent, so nothing shows
        /// until the animations run; all intro assets are loaded into the System pool.
        /// </summary>
        private void InitializeIntro()
        {
            EndSong();

            LogoScale = 0.5f;
            TextureDrawColor = Color.TransparentWhite;
            EyeDrawColor = Color.TransparentWhite;

            LogoSoundEffect = Content.Load<SoundEffect>(ResourcePool.System, "Sounds\\GUI\\logo_intro");

            DravoTiaLogo = Content.Load<Texture2D>(ResourcePool.System, "Textures\\Interface\\Intro\\logo_base");
            // Half the texture size, so DrawIntro centres the logo on its draw position.
            DravoTiaLogoOrigin = new Vector2(DravoTiaLogo.Width * 0.5f, DravoTiaLogo.Height * 0.5f);
            DravoTiaEye = Content.Load<Texture2D>(ResourcePool.System, "Textures\\Interface\\Intro\\logo_eye");

            StartScreenLayer1 = Content.Load<Texture2D>(ResourcePool.System, "Textures\\Interface\\Intro\\startscreen_layer1");
            StartScreenLayer2 = Content.Load<Texture2D>(ResourcePool.System, "Textures\\Interface\\Intro\\startscreen_layer2");
            StartScreenLayer3 = Content.Load<Texture2D>(ResourcePool.System, "Textures\\Interface\\Intro\\startscreen_layer3");
            StartScreenLayer4 = Content.Load<Texture2D>(ResourcePool.System, "Textures\\Interface\\Intro\\startscreen_layer4");

            StartScreenFog1 = Content.Load<Texture2D>(ResourcePool.System, "Textures\\Interface\\Intro\\fog1");
            StartScreenFog2 = Content.Load<Texture2D>(ResourcePool.System, "Textures\\Interface\\Intro\\fog2");
            StartScreenFog3 = Content.Load<Texture2D>(ResourcePool.System, "Textures\\Interface\\Intro\\fog3");

            PressAToStart = Content.Load<Texture2D>(ResourcePool.System, "Textures\\Interface\\Intro\\press_a");

            // Timeline of the chain: at 0.5 s the sound plays, the scale eases from 0.93 to 1.0
            // over 2.8 s and the logo fades in over 2.6 s. Near 3.1 s the eye fades in over 1 s;
            // after a further 2 s both fade out over 1.5 s. Near 7.6 s the state switches to
            // StartScreen and a 2 s fade-in starts, reaching full alpha, and so accepting input,
            // near 9.6 s.
            if (IntroState == IntroductionState.Introduction)
            {
                TaskScheduler.ScheduleTask(0.5f, delegate()
                    {
                        LogoSoundEffect.Play();

                        Animator.Animate(this, "LogoScale", 0.93f, 1.0f, 2.8f, null, Curve_EaseIn);
                        Animator.Animate(this, "TextureDrawColor", Color.TransparentBlack, Color.White, 2.6f, delegate {
                            Animator.Animate(this, "EyeDrawColor", Color.TransparentBlack, Color.White, 1.0f, delegate {
                                TaskScheduler.ScheduleTask(2.0f, delegate {
                                    Animator.Animate(this, "TextureDrawColor", Color.White, Color.TransparentBlack, 1.5f);
                                    Animator.Animate(this, "EyeDrawColor", Color.White, Color.TransparentBlack, 1.5f, delegate {
                                        IntroState = IntroductionState.StartScreen;
                                        Animator.Animate(this, "TextureDrawColor", Color.TransparentBlack, Color.White, 2.0f);
                                    });
                                });
                            }, Curve_EaseIn);
                        });
                    });
            }
            else
            {
                // When the start screen is entered directly, full white is set at once, so the
                // prompt and input are live immediately.
                TextureDrawColor = Color.White;
            }
        }

        /// <summary>
        /// Updates any values required while in the game introduction (START SCREEN).
        /// </summary>
        /// <param name="elapsed">Elapsed game time in seconds.</param>
        public void UpdateIntro(float elapsed)
        {
            // Input is read only on the start screen, while the game is not paused, and after the
            // fade-in has finished.
            if (IntroState == IntroductionState.StartScreen && !IsGamePaused)
            {
                if (!IsGamePaused && TextureDrawColor.A == byte.MaxValue)
                {
                    // Checks all four controller slots each update.
                    for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; ++i)
                    {
                        Player player = Players.GetPlayer(i);

                        // With no Player for this slot, the raw pad is read. A or Start on a
                        // connected pad with no signed-in gamer opens the sign-in guide with four
                        // panes; a pad that already has a signed-in gamer but no Player does
                        // nothing here.
                        if (player == null)
                        {
                            GamePadState padState = GamePad.GetState(i);

                            if (padState.IsConnected && (padState.Buttons.A == ButtonState.Pressed || padState.Buttons.Start == ButtonState.Pressed))
                            {
                                SignedInGamer newGamer = Gamer.SignedInGamers[i];

                                if (newGamer == null)
                                {
                                    Guide.ShowSignIn(4, false);
                                }
                            }
                        }
                        else
                        {
                            // MasterPlayer is set before the sign-in check, so the pressing player
                            // becomes master even when the guide is shown. The loop keeps going
                            // after GoToState, so if several players press in the same update, the
                            // highest slot is assigned last.
                            if (player.Input.ButtonA.IsPressed || player.Input.ButtonStart.IsPressed)
                            {
                                SignedInGamer newGamer = Gamer.SignedInGamers[i];
                                GameModule.MasterPlayer = player;
                                if (newGamer == null)
                                {
                                    Guide.ShowSignIn(4, false);
                                }
                                else
                                {
                                    GoToState(BattleHavocSystemStates.Menu);
                                }
                            }
                        }
                    }
                }
            }
        }

        private void PreloadGameResources()
        {
            // Clears the shockwave pool and seeds it with one instance; ExecuteEMPShockwave adds
            // more when all of them are busy.
            EMPShockwaves.Clear();
            EMPShockwaves.Add(new Shockwave(this, "Textures\\Effects\\Refraction\\sphere"));

            // The sound ExecuteEMPShockwave plays; it is kept in the Game pool.
            EMPSoundEffect = Content.Load<SoundEffect>(ResourcePool.Game, "Sounds\\Weapons\\emp_fire");
        }

        private void PreloadGameEntities()
        {
            // Preloads each projectile and pickup entity type by name before play, so it is ready
            // when first spawned.
            EntityFactory.PreloadEntity("DefaultProjectile");
            EntityFactory.PreloadEntity("ProximityMine");
            EntityFactory.PreloadEntity("NukeProjectile");
            EntityFactory.PreloadEntity("GrenadeProjectile");
            EntityFactory.PreloadEntity("MachineGunProjectile");
            EntityFactory.PreloadEntity("GuidedMissileProjectile");
            EntityFactory.PreloadEntity("OrbitalLaserProjectile");
            EntityFactory.PreloadEntity("SniperProjectile");
            EntityFactory.PreloadEntity("GuidedNukeProjectile");
            EntityFactory.PreloadEntity("BioCloudProjectile");
            EntityFactory.PreloadEntity("DeathBlossomProjectile");
            EntityFactory.PreloadEntity("DeathBlossomProjectileSub");
            EntityFactory.PreloadEntity("StingerProjectile");
            EntityFactory.PreloadEntity("HavocSprinklerProjectile");
            EntityFactory.PreloadEntity("AntiAirProjectile");

            EntityFactory.PreloadEntity("HealthKit");
            EntityFactory.PreloadEntity("UnlimitedJumpJets");
            EntityFactory.PreloadEntity("PointsContainer");
            EntityFactory.PreloadEntity("EnhancedArmorContainer");
            EntityFactory.PreloadEntity("DoubleDamageContainer");
        }

        private void PreloadWeaponEffects()
        {

            // Each returned effect is disposed at once; only the request is wanted here, not a
            // live effect.
            EffectManager.ParticleManager.RequestEffect("Effects\\Particles\\default_explosion").Dispose();
            EffectManager.ParticleManager.RequestEffect("Effects\\Particles\\hyperspace").Dispose();
            EffectManager.ParticleManager.RequestEffect("Effects\\Particles\\jumpjets").Dispose();
            EffectManager.ParticleManager.RequestEffect("Effects\\Particles\\machinegun_hit").Dispose();
            EffectManager.ParticleManager.RequestEffect("Effects\\Particles\\nuke_explosion").Dispose();
            EffectManager.ParticleManager.RequestEffect("Effects\\Particles\\proximitymine_explosion").Dispose();
            EffectManager.ParticleManager.RequestEffect("Effects\\Particles\\small_explosion").Dispose();
            EffectManager.ParticleManager.RequestEffect("Effects\\Particles\\tank_destroyed_fire").Dispose();
            EffectManager.ParticleManager.RequestEffect("Effects\\Particles\\tank_explosion").Dispose();
            EffectManager.ParticleManager.RequestEffect("Effects\\Particles\\tank_resurrect").Dispose();
            EffectManager.ParticleManager.RequestEffect("Effects\\Particles\\powerup_sparkle").Dispose();
            EffectManager.ParticleManager.RequestEffect("Effects\\Particles\\tree_destroyed").Dispose();
            EffectManager.ParticleManager.RequestEffect("Effects\\Particles\\deadtree_destroyed").Dispose();
            EffectManager.ParticleManager.RequestEffect("Effects\\Particles\\tall_explosion").Dispose();
            EffectManager.ParticleManager.RequestEffect("Effects\\Particles\\biocloud").Dispose();
        }

        private void PreloadSoundEffects()
        {
            /* Preload all sound effects */

            Content.Load<SoundEffect>(ResourcePool.Game, "Sounds\\Devices\\hyperspace");
            Content.Load<SoundEffect>(ResourcePool.Game, "Sounds\\Devices\\jumpjets");
            Content.Load<SoundEffect>(ResourcePool.Game, "Sounds\\Devices\\shield");
            Content.Load<SoundEffect>(ResourcePool.Game, "Sounds\\Devices\\shield_hit");

            Content.Load<SoundEffect>(ResourcePool.Game, "Sounds\\Powerups\\pointcrate_drop");
            Content.Load<SoundEffect>(ResourcePool.Game, "Sounds\\Powerups\\powerup_drop");
            Content.Load<SoundEffect>(ResourcePool.Game, "Sounds\\Powerups\\powerup_pickup");
            Content.Load<SoundEffect>(ResourcePool.Game, "Sounds\\Powerups\\resurrection");

            Content.Load<SoundEffect>(ResourcePool.Game, "Sounds\\Tank\\tank_drive");
            Content.Load<SoundEffect>(ResourcePool.Game, "Sounds\\Tank\\tank_explode");
            Content.Load<SoundEffect>(ResourcePool.Game, "Sounds\\Tank\\tank_switchweapon");
            Content.Load<SoundEffect>(ResourcePool.Game, "Sounds\\Weapons\\bouncingbomb_bounce");
            Content.Load<SoundEffect>(ResourcePool.Game, "Sounds\\Weapons\\bouncingbomb_fire");
            Content.Load<SoundEffect>(ResourcePool.Game, "Sounds\\Weapons\\explosion_large");
            Content.Load<SoundEffect>(ResourcePool.Game, "Sounds\\Weapons\\explosion_med");
            Content.Load<SoundEffect>(ResourcePool.Game, "Sounds\\Weapons\\explosion_small");
            Content.Load<SoundEffect>(ResourcePool.Game, "Sounds\\Weapons\\generic_fire");
            Content.Load<SoundEffect>(ResourcePool.Game, "Sounds\\Weapons\\machinegun");
            Content.Load<SoundEffect>(ResourcePool.Game, "Sounds\\Weapons\\orbitallaser");
            Content.Load<SoundEffect>(ResourcePool.Game, "Sounds\\Weapons\\proximitymine");
            Content.Load<SoundEffect>(ResourcePool.Game, "Sounds\\Weapons\\emp_fire");

            // The songs go into the same Game pool; as with the sounds above, the returned objects
            // are discarded.
            Content.Load<Song>(ResourcePool.Game, "Sounds\\Music\\FastTrack");
            Content.Load<Song>(ResourcePool.Game, "Sounds\\Music\\Track1");
            Content.Load<Song>(ResourcePool.Game, "Sounds\\Music\\Track2");
            Content.Load<Song>(ResourcePool.Game, "Sounds\\Music\\Track3");
            Content.Load<Song>(ResourcePool.Game, "Sounds\\Music\\Track4");
            Content.Load<Song>(ResourcePool.Game, "Sounds\\Music\\Track5");
            Content.Load<Song>(ResourcePool.Game, "Sounds\\Music\\TrackMenu");
        } 

        #region MASC implementation
        /// <summary>
        /// Reuses the first inactive shockwave in the pool and creates a new one only when all are
        /// active, so the pool grows to the largest number of blasts shown at the same time.
        /// </summary>
        private void ExecuteEMPShockwave(Vector2 position, ushort radius)
        {
            Shockwave wave = null;

            for (int i = 0; i < EMPShockwaves.Count; i++)
            {
                if (!EMPShockwaves[i].IsActive)
                {
                    wave = EMPShockwaves[i];
                    break;
                }
            }

            if (wave == null)
            {
                wave = new Shockwave(this, "Textures\\Effects\\Refraction\\sphere");
                EMPShockwaves.Add(wave);
            }
            
            // The size passed is twice the radius, computed as int and cast back to ushort, e.g.
            // radius 200 gives 400; a radius above 32767 wraps around.
            wave.Initialize(position, 5, (ushort)(radius * 2), 0.25f, 0.05f);
            
            EffectManager.RegisterEffect(wave);

            // Plays the EMP sound at the blast position, on each machine that runs the blast.
            SoundManager.PlayPositionalSound(EMPSoundEffect, position, 0.75f, false);
        }

        internal void ExecuteEMPEffect(Entity source, Vector2 position, ushort radius, float duration, bool attenuate)
        {
            // Only a non-null source that is network master broadcasts the blast; a null source
            // skips the broadcast and applies the effect locally only.
            if (source != null)
            {
                if (source.IsNetworkMaster)
                {
                    // The shared message object is locked while its fields are filled and sent,
                    // because the same instance is reused for every send.
                    lock (EMPActionMessage)
                    {
                        EMPActionMessage.Position = position;
                        EMPActionMessage.Radius = radius;
                        EMPActionMessage.Duration = duration;
                        EMPActionMessage.Attenuation = attenuate;

                        // Sent reliably to all clients, as the session's first local gamer.
                        NetworkManager.MessageManager.SendMessageToAllClients(NetworkManager.ActiveSession.LocalGamers[0], EMPActionMessage, SendDataOptions.Reliable);
                    }
                }
            }

            // The visual shockwave and its sound run whether or not a broadcast was sent.
            ExecuteEMPShockwave(position, radius);

            for (int i = 0; i < Tank.ActiveTanks.Count; i++)
            {
                Tank tank = Tank.ActiveTanks[i];

                // Only tanks this machine is network master for are affected, and the source
                // itself is skipped.
                if (tank.IsNetworkMaster)
                {
                    if (tank != source)
                    {
                        float distance = Vector2.Distance(position, tank.Position);

                        // The comparison is strict, so a tank exactly at the radius is untouched;
                        // with radius 0 no tank qualifies, so the division below never sees zero.
                        if (distance < radius)
                        {
                            float trueDuration = duration;

                            if (attenuate)
                            {
                                // Example: radius 200, distance 50 gives intensity 0.75, so a 4 s
                                // duration becomes 3 s; at the centre the full duration applies.
                                float intensity = 1 - (distance / radius);

                                trueDuration = duration * intensity;
                            }

                            tank.TriggerEMPEffect(trueDuration);
                        }
                    }
                }
            }
        }
        #endregion 

        /// <summary>
        /// Assigned only inside this class; reading CurrentMapType before this has been set throws,
        /// since it is dereferenced without a check.
        /// </summary>
        public MultiplayerMissionInformation CurrentMissionInformation
        {
            get;
            private set;
        }

        public MultiplayerMapType CurrentMapType
        {
            get { return CurrentMissionInformation.MapType; }
        }

        /// <summary>
        /// Only clients read the session; they reset the round count and copy session properties 1,
        /// 2 and 3 into the round limit, round duration and game type.
        /// </summary>
        protected override void ConnectionAccepted()
        {
            base.ConnectionAccepted();

            if (!NetworkManager.IsServer)
            {
                CurrentRound = 0;

                MaxRounds = (byte)NetworkManager.ActiveSession.SessionProperties[1].Value;
                RoundDuration = NetworkManager.ActiveSession.SessionProperties[2].Value;
                MultiplayerGameType = (MultiplayerGameTypeEnum)NetworkManager.ActiveSession.SessionProperties[3].Value;

                // Property 0 is matched against each MissionID and the first match is loaded.
                MultiplayerMissionInformation[] levels = Content.Load<MultiplayerMissionInformation[]>(ResourcePool.System, "Levels\\MultiplayerLevels");

                foreach (MultiplayerMissionInformation i in levels)
                {
                    if (i.MissionID == NetworkManager.ActiveSession.SessionProperties[0].Value)
                    {
                        LoadMission(i);
                        break;
                    }
                }

                // If no mission matched and none is loading or loaded, the client falls back to
                // the menu.
                if (!IsMissionLoading && !IsMissionLoaded)
                    GoToState(BattleHavocSystemStates.Menu);
            }
        }

        /// <summary>
        /// Refuses to run while already in the lobby; the session and the joining flag are stored
        /// before the state change, so they are set when GoToState runs.
        /// </summary>
        public void JoinGame(AvailableNetworkSession session)
        {
            if (SystemState == BattleHavocSystemStates.Lobby)
                throw new Exception("Cannot join a new game while in lobby!");

            JoiningSession = session;
            IsJoining = true;

            GoToState(BattleHavocSystemStates.Lobby);
        }

        /// <summary>
        /// Same guard as JoinGame; the game settings and the creating flag are stored before the
        /// lobby state is entered.
        /// </summary>
        public void CreateGame(CreateGameInformation gameInfo)
        {
            if (SystemState == BattleHavocSystemStates.Lobby)
                throw new Exception("Cannot create a new game while in lobby!");

            CurrentGameInformation = gameInfo;

            IsCreating = true;

            GoToState(BattleHavocSystemStates.Lobby);
        }

        /// <summary>
        /// True only with an active session in which everyone is ready and the number of active
        /// tanks equals the number of gamers; for example, 3 gamers with 2 tanks gives false.
        /// </summary>
        private bool LobbyCanStartGame
        {
            get
            {
                return NetworkManager.ActiveSession != null && NetworkManager.ActiveSession.IsEveryoneReady && Tank.ActiveTanks.Count == NetworkManager.ActiveSession.AllGamers.Count;
            }
        }
    }
}
