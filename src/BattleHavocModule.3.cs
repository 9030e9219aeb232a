/*
 * Runs the multiplayer round cycle and the per-frame gameplay loop. A round moves from Playing
 * through FinalizeRound, EndRound and ShowingScore. It then goes either to BuyRound and the next
 * round, or to EndGame and the menu. On the server each step sends a game event and schedules the
 * next step with TaskScheduler. The same methods also run on clients, where the server-only
 * branches for scoring, awards, powerup drops and respawns are skipped. UpdateGameplay advances
 * physics, entities, timers and border rules each frame. DrawGameplay and RenderGameScene draw
 * what the current state shows, and FinalizeGameplay releases everything when gameplay is left.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using DreamscapeEngine;
using DreamscapeEngine.Game;
using DreamscapeEngine.Drawing;
using DreamscapeEngine.Animation;
using DreamscapeEngine.Networking;
using DreamscapeEngine.Networking.Messaging;
using DreamscapeEngine.Physics.Collisions;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Game.Entities.Management;
using BattleHavoc.Networking;
using BattleHavoc.Game.Module.Menu;
using BattleHavoc.Game.Entities.Units;
using BattleHavoc.Game.Entities.Powerups;
using BattleHavoc.Game.Entities.Management;

namespace BattleHavoc
{
    partial class BattleHavocModule : GameModule, IAnimatable
    {
        /// <summary>
        /// Freezes and resets the tanks, announces the end of the round and ends QuickFingers, then
        /// switches to FinalizeRound, where UpdateGameplay waits before calling
        /// EndRoundMultiPlayer.
        /// </summary>
        void FinalizeRoundMultiPlayer()
        {
            if (NetworkManager.IsServer)
            {
                // UpdateGameplay adds frame time to this counter while in FinalizeRound, so
                // resetting it here starts the two-second wait from this moment.
                FinalizeTimeElapsed = 0f;
                SendGameEvent((ushort)MultiplayerEvents.FinalizeRound);
            }

            if (MultiplayerGameType == MultiplayerGameTypeEnum.Deathmatch)
            {
                // Forces the display to zero whatever the countdown last showed, and measures the
                // new string again.
                CurrentRoundTimerString = "0:00";
                CurrentRoundTimerStringOrigin = ScreenFont.MeasureString(CurrentRoundTimerString);
                // Halving the measured size gives an origin at the text's centre, so the string is
                // drawn centred on its position.
                CurrentRoundTimerStringOrigin.X = CurrentRoundTimerStringOrigin.X * .5f;
                CurrentRoundTimerStringOrigin.Y = CurrentRoundTimerStringOrigin.Y * .5f;
                OutOfTimeBuzzer.Play();
            }

            Announce("Round Complete", Color.White, false, true);

            MultiplayerState = MultiPlayerStateEnum.FinalizeRound;
            FreezeTanks(true);
            ResetTanksBasic();
            QuickFingers.EndQuickFingers();
        }

        /// <summary>
        /// The server judges the survivor, sends EndRound and schedules the score screen three
        /// seconds later; every peer then sets the EndRound state.
        /// </summary>
        void EndRoundMultiPlayer()
        {
            // Returns when the module has already left multiplayer, such as when a scheduled call
            // fires after a return to the menu.
            if (SystemState != BattleHavocSystemStates.MultiPlayer)
                return;

            if (NetworkManager.IsServer)
            {
                // A null result, as when every tank died, skips both the victory and the award.
                Tank liveTank = Tank.ActiveTanks.GetLiveTank();
                if (liveTank != null)
                {                    
                    // Was there only one remaining?
                    if (Tank.ActiveTanks.Count > 1 && Tank.ActiveTanks.CountLiveTanks() == 1)
                    {
                        // Runs only when more than one tank took part and exactly one is alive,
                        // e.g. 4 tanks with 1 left; the announcement, score and round win follow
                        // half a second later, through the captured liveTank.
                        TaskScheduler.ScheduleTask(0.5f, delegate()
                        {
                            Announce(liveTank.ControllingPlayer.Name + " Victorious", liveTank.ControllingPlayer.Color.Color, true, true);
                            liveTank.ControllingPlayer.GiveScore(C_POINTS_FOR_LASTMANSTANDING, false);
                            liveTank.ControllingPlayer.RoundWins++;
                        });
                    }

                    // Award 8 needs full life, no temporary damage, no resurrection and at least
                    // four tanks, and is never checked in Deathmatch.
                    if (MultiplayerGameType != MultiplayerGameTypeEnum.Deathmatch)
                    {
                        // Was it a flawless victory? (only if at least four tanks started)    
                        if (liveTank.DamageModule.LifePercentage == 1.0f && Tank.ActiveTanks.Count >= 4 && !liveTank.IsResurrected && liveTank.DamageModule.TemporaryDamage == 0)
                        {
                            liveTank.ControllingPlayer.UnlockAward((ushort)8);
                        }
                    }
                }

                SendGameEvent((ushort)MultiplayerEvents.EndRound);
                TaskScheduler.ScheduleTask(3, ShowScoreScreen);
            }

            MultiplayerState = MultiPlayerStateEnum.EndRound;            
        }

        /// <summary>
        /// Shows the scoreboard on every peer. The server then schedules EndGame after 12 seconds
        /// when CurrentRound equals MaxRounds, or StartBuyRound after 5 seconds otherwise, e.g.
        /// round 3 of 5 goes on to buying.
        /// </summary>
        void ShowScoreScreen()
        {
            if (SystemState != BattleHavocSystemStates.MultiPlayer)
                return;

            MultiplayerState = MultiPlayerStateEnum.ShowingScore;
            ScoreBoard.Reset();

            if (NetworkManager.IsServer)
            {
                SendGameEvent((ushort)MultiplayerEvents.ShowScoreScreen);

                // Has the game ended?
                if (CurrentRound == MaxRounds)
                    TaskScheduler.ScheduleTask(12f, EndGame);
                else
                    TaskScheduler.ScheduleTask(5, StartBuyRound);                                                         
            }
        }

        /// <summary>
        /// Clears the field for the buy phase. It removes tanks and temporary entities, resets the
        /// buy screen, lets the server re-place platforms on platform maps and starts the buy
        /// music.
        /// </summary>
        void StartBuyRound()
        {
            if (SystemState != BattleHavocSystemStates.MultiPlayer)
                return;

            if (NetworkManager.IsServer)
                SendGameEvent((ushort)MultiplayerEvents.StartBuyRound);

            MultiplayerState = MultiPlayerStateEnum.BuyRound;
            // The buy screen drives the rest of this phase; when it finishes,
            // BuyScreen_OnBuyFinished starts the next round.
            BuyScreen.Reset(30f);
            RemoveTanks();
            EntityManager.RemoveTemporaryEntities(true);
            EntityManager.RefreshAllEntities();

            if (NetworkManager.IsServer && CurrentMapType == MultiplayerMapType.Platform)
                UpdatePlatforms();

            PlayBuyRoundSong();
        }

        /// <summary>
        /// Only the server starts the next round when buying finishes; clients take no step here.
        /// </summary>
        void BuyScreen_OnBuyFinished()
        {
            if (NetworkManager.IsServer)
                StartRoundMultiPlayer();
        }

        /// <summary>
        /// The server unlocks award 11 for each player with at least 500 total money, sends EndGame
        /// and returns to the menu one second later; a client returns to the menu at once.
        /// </summary>
        void EndGame()
        {
            if (SystemState != BattleHavocSystemStates.MultiPlayer)
                return;

            if (NetworkManager.IsServer)
            {
                foreach (Player player in Players)
                    if (player.TotalMoney >= 500)
                        player.UnlockAward((ushort)11);

                SendGameEvent((ushort)MultiplayerEvents.EndGame);
                TaskScheduler.ScheduleTask(1f, delegate()
                {
                    GoToState(BattleHavocSystemStates.Menu);
                });
            }
            else
            {
                GoToState(BattleHavocSystemStates.Menu);
            }
        }

        /// <summary>
        /// Tears down all gameplay state when play is left: mission, entities, tanks, buy screen,
        /// QuickFingers, sounds, effects, text modules, music, the network session and three
        /// content pools.
        /// </summary>
        void FinalizeGameplay()
        {
            m_lobby_background = null;
            m_mission_thumb_texture = null;
            m_mission_info_string = null;
            // Waits for the background loader thread to finish, so the mission is not unloaded
            // while that thread may still be working on it.
            if (IsMissionLoading)
            {
                t_mission_loader.Join();                
            }

            if (ActiveMission != null)
            {
                ActiveMission.UnLoad();
                ActiveMission = null;
                IsMissionLoaded = false;
            }

            EntityManager.RemoveAllEntities(true);
            EntityFactory.ClearRecycleBin();

            ShadowManager.Clean();

            // Dispose of the tanks
            while (Tank.ActiveTanks.Count > 0)
            {
                // Always takes index 0, so the loop ends only once each Dispose takes its tank out
                // of Tank.ActiveTanks.
                Tank.ActiveTanks[0].Dispose();
            }

            GP_QuickCoolDownEnabled = false;
            // CooldownMultiplier is static, so it is set back to 1.0 here; otherwise a value set
            // during this game would carry into the next one.
            DreamscapeEngine.Game.Objects.Devices.Device.CooldownMultiplier = 1.0f;
            // Cleared so that the too-few-players message can be shown again in a later game.
            TooFewPlayersThrown = false;

            if (BuyScreen != null)
            {
                BuyScreen.Dispose();
                BuyScreen = null;
            }

            if (QuickFingers != null)
            {
                QuickFingers.Dispose();
                QuickFingers = null;
            }

            SoundManager.Clear();
            EffectManager.ClearGenericEffects();
            LoadedMissionEntities.Clear();

            if (GameMenu != null && GameMenu.IsActive)
                GameMenu.Close();

            EndSong();
            PowerupTextModule.RecycleAllItems();
            DamageTextModule.RecycleAllItems();
            ScreenAnnouncementModule.RecycleAllItems();            

            // The session is left before the content pools are unloaded, and the main menu pool is
            // unloaded as well.
            NetworkManager.LeaveGame();
            Content.Unload(ResourcePool.Game);
            Content.Unload(ResourcePool.Entity);
            Content.Unload(ResourcePool.MainMenu);
        }

        /// <summary>
        /// Advances one frame of gameplay. The order is: countdown, physics, entities and text,
        /// round timer, server-only rules, border rules for every entity, falls off the map, the
        /// game menu, and finally the check for too few players.
        /// </summary>
        public void UpdateGameplay(float elapsed)
        {
            if (ActiveMission == null)
            {
                return;
            }

            if (StartRoundCountDown.IsActive)
                StartRoundCountDown.Update(elapsed);

            if (MultiplayerState == MultiPlayerStateEnum.Playing || MultiplayerState == MultiPlayerStateEnum.FinalizeRound || MultiplayerState == MultiPlayerStateEnum.EndRound)
            {
                // Physics runs only in these three states, so bodies stay still behind the score
                // and buy screens.
                PhysicsSimulator.Update(elapsed);
            }

            EntityManager.Update(elapsed);  
            DamageTextModule.Update(elapsed);
            PowerupTextModule.Update(elapsed);
            ScreenAnnouncementModule.Update(elapsed);      

            if (MultiplayerState == MultiPlayerStateEnum.Playing)
            {
                if (MultiplayerGameType != MultiplayerGameTypeEnum.Deathmatch)
                    QuickFingers.Update(elapsed);

                // if there is a timer, update the timer
                if (RoundDuration > 0 && RoundTimeLeft > 0f)
                {
                    // Clamped at zero, e.g. 0.3 left with a 0.5 frame gives 0, which the expiry
                    // checks below look for.
                    RoundTimeLeft = Math.Max(0, RoundTimeLeft - elapsed);
                    if (MultiplayerGameType == MultiplayerGameTypeEnum.Deathmatch)
                    {
                        // Ceiling rounds up, so 61.2 seconds left shows 62, which is "1:02"; the
                        // string is formatted and measured again only when that whole-second value
                        // changes.
                        m_timer_value = (int)Math.Ceiling(RoundTimeLeft);
                        if (m_timer_value != m_last_timer_value)
                        {                            
                            m_timer_span = TimeSpan.FromSeconds(m_timer_value);
                            CurrentRoundTimerString = string.Format("{0}:{1:00}",m_timer_span.Minutes, m_timer_span.Seconds);
                            CurrentRoundTimerStringOrigin = ScreenFont.MeasureString(CurrentRoundTimerString);
                            CurrentRoundTimerStringOrigin.X = CurrentRoundTimerStringOrigin.X * .5f;
                            CurrentRoundTimerStringOrigin.Y = CurrentRoundTimerStringOrigin.Y * .5f;
                            m_last_timer_value = m_timer_value;
                        }
                    }
                }
            }
            else if (MultiplayerState == MultiPlayerStateEnum.BuyRound)
            {
                BuyScreen.Update(elapsed);
            }

            if (NetworkManager.IsServer)
            {
                if (MultiplayerState == MultiPlayerStateEnum.Playing)
                {
                    if (EnablePowerupDrops)
                    {
                        // The delay counts down each frame and is refilled with a random value
                        // between the min and max constants. It is refilled even when five or more
                        // powerups are already live, so a skipped drop waits a full new delay.
                        PowerUpDropDelay -= elapsed;
                        if (PowerUpDropDelay <= 0)
                        {
                            PowerUpDropDelay = DreamRandom.Float(C_MIN_POWERUP_DROP_DELAY, C_MAX_POWERUP_DROP_DELAY);

                            if (PowerupContainer.LivePowerups < 5)
                            {
                                // Limits drops to the middle 70% of the width, e.g. a 2000-wide
                                // mission gives x from 300 to 1700.
                                float left_boundry = ActiveMission.MissionSize.X * .15f;
                                float right_boundry = left_boundry + (ActiveMission.MissionSize.X * .7f);

                                Vector2 position = Vector2.Zero;

                                // can't use the functions to set these, because the container knows
                                // no NetworkManager and will crash upon setting.. this way it doesnt..
                                position.Y = -50f;

                                if (CurrentMapType == MultiplayerMapType.Landscape)
                                {
                                    // the range restriction is because I dont wish the powerups
                                    // appearing off-screen.. it is really annoying to hear the pickup
                                    // sound over with and not find where the powerup was..
                                    position.X = DreamRandom.Float(left_boundry, right_boundry);
                                }
                                else
                                {
                                    // Where do the powerups go when the mission is
                                    // top to bottom, like the moon or w/e?
                                    position.X = GetRandomValidPlatform().Position.X;
                                }

                                // One roll picks both type and value. Below .12 gives Damage 25,
                                // below .48 Money 25, below .57 Money 50 and below .6 Money 100.
                                // Above that, each tenth gives a health kit, jump jets, armor or
                                // double damage. A roll of 0.5 gives a points container with Money
                                // 50.
                                float chance = DreamRandom.Float();
                                Entity item = null;                                
                                if (chance < .6f) // random points
                                {
                                    item = EntityFactory.Request(EntityTypeLibrary.GetType("PointsContainer"), null, 0, true, true);
                                    if (chance < .12f)
                                    {
                                        (item as PointsContainer).Damage = 25;
                                    }
                                    else if (chance < .48f)
                                    {
                                        (item as PointsContainer).Money = 25;
                                    }
                                    else if (chance < .57f)
                                    {
                                        (item as PointsContainer).Money = 50;
                                    }
                                    else
                                    {
                                        (item as PointsContainer).Money = 100;
                                    }
                                }
                                else
                                {
                                    if (chance < .7f) // health (10%)
                                    {
                                        item = EntityFactory.Request(EntityTypeLibrary.GetType("HealthKit"), null, 0, true, true);
                                    }                                    
                                    else if (chance < .8f) // unlimited jump jets (10%)
                                    {
                                        item = EntityFactory.Request(EntityTypeLibrary.GetType("UnlimitedJumpJets"), null, 0, true, true);
                                    }
                                    else if (chance < .9f) // enhanced armor (10%)
                                    {
                                        item = EntityFactory.Request(EntityTypeLibrary.GetType("EnhancedArmorContainer"), null, 0, true, true);
                                    }
                                    else // double damage (10%)
                                    {
                                        item = EntityFactory.Request(EntityTypeLibrary.GetType("DoubleDamageContainer"), null, 0, true, true);
                                    }
                                }
                                // The position is set after the item is created, and only when the
                                // factory returned one.
                                if (item != null)
                                    item.SetPosition(position);
                            }
                        }
                    }

                    // has the round timer ran out?
                    if (RoundDuration > 0)
                    {
                        // In Elimination an expired timer turns on quick cooldown once, guarded by
                        // the flag; in Deathmatch it ends the round. FinalizeRoundMultiPlayer
                        // leaves the Playing state, so that call is not repeated.
                        if (MultiplayerGameType == MultiplayerGameTypeEnum.Elimination)
                        {
                            if (RoundTimeLeft <= 0 && !GP_QuickCoolDownEnabled)
                                EnabledQuickCooldown();
                        }
                        else if (MultiplayerGameType == MultiplayerGameTypeEnum.Deathmatch)
                        {
                            if (RoundTimeLeft <= 0)
                                FinalizeRoundMultiPlayer();
                        }
                    }

                    if (MultiplayerGameType == MultiplayerGameTypeEnum.Elimination)
                    {
                        // The round ends when at most one tank is alive. This is checked only when
                        // more than one tank is in play, or when a single tank has been destroyed,
                        // so a lone living tank never ends it.
                        if ((Tank.ActiveTanks != null && Tank.ActiveTanks.Count > 1) || (Tank.ActiveTanks != null && Tank.ActiveTanks.Count == 1 && Tank.ActiveTanks[0].IsDestroyed))
                        {
                            if (Tank.ActiveTanks.CountLiveTanks() <= 1)
                                FinalizeRoundMultiPlayer();
                        }
                    }
                    else if (MultiplayerGameType == MultiplayerGameTypeEnum.Deathmatch)
                    {
                        // Deathmatch respawns run on the server. Each destroyed tank with a
                        // network gamer whose timer has reached zero is sent to the next spawn
                        // point, broadcast reliably to all clients, then respawned locally.
                        for (int t = 0; t < Tank.ActiveTanks.Count; t++)
                        {
                            if (!Tank.ActiveTanks[t].IsDestroyed || Tank.ActiveTanks[t].ControllingPlayer.NetGamer == null)
                                continue;

                            if (Tank.ActiveTanks[t].TimeToRespawn <= 0)
                            {
                                RespawnMessage.GamerID = Tank.ActiveTanks[t].ControllingPlayer.NetGamer.Id;
                                RespawnMessage.Position = SpawnPointList[NextDeathMatchSpawnPoint++].Position; 
                                NetworkManager.MessageManager.SendMessageToAllClients(NetworkManager.ActiveSession.LocalGamers[0], RespawnMessage, SendDataOptions.Reliable);

                                // Spawn points are used in turn and wrap, e.g. with 4 points,
                                // index 3 is used, the counter becomes 4 and resets to 0.
                                if (NextDeathMatchSpawnPoint >= SpawnPointList.Count)
                                    NextDeathMatchSpawnPoint = 0;

                                Tank.ActiveTanks[t].Respawn(RespawnMessage.Position);
                            }
                        }
                    }
                }
                else if (MultiplayerState == MultiPlayerStateEnum.FinalizeRound)
                {
                    // EndRoundMultiPlayer runs only once no projectiles remain and more than 2
                    // seconds have passed; it leaves this state, so it runs once.
                    FinalizeTimeElapsed += elapsed;

                    if (Projectile.LiveProjectiles == 0 && FinalizeTimeElapsed > 2f)
                    {
                        // Is the round over?
                        EndRoundMultiPlayer();
                    }
                }
            }

            // Walks backwards so that entities removed during the pass do not shift the ones still
            // to be visited.
            for (int e = EntityManager.ActiveEntities.Count - 1; e >= 0; e--)
            {
                Entity entity = EntityManager.ActiveEntities[e];

                // network lag might cause the collision sync message to arrive
                // before the shadow itself. this would allow an entity to fall
                // through the world, so skip network shadows until they have
                // received a sync
                if (entity.IsNetworkShadow && !entity.ReceivedNetworkSync)
                    continue;
                 

                // Entities more than 5000 above the top are removed.
                if (entity.Position.Y < -5000)
                    entity.Remove();

                if (entity.CollisionGeometry != null)
                {
                    // Remove the entity if it is off of the map horizontally
                    if (((int)entity.Flags & (int)EntityFlags.RemoveOnHorizontalLevelAdvance) == (int)EntityFlags.RemoveOnHorizontalLevelAdvance 
                        && (entity.CollisionGeometry.AABB.Max.X < 0f || entity.CollisionGeometry.AABB.Min.X > ActiveMission.MissionSize.X))
                    {
                        entity.Remove();
                    }
                    else if (((int)entity.Flags & (int)EntityFlags.BounceLeftRightAtBorders) == (int)EntityFlags.BounceLeftRightAtBorders 
                        && entity.CollisionGeometry.AABB.Min.X < 96f)
                    {                                                                        
                        // Pushes the box back to x = 96 and, only if it is still moving left,
                        // reverses X velocity scaled by restitution. For example, Min.X 90 moves
                        // by +6, and -100 with restitution 0.5 becomes +50.
                        entity.Move(96f - entity.CollisionGeometry.AABB.Min.X, 0);
                        if(entity.LinearVelocity.X < 0)
                            entity.LinearVelocity = new Vector2(entity.LinearVelocity.X * -entity.CollisionGeometry.RestitutionCoefficient, entity.LinearVelocity.Y);                        
                    }
                    else if (((int)entity.Flags & (int)EntityFlags.BounceLeftRightAtBorders) == (int)EntityFlags.BounceLeftRightAtBorders 
                        && entity.CollisionGeometry.AABB.Max.X > ActiveMission.MissionSize.X - 96f)
                    {                        
                        // The right border sits 96 inside the mission width, e.g. 1904 for a width
                        // of 2000, so Max.X 1910 moves by -6.
                        entity.Move(ActiveMission.MissionSize.X - 96f - entity.CollisionGeometry.AABB.Max.X, 0);
                        if(entity.LinearVelocity.X > 0)
                            entity.LinearVelocity = new Vector2(entity.LinearVelocity.X * -entity.CollisionGeometry.RestitutionCoefficient, entity.LinearVelocity.Y);                        
                    }

                    // Check for bounce at top bound
                    if (((int)entity.Flags & (int)EntityFlags.BounceAtTopBounds) == (int)EntityFlags.BounceAtTopBounds && entity.CollisionGeometry.AABB.Min.Y < 35)
                    {                        
                        // Same rule at the top, with a limit of y = 35 and only upward motion
                        // reversed.
                        entity.Move(0, 35 - entity.CollisionGeometry.AABB.Min.Y);
                        if(entity.LinearVelocity.Y < 0)
                            entity.LinearVelocity = new Vector2(entity.LinearVelocity.X, entity.LinearVelocity.Y * -entity.CollisionGeometry.RestitutionCoefficient);                                                
                    }

                    if (CurrentMapType == MultiplayerMapType.Platform)
                    {
                        // On platform maps, anything other than a tank falling 25 below the
                        // mission bottom is removed; tanks are handled by the fall check below.
                        if (entity.CollisionGeometry.AABB.Min.Y > ActiveMission.MissionSize.Y + 25 && !(entity is Tank))
                        {
                            entity.Remove();
                        }
                    }
                }                
            }

            if (MultiplayerState == MultiPlayerStateEnum.Playing)
            {
                if (CurrentMapType == MultiplayerMapType.Platform)
                {
                    // Update the tanks and kill those that fell off the map
                    for (int i = 0; i < Tank.ActiveTanks.Count; i++)
                    {
                        Tank tank = Tank.ActiveTanks[i];

                        // Respawn timers are advanced here on every peer, and the server's respawn
                        // loop above acts once a timer reaches zero.
                        if (MultiplayerGameType == MultiplayerGameTypeEnum.Deathmatch && tank.IsDestroyed && tank.TimeToRespawn > 0)
                            tank.UpdateRespawn(elapsed);

                        if (!tank.IsImplemented)
                            continue;

                        // Tank is off the map, kill it
                        if (tank.CollisionGeometry.AABB.Max.Y > 645)
                        {
                            // A tank this peer owns takes 500 damage and is force-synced before
                            // removal, so other peers learn of the death. A network shadow is
                            // removed only once it is already destroyed.
                            if (!tank.IsNetworkShadow)
                            {
                                tank.DamageModule.ApplyDamage(500, null);
                                NetworkManager.MessageManager.ForceSyncNow(tank);
                                tank.Remove();
                            }
                            else if (tank.IsDestroyed)
                                tank.Remove();
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < Tank.ActiveTanks.Count; i++)
                    {
                        Tank tank = Tank.ActiveTanks[i];
                        if (MultiplayerGameType == MultiplayerGameTypeEnum.Deathmatch && tank.IsDestroyed && tank.TimeToRespawn > 0)
                            tank.UpdateRespawn(elapsed);
                    }
                }

            }

            // An open game menu gets the update. Otherwise, while Playing and not paused, the
            // first local player to newly press Start opens it.
            if (GameMenu.IsActive)
                GameMenu.Update(elapsed);
            else if (!IsGamePaused)
            {
                // are we multiplayer? can be in ExitOptionsMenu if State is currently multiplayer, and pauses exit when it shouldn't
                // and is it split screen?
                if (MultiplayerState == MultiPlayerStateEnum.Playing && !GameMenu.IsActive)
                {
                    for (int i = 0; i < Players.Count; i++)
                    {
                        if (Players[i].IsLocal && Players[i].Input.ButtonStart.IsNewlyPressed)
                        {
                            GameMenu.Activate(Players[i]);
                            break;
                        }
                    }
                }
            }

            // less than two tanks and the network game
            if (!IsGamePaused)
                if (Tank.ActiveTanks.Count <= 1 && !TooFewPlayersThrown && (MultiplayerState != MultiPlayerStateEnum.ShowingScore || CurrentRound != MaxRounds))
                {                    
                    MessageBox.Show(Players[0], "Network game has ended because there were too few players to keep playing.", MessageBoxButtonLayout.Cancel);
                    TooFewPlayersThrown = true;
                    GoToState(BattleHavocSystemStates.Menu);
                }

        }

        /// <summary>
        /// Renders the world in Playing, FinalizeRound, EndRound and ShowingScore, but not in
        /// BuyRound. It then draws the overlays for the current state in one sprite batch.
        /// </summary>
        private void DrawGameplay()
        {
            if (ActiveMission == null)
                return;

            if (MultiplayerState == MultiPlayerStateEnum.Playing || MultiplayerState == MultiPlayerStateEnum.FinalizeRound || MultiplayerState == MultiPlayerStateEnum.EndRound || MultiplayerState == MultiPlayerStateEnum.ShowingScore)
                RenderManager.RenderScreen();

            SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            if (MultiplayerState == MultiPlayerStateEnum.ShowingScore)
                ScoreBoard.Draw();
            else if (MultiplayerState == MultiPlayerStateEnum.BuyRound)
                BuyScreen.Draw();
        
            if (MultiplayerState == MultiPlayerStateEnum.Playing || MultiplayerState == MultiPlayerStateEnum.FinalizeRound || MultiplayerState == MultiPlayerStateEnum.EndRound)
            {
                if (CurrentRoundString != null)
                {
                    // Drawn first in black at the shadow position, then in white on top.
                    SpriteBatch.DrawString(ScreenFont, CurrentRoundString, CurrentRoundStringShadowPosition, Color.Black, 0f, CurrentRoundStringOrigin, 1f, SpriteEffects.None, 1f);
                    SpriteBatch.DrawString(ScreenFont, CurrentRoundString, CurrentRoundStringPosition, Color.White, 0f, CurrentRoundStringOrigin, 1f, SpriteEffects.None, 1f);
                }

                if (MultiplayerGameType == MultiplayerGameTypeEnum.Deathmatch && CurrentRoundTimerString != null)
                {
                    SpriteBatch.DrawString(ScreenFont, CurrentRoundTimerString, CurrentRoundTimerStringShadowPosition, Color.Black, 0f, CurrentRoundTimerStringOrigin, 1f, SpriteEffects.None, 1f);
                    Color color = Color.White;
                    // Under 10 seconds the timer pulses: red stays 255 while green and blue both
                    // follow the pulsating value.
                    if (RoundTimeLeft <= 10f)
                    {
                        byte r = (byte)DreamMath.Pulsate(ParentGame.TotalElapsedGameTime, 5, 0, C_PLATFORM_SCREEN_PADDING_Y);
                        color = new Color((byte)255, r, r, (byte)255);
                    }

                    SpriteBatch.DrawString(ScreenFont, CurrentRoundTimerString, CurrentRoundTimerStringPosition, color, 0f, CurrentRoundTimerStringOrigin, 1f, SpriteEffects.None, 1f);
                }
                
                ScreenAnnouncementModule.Draw();
                QuickFingers.Draw();
            }


            // The countdown and game menu are drawn last in the batch, so they sit on top of the
            // other overlays.
            if (MultiplayerState == MultiPlayerStateEnum.Playing)
            {
                if (StartRoundCountDown.IsActive)
                    StartRoundCountDown.Draw(SpriteBatch);      

                if (GameMenu.IsActive)
                    GameMenu.Draw();
            }

            SpriteBatch.End();
        }

        /// <summary>
        /// Draws one camera's view in three batches: the background in camera space, then the HUD
        /// in screen space, then entities, effects, foreground, text and border textures in camera
        /// space. Post-process effects run after all three.
        /// </summary>
        private void RenderGameScene(Camera c)
        {
            SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, c.Transform);
            ActiveMission.Level.Layout.DrawBackground(SpriteBatch, ActiveMission.Level.Resources, c.ScreenClip, true, true);
            SpriteBatch.End();

            SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            HUD.Draw();
            SpriteBatch.End();

            SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, c.Transform);
            EntityManager.Draw();
            EffectManager.Draw(c.Transform);
            ActiveMission.Level.Layout.DrawForeground(SpriteBatch, ActiveMission.Level.Resources, c.ScreenClip);
            DamageTextModule.Draw();
            PowerupTextModule.Draw();

            // Border textures go at x 0 and, flipped, at width minus 96. A second pair is drawn at
            // y 2048 when the mission is taller than 2048.
            SpriteBatch.Draw(ScreenBoundsTexture, Vector2.Zero, Color.White);
            if (ActiveMission.MissionSize.Y > 2048)
            {
                // Bottom Left
                SpriteBatch.Draw(ScreenBoundsTexture, BottomLeftScreenBorder, Color.White);
            }
            SpriteBatch.Draw(ScreenBoundsTexture, new Vector2(ActiveMission.MissionSize.X - 96, 0), null, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.FlipHorizontally, 1f);
            if (ActiveMission.MissionSize.Y > 2048)
            {
                // Bottom Right
                SpriteBatch.Draw(ScreenBoundsTexture, new Vector2(ActiveMission.MissionSize.X - 96, 2048), null, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.FlipHorizontally, 1f);
            }

            SpriteBatch.End();

            EffectManager.ExecutePostProcessEffects(c.Transform);
        }
    }
}
