using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;

using DreamscapeEngine;
using DreamscapeEngine.Animation;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Damage;
using DreamscapeEngine.Animation;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Game.Entities.Management;
using DreamscapeEngine.Game.Entities.Objects;
using DreamscapeEngine.Game.Level;
using DreamscapeEngine.Game.Objects.Devices;
using DreamscapeEngine.Networking.Messaging;

using BattleHavoc.Game.Entities.Units;
using BattleHavoc.Game.Entities.Projectiles;
using BattleHavoc.Game.Entities.Objects.Platforms;


using BattleHavoc.Game.Module.Menu;
using BattleHavoc.Networking;

#region BattleHavocModule - Game Module Class

namespace BattleHavoc
{
	internal partial class BattleHavocModule : DreamscapeEngine.Game.GameModule, IAnimatable
	{
		// Announcement: can also be used to display only to local players
		public void Announce(string announcement, Color announcementColor, bool global)
		{
			// call overload
			Announce(announcement, announcementColor, false /* networkBroadcast */, global /* globalSpace */);
		}

		public void Announce(string announcement, Color announcementColor, bool networkBroadcast, bool global)
		{
			// call overload
			Announce(announcement, announcementColor, networkBroadcast, AnnouncementPosition, global);
		}

		public void Announce(string announcement, Color announcementColor, bool networkBroadcast, Vector2 position, bool global)
		{
			// local announcement
			if (global) ScreenAnnouncementModule.PostText(
				announcement,
				announcementColor,
				position,
				1 /* textScale */,
				3.0f /* textDuration */,
				new Vector2(0, -5) /* textVelocity */,
				null /* texture */
			);

			else DamageTextModule.PostText(
				announcement,
				announcementColor,
				position,
				1.0f /* scale */,
				2.0f /* duration */,
				new Vector2(0.0f, -5.0f) /* velocity */,
				null /* image */
			);

			// send announcement
			if (networkBroadcast)
			{
				// Begin Critical Section
				lock (AnnouncementMessage)
				{
					// set parameters
					AnnouncementMessage.GlobalAnnouncement = global;
					AnnouncementMessage.Announcement = announcement;
					AnnouncementMessage.Color = announcementColor;
					AnnouncementMessage.Position = position;

					// send
					NetworkManager.MessageManager.SendMessageToAllClients(
						NetworkManager.ActiveSession.LocalGamers[0],
						AnnouncementMessage,
						SendDataOptions.Reliable
					);
				} // End Critical Section
			}
		}

		// Network Event Methods
		public override void MissionEntityCreated(Guid guid)
		{
			// enqueue for later
			LoadedMissionEntities.Enqueue(guid);
		}

		public override void HandleGameEvent(ushort eventID)
		{
			// operate by state
			switch (SystemState)
			{
				case BattleHavocSystemStates.MultiPlayer:
					HandleNetworkMultiPlayerEvents(eventID);
					break;
			}

			base.HandleGameEvent(eventID);
		}

		public override void CurrentNetworkSessionEnded(NetworkSessionEndReason reason)
		{
			// going back to menu is required
			if (PendingSystemState != BattleHavocSystemStates.None || SystemState != BattleHavocSystemStates.Menu)
			{
				// returning to the menu
				ForceReturnToMenu = true;
			}

			// display message if the player was actually in a network lobby or not
			if (SystemState != BattleHavocSystemStates.Tutorial
				&& SystemState != BattleHavocSystemStates.SinglePlayer)
			{
				MessageBox.Show(null, "The game session you were connected to has ended!");
			}
		}

		public override void HandleInitialDataSyncRequest(NetworkGamer gamer, bool isResponse)
		{
			// send all the entities that are owned by us
			for (int i = 0; i < Tank.ActiveTanks.Count; i++)
			{
				// sync tank to gamer, who the local machine will own
				Tank tank = Tank.ActiveTanks[i];
				// Only tanks this machine owns are sent; each other machine syncs its own.
				if (!tank.IsNetworkMaster) continue;

				// sync
				NetworkManager.SyncEntityToGamer(tank, gamer);
			}

			// sync fastest times, too
			FastestTimeManager.ShareFastestTimes(this, gamer);

			// let other handle baseclass calls
			base.HandleInitialDataSyncRequest(gamer, isResponse);
		}

		public override void RegisterNewPlayer(Player p, bool syncEntities)
		{
			// let game module handle baseclass calls
			base.RegisterNewPlayer(p, syncEntities);

			// just add the player to our list
			if(SystemState == BattleHavocSystemStates.Lobby || PendingSystemState == BattleHavocSystemStates.Lobby)
			{
				PlayerJoinedLobby(p, syncEntities);
			}
		}

		public override void UnRegisterPlayer(Player p)
		{
			// Call base-class method first
			base.UnRegisterPlayer(p);

			switch (SystemState)
			{
				case(BattleHavocSystemStates.Lobby):
					// update the player list
					PlayerLeftLobby(p);
					break;
			}

			// remove the tank
			for (int i = 0; i < Tank.ActiveTanks.Count; i++)
			{
				// Stops at the first tank controlled by the leaving player.
				if (Tank.ActiveTanks[i].ControllingPlayer == p)
				{
					Tank.ActiveTanks[i].Dispose();
					break;
				}
			}
		}

		public override Vector2 GetWorldSize()
		{
			// performance note suggests this is done rarely, thus caching
			// is not necessary since it is pretty much retrieving a constant.
			return ActiveMission.Level.Layout.LayoutSize;
		}

		// Update Method
		public override void Update(float elapsed)
		{
			// let others handle game module call
			base.Update(elapsed);

			// called always, if intro or any game loading is active,
			// the game should not return to the menu, so we will force the menu
			if(SystemState != BattleHavocSystemStates.Intro && IsLoadingActive == false) {
				// if the master player doesn't exist, thats a problem
				// note: checking for master player is apparently not enough, all players can be logged out
				// even when xbox live is off, so we need to check for the master player to be actually signed in
				// so we don't crash the game when it refers to a null gamer
				if (MasterPlayer == null || SignedInGamer.SignedInGamers[MasterPlayer.LocalPlayerIndex] == null) {
					// Sends the game back to the intro when the master gamer is missing or signed
					// out, so later code never uses a null gamer.
					GoToState(BattleHavocSystemStates.Intro);
				}
			}

			// apply time scale
			if (TimeScale != 1.0f) elapsed *= TimeScale;

			// update depending on state
			if (SystemState != BattleHavocSystemStates.Intro && MasterPlayer == null) { return; }
			switch(SystemState)
			{
				case(BattleHavocSystemStates.Intro):
					UpdateIntro(elapsed);
					break;
				case(BattleHavocSystemStates.Menu):
					if(IsGamePaused == false) { UpdateMenu(elapsed); }
					break;
				case(BattleHavocSystemStates.Lobby):
					UpdateLobby(elapsed);
					break;
				case(BattleHavocSystemStates.MultiPlayer):
					UpdateGameplay(elapsed);
					break;
				case(BattleHavocSystemStates.Tutorial):
					UpdateTutorial(elapsed);
					break;
				case(BattleHavocSystemStates.SinglePlayer):
					UpdateSinglePlayer(elapsed);
					break;
			}

			// update mission entity creation if the queue is not empty
			// note that trying to check this state on the network callback was not working, so
			// we do it here.
			if (IsMissionLoaded && LoadedMissionEntities.Count > 0)
			{
				// Entities queued by the network callback are created only after the mission has
				// loaded, and the whole queue is drained in one frame.
				while (LoadedMissionEntities.Count > 0)
				{
					ActiveMission.MissionEntityCreated(LoadedMissionEntities.Dequeue());
				}
			}

			// check for pending accepted network invite
			if (AcceptedInvitePending && SystemState > BattleHavocSystemStates.None && IsGamePaused == false)
			{
				// go through all gamers and check them for xbox live membership, etc.
				bool InviteFailed = false;
				// Checks all four local controller slots; one gamer without Live or online
				// privileges fails the invite for everyone.
				for (PlayerIndex i = 0; i <= PlayerIndex.Three; i++)
				{
					// get this player
					SignedInGamer g = Gamer.SignedInGamers[i];
					if (g != null)
					{
						// check for accepting prevention state
						if (g.IsSignedInToLive == false || g.Privileges.AllowOnlineSessions == false)
						{
							// show message
							MessageBox.Show(null, string.Format("Failed to join invited session because {0} is not allowed to play in Xbox live games.", g.Gamertag));
							InviteFailed = true;
							AcceptedInvitePending = false;
						}
					}
				}

				// check
				if (InviteFailed == false)
				{
					// are we in the menu state?
					if (SystemState != BattleHavocSystemStates.Menu) {
						// go back to the menu
						ForceReturnToMenu = true;
					}
					else {
						// make connection
						NetworkManager.JoinInvitedSession(SignedInGamer.SignedInGamers.Count /* availableLocalGamers */);

						// transition to lobby
						GoToState(BattleHavocSystemStates.Lobby);

						// acceptance handled
						AcceptedInvitePending = false;
					}
				}
			}

			// check for return to menu
			if (ForceReturnToMenu && PendingSystemState == BattleHavocSystemStates.None && IsLoadingActive == false) {
				// Waits until no fade transition is pending and no loading is active, so the
				// forced switch never interrupts either.
				if(SystemState != BattleHavocSystemStates.Menu) QuickGoToState(BattleHavocSystemStates.Menu);
				ForceReturnToMenu = false;
			}

			// update any adiitional high level display
			AwardAnnouncer.Update(elapsed);
			ImageOverlayManager.Update(elapsed);
			if (ImageOverlayManager.IsOverlayActive && MasterPlayerInput.ButtonA.IsNewlyPressed) ImageOverlayManager.PopOverlay();

			// update loading icon
			if (IsLoadingActive) LoadingIcon.Update(elapsed);
			
			// update fastest times
			if(FastestTimeManager.IsLoaded == false) {
				FastestTimeManager.LoadFastestTimes();
			}
			else if(FastestTimeManager.IsSaveRequired) {
				FastestTimeManager.SaveFastestTimes();
			}
		}

		// Song Playback
		internal void PlayMenuSong()
		{
			// check
			if (MediaPlayer.State == MediaState.Playing) return;

			// play
			MediaPlayer.Play(
				Content.Load<Song>(ResourcePool.GAME_RESOURCES, "Sounds\\Music\\TrackMenu")
				);
		}

		private void PlayBuyRoundSong()
		{
			// stop current song
			EndSong();

			// start main menu theme song
			PlayMenuSong();
		}

		private void PlayNextActionSong()
		{
			// stop current song
			EndSong();

			// play
			MediaPlayer.Play(
				Content.Load<Song>(ResourcePool.GAME_RESOURCES, ActionSongPaths[ActionSongIndex])
			);

			// cycle to next song
			if (ActionSongIndex == ActionSongPaths.Length - 1) ActionSongIndex = 0;
			else ActionSongIndex++;
		}

		private void PlayFastTrack()
		{
			// stop current song
			EndSong();

			// play
			MediaPlayer.Play(FastTrackSong);
		}

		internal void EndSong()
		{
			// stop if we are currently playing
			if (MediaPlayer.State == MediaState.Playing)
				MediaPlayer.Stop();
		}

		// SystemState Switching
		public void GoToState(BattleHavocSystemStates state)
		{
			// check for already pending switch
			if (PendingSystemState != BattleHavocSystemStates.None)
				return;

			// check
			if (SystemState == state) return;

			// notify pending switch
			PendingSystemState = state;

			// fade out screen
			FadeOut(null);

			// schedule change
			PendingSystemStateChangeTask = TaskScheduler.ScheduleTask(0.2f, delegate()
				{
					// transistion now
					EndState(SystemState, state);
					// EndState runs before BeginState and SystemState is still the old value here,
					// so BeginState receives the previous state as oldState.
					BeginState(state, SystemState);

					// update fade
					FadeIn(null);

					// set new state
					SystemState = state;

					// no more pending
					PendingSystemState = BattleHavocSystemStates.None;
				}, true /* cancellable */);
		}

		protected void QuickGoToState(BattleHavocSystemStates state)
		{
			// already there?
			if (SystemState == state &&
				PendingSystemState == BattleHavocSystemStates.None) return;

			// cancel prior?
			if (PendingSystemStateChangeTask != 0)
			{
				TaskScheduler.CancelTask(PendingSystemStateChangeTask);
				// Zero marks that no transition task is scheduled.
				PendingSystemStateChangeTask = 0; // id invalid
			}

			// update states
			EndState(SystemState, state);
			// SystemState is still the old state here, so it is passed as oldState; it is set only
			// after both calls.
			BeginState(state, SystemState);

			// set new depth/fade
			FadeIn(null);

			// update state now
			SystemState = state;
			// Clears any pending GoToState target so later GoToState calls are accepted again.
			PendingSystemState = BattleHavocSystemStates.None;
		}

		public void EndState(BattleHavocSystemStates state, BattleHavocSystemStates newState)
		{
			// stop all current animations
			TaskScheduler.CancelAllTasks(false);

			// kill any ongoing animations
			Animator.CancelAllAnimations(false);

			// cleanup any resources used by the sub state screen
			switch (state)
			{
				case BattleHavocSystemStates.Menu:
					DisposeMenu();
					break;
				case BattleHavocSystemStates.Lobby:
					EndLobbyState();
					break;
				case BattleHavocSystemStates.MultiPlayer:
					FinalizeGameplay();
					break;
				case BattleHavocSystemStates.Tutorial:
					FinalizeTutorial();
					break;
				case BattleHavocSystemStates.SinglePlayer:
					FinalizeSinglePlayer();
					break;
			}
		}

		public void BeginState(BattleHavocSystemStates state, BattleHavocSystemStates oldState)
		{
			// initialize any needed resources for the state screen
			switch (state)
			{
				case BattleHavocSystemStates.Intro:
					InitializeIntro();
					break;
				case BattleHavocSystemStates.Menu:
					InitializeMenu();
					break;
				case BattleHavocSystemStates.Lobby:
					InitializeLobby();
					break;
				case BattleHavocSystemStates.Tutorial:
					LoadTutorial();
					break;
				case BattleHavocSystemStates.SinglePlayer:
					LoadSinglePlayer();
					break;
			}
		}

		// Draw Methods
		public override void Draw()
		{
			// draw based on state
			switch (SystemState)
			{
				case BattleHavocSystemStates.Intro:
					DrawIntro();
					break;
				case BattleHavocSystemStates.Menu:
					DrawMenu();
					break;
				case BattleHavocSystemStates.Lobby:
					DrawLobby();
					break;
				case BattleHavocSystemStates.MultiPlayer:
					DrawGameplay();
					break;
				case BattleHavocSystemStates.Tutorial:
					DrawTutorial();
					break;
				case BattleHavocSystemStates.SinglePlayer:
					DrawSinglePlayer();
					break;
			}

			// draw high level display
			SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
			ImageOverlayManager.Draw();
			// The overlay covers the full 1280x720 screen.
			if(DrawOverlay == true) SpriteBatch.Draw(BlankWhiteTexture, new Rectangle(0, 0, 1280, 720), OverlayColor);
			
			// draw loading icon if we are currently in a loading context while not being in the lobby (we have our own loading icon for singleplayer/tutorial there
			if (IsLoadingActive == true && SystemState != BattleHavocSystemStates.Lobby) {
				// custom draw on left side
				SpriteBatch.Draw(LoadingIcon.Texture, new Vector2(1070, 590), LoadingIcon.FrameRectangle, Color.White);
			}

			// awards
			AwardAnnouncer.Draw();
			SpriteBatch.End();

			// let base handle draw call for any other player fluff
			base.Draw();
		}

		// MultiPlayer Helper
		// switches
		public byte CurrentRound { get; protected set; }
		public byte MaxRounds { get; protected set; }
		public float RoundDuration { get; protected set; }
		public MultiplayerGameTypeEnum MultiplayerGameType { get; protected set; }
		
		// time left until round ends
		public float RoundTimeLeft { get; protected set; }
		
		// respawns all tanks
		private void SpawnTanks()
		{
			// iterate
			for (int i = 0; i < Tank.ActiveTanks.Count; i++)
			{
				// respawn with offset
				Tank.ActiveTanks[i].Respawn(
					Tank.ActiveTanks[i].ControllingPlayer.GetSpawnPoint(
						CurrentRound * 5 +
						Players.IndexOf(Tank.ActiveTanks[i].ControllingPlayer)
					)
				);
			}
		}

		// freezes all tanks
		private void FreezeTanks(bool frozen)
		{
			// iterate
			for (int i = 0; i < Tank.ActiveTanks.Count; i++)
			{
				// update freeze state
				Tank.ActiveTanks[i].FreezeInput = frozen;
			}
		}

		// resets all tanks to basic state
		private void ResetTanksBasic()
		{
			// iterate
			for (int i = 0; i < Tank.ActiveTanks.Count; i++)
			{
				// respawn with offset
				Tank.ActiveTanks[i].ResetBasicStates();
			}
		}

		// removes all tanks
		private void RemoveTanks()
		{
			// iterate
			for (int i = 0; i < Tank.ActiveTanks.Count; i++)
			{
				// call remove only if implemented
				if (Tank.ActiveTanks[i].IsImplemented)
				{
					Tank.ActiveTanks[i].Remove();
				}

				// reset states
				Tank.ActiveTanks[i].ResetAllStates();
			}
		}

		// network event handler
		private void HandleNetworkMultiPlayerEvents(ushort eid)
		{
			// zero is reserved for basic state transitions that do NOT affect determinism,
			// any more complex events that can affect the physics simulation have to be handled
			// by custom events.
			MultiplayerEvents evt = (MultiplayerEvents)eid;

			// Handle State Transitions that can just be called from events
			if (NetworkManager.IsServer == false)
			{
				// The server already ran these transitions itself, so only clients act on the
				// events it broadcasts.
				switch (evt)
				{
					case (MultiplayerEvents.StartRound): StartRoundMultiPlayer(); break;
					case (MultiplayerEvents.BeginRound): BeginRoundMultiPlayer(); break;
					case (MultiplayerEvents.FinalizeRound): FinalizeRoundMultiPlayer(); break;
					case (MultiplayerEvents.EndRound): EndRoundMultiPlayer(); break;
					case (MultiplayerEvents.ShowScoreScreen): ShowScoreScreen(); break;
					case (MultiplayerEvents.StartBuyRound): StartBuyRound(); break;
					case (MultiplayerEvents.EnabledQuickCooldown): EnabledQuickCooldown(); break;
					case (MultiplayerEvents.EndGame): EndGame(); break;
				}
			}
		}

		private void OnMultiplayerTankDestroyed(DamageModule module, float damage_delta, Entity source)
		{
			// check source
			Projectile pr = source as Projectile;
			Tank tank = module.ParentEntity as Tank;
			Player dead_p = module.ParentEntity.ControllingPlayer;

			// kill confirmation
			bool deflected = false;
			Player kill_p = null;

			// check source
			if (pr != null && pr.ReflectedBy != null && pr.ReflectedBy.ControllingPlayer != null)
			{
				deflected = true;
				kill_p = pr.ReflectedBy.ControllingPlayer;
			}
			else if (source != null && source.ControllingPlayer != null)
			{
				kill_p = source.ControllingPlayer;
			}
			else {
				// With no player behind the source, the kill goes to whoever dealt the most
				// temporary damage.
				kill_p = module.GetHighestTemporaryDamagePlayer();
			}

			// check status
			if (kill_p == null) return; // ignore this one

			// check kill type
			if (dead_p == kill_p) // suicide
			{
				// punish
				kill_p.ConsumeScore(C_POINTS_FOR_SUICIDE, false);
				kill_p.ConsumeMoney(C_POINTS_FOR_SUICIDE, false);
				kill_p.ConsumeKill(false);

				// award
				if (source != null && source.Type == 56) kill_p.UnlockAward(4);
				Announce(string.Format("{0} just killed himself!", kill_p.Name), kill_p.Color.Color, true, true);
			}
			else if (tank.WasKilledDuringResurrection) // our tank is currently resurrecting, so no actual kill is allowed
			{
				// award shrug award to kill_p
				kill_p.UnlockAward(9);
			}
			else if(tank.WasKilledDuringResurrection == false)// regular kill
			{
				// reward
				kill_p.GiveScore(C_POINTS_FOR_KILL, false);
				kill_p.GiveMoney(C_POINTS_FOR_KILL, false);
				kill_p.GiveKill(false);
				kill_p.UnlockAward(1);

				// create kill announcement
				Tank killtank = Tank.ActiveTanks.GetTank(kill_p);
				Announce(
					string.Format("{0} Killed {1}", kill_p.Name, dead_p.Name),
					Color.White,
					true,
					new Vector2(killtank.Position.X, killtank.Position.Y - 15.0f),
					false
				);

				// check for leader
				if (dead_p.IsLeader && tank.IsResurrected == false && Tank.ActiveTanks.Count > 2 && MultiplayerGameType != MultiplayerGameTypeEnum.Deathmatch)
				{
					// award leader kill
					kill_p.UnlockAward(2);
					kill_p.GiveMoney(C_POINTS_FOR_KILLING_LEADER, false);
					kill_p.GiveScore(C_POINTS_FOR_KILLING_LEADER, false);

					// don't show leader announcement if deflected, another one is created for that
					if (deflected == false)
					{
						Announce(string.Format("{0} has killed the leader!", kill_p.Name), kill_p.Color.Color, true, true);
					}
				}

				// check for customs case
				if (deflected && source.ControllingPlayer != null && source.ControllingPlayer == dead_p)
				{
					Announce(string.Format("{0} just killed {1} with his own bullet!", kill_p.Name, dead_p.Name), kill_p.Color.Color, true, true);
					kill_p.UnlockAward(3);
				}
				else if (deflected)
				{
					Announce(string.Format("{0} just killed {1} with a deflected projectile!", kill_p.Name, dead_p.Name), kill_p.Color.Color, true, true);
					kill_p.UnlockAward(3);
				}
			}

			// clear data
			module.ClearTemporaryDamage();
		}

		// Mission Helper
		public Mission ActiveMission { get; protected set; }
		
		// Start Game Mode
		private void StartGame()
		{
			// Update Online Status
			Players.SetPresenceMode(GamerPresenceMode.Multiplayer);

			// Reset States
			MultiplayerState = MultiPlayerStateEnum.Playing;

			// Transition
			SystemState = BattleHavocSystemStates.MultiPlayer;

			// Init UI
			GameMenu = new IGMenu(this);
			RenderManager.RenderScene = RenderGameScene;

			// Reset All Players
			Players.ResetAllStates();
			lock (Players)
			{
				foreach (Player player in Players)
				{
					if (player.IsLocal)
					{
						// inc setting
						if (player.Settings[1] < int.MaxValue)
						{
							player.SetSetting(1, player.Settings[1] + 1);
						}

						// check for game-a-holic
						if (player.Settings[1] >= 100) player.UnlockAward(12);
					}
				}
			}

			// Server starts the round immediately (will block/wait for clients to be ready),
			// Clients will be initialized once they receive the go signal from the server
			if(NetworkManager.IsServer) StartRoundMultiPlayer();
		}

		public DestructableRigidDecoration GetRandomValidPlatform()
		{
			// can't work on empty
			if(CurrentPlatforms.Count == 0) {
				// build it once
				List<Entity> platform_search = new List<Entity>();
				EntityManager.Search(typeof(PlatformSmall), ref platform_search);
				EntityManager.Search(typeof(PlatformMedium), ref platform_search);
				for(int i=0; i<platform_search.Count; i++) {
					CurrentPlatforms.Add((DestructableRigidDecoration)platform_search[i]);
				}
			}

			// try to find a platform not destroyed
			int start_index = DreamRandom.Integer(0, CurrentPlatforms.Count-1);
			for(int i=0; i<CurrentPlatforms.Count; i++) {
				// Wraps start_index + i so each platform is checked exactly once, beginning at a
				// random one, and the first intact platform found is returned.
				int platform_index = DreamMath.WrapIndex(CurrentPlatforms.Count, start_index+i);
				if(CurrentPlatforms[platform_index].IsDestroyed == false) return CurrentPlatforms[platform_index];
			}
			
			// just return it at random... can happen if we don't have enough platforms
			return CurrentPlatforms[start_index];
		}

		private void CreatePlatforms()
		{
			// find the number of platforms we need
			int platform_count = (int)(ActiveMission.MissionSize.X * ActiveMission.MissionSize.Y / (92160f));
			
			// create vectors
			Vector2 pos = Vector2.Zero;
			Vector2 sppos = Vector2.Zero;
			
			// create some spawn spawn positions manually
			for(int i=0; i<8; i++) {
				EntityFactory.Request(EntityTypeLibrary.GetType("PlayerSpawnPoint"), null /* owner */, 0 /* guid */, true /* authorityDependent */, true /* initialize */);
			}

			// create platforms
			CurrentPlatforms.Clear();
			for(int i=0; i<platform_count; i++) {
				// create
				DestructableRigidDecoration platform = EntityFactory.Request(EntityTypeLibrary.GetType(ValidPlatformTypes[DreamRandom.Integer(0, ValidPlatformTypes.Length)]), null /* owner */, 0 /* guid */, true /* authorityDependent */, true /* initialize */) as DestructableRigidDecoration;
				CurrentPlatforms.Add(platform);
			}

			// update
			UpdatePlatforms();
		}

		private void UpdatePlatforms()
		{
			// find all entities
			SpawnPointSearchList.Clear();
			EntityManager.Search(typeof(PlayerSpawnPoint), ref SpawnPointSearchList);

			// create vectors
			Vector2 pos = Vector2.Zero;
			Vector2 sppos = Vector2.Zero;
			float width = ActiveMission.MissionSize.X - C_PLATFORM_SCREEN_PADDING_X; // in pixels
			float height_top = C_PLATFORM_SCREEN_PADDING_Y; // in pixels
			float height_bottom = ActiveMission.MissionSize.Y - C_PLATFORM_SCREEN_PADDING_Y; // in pixels

			// relocate all platforms so that no two platforms are too close together
			TemporaryPlatformList.Clear();
			foreach(DestructableRigidDecoration platform in CurrentPlatforms) {
				bool relocated = false;
				// Keeps drawing random positions until this one is at least C_MIN_PLATFORM_SPACING
				// from every platform already placed in this pass.
				while(!relocated) {
					// get a random position
					pos.X = DreamRandom.Float(C_PLATFORM_SCREEN_PADDING_X, width);
					pos.Y = DreamRandom.Float(height_top, height_bottom);
					relocated = true;
					// check all other platform positions, if any two platforms are too close together
					// relocate this one.
					foreach(DestructableRigidDecoration p2 in TemporaryPlatformList) {
						if(Vector2.Distance(p2.Position, pos) < C_MIN_PLATFORM_SPACING) {
							relocated = false;
							break;
						}
					}
				}

				// set position
				platform.SetPosition(pos);
				TemporaryPlatformList.Add(platform);
			}
			
			// relocate all spawnpoints to each platform, spawn platform become the platform
			for(int i=0; i<SpawnPointSearchList.Count; i++) {
				// get platform by the spawn point index, wrapped around the available platforms
				int platform_index = DreamMath.WrapIndex(CurrentPlatforms.Count, i);
				sppos = CurrentPlatforms[platform_index].Position;
				// Lifts the spawn point 50 pixels above the platform centre so the tank starts
				// above it.
				sppos.Y -= 50.0f;
				SpawnPointSearchList[i].SetPosition(sppos);
			}
		}
		
		// Multiplayer Round Logic
		// starts a regular round.
		private void StartRoundMultiPlayer()
		{
			// Perform Server Parts of this event
			SpawnPointList.Clear();
			EntityManager.Search(typeof(PlayerSpawnPoint), ref SpawnPointList);

			// notify clients
			if (NetworkManager.IsServer) SendGameEvent((ushort)MultiplayerEvents.StartRound);

			// start next action song while we are breifing
			PlayNextActionSong();

			// increment round
			CurrentRound++;

			// update round string
			CurrentRoundString = string.Format("Round {0} of {1}", CurrentRound, MaxRounds);
			// Half the measured text size is used as the origin so the round text is centred on
			// its position.
			CurrentRoundStringOrigin = (ScreenFont.MeasureString(CurrentRoundString)) * 0.5f;

			// Reset Player and Map
			lock (Players)
			{
				foreach (Player player in Players)
				{
					player.ResetRoundStates();
				}
			}

			// Reset Round Duration
			RoundTimeLeft = RoundDuration * 60;

			// Reset Power Up delay
			PowerUpDropDelay = DreamRandom.Float(C_MIN_POWERUP_DROP_DELAY, C_MAX_POWERUP_DROP_DELAY);

			// reset quick cooldown
			GP_QuickCoolDownEnabled = false;
			// The cooldown multiplier goes back to 1 every round, undoing rapid fire mode.
			Device.CooldownMultiplier = 1;

			// Freeze all tanks
			FreezeTanks(true);

			// Respawn Tanks
			SpawnTanks();

			// Set Status
			MultiplayerState = MultiPlayerStateEnum.Playing;

			// Enable Countdown
			StartRoundCountDown.Activate();

			// Server takes over and sends the order to fire
			if (NetworkManager.IsServer) TaskScheduler.ScheduleTask(3.0f /* PrePlayingDuration */, delegate() { BeginRoundMultiPlayer(); }, false);
		}

		private void BeginRoundMultiPlayer()
		{
			// check game state stays valid
			if (SystemState == BattleHavocSystemStates.MultiPlayer && MultiplayerState == MultiPlayerStateEnum.Playing)
			{
				// Start sending this command only from server
				if (NetworkManager.IsServer) SendGameEvent((ushort)MultiplayerEvents.BeginRound);
				
				// Support synchronization messages even in non-networked games
				FreezeTanks(false);

				// activate quick fingers timer
				QuickFingers.Reset();
			}
		}

		private void EnabledQuickCooldown()
		{
			// Announce
			Announce("Rapid Fire Mode Activated!", Color.White, true);

			// update state
			GP_QuickCoolDownEnabled = true;
			// Device cooldowns use a multiplier of 5 while rapid fire mode is on.
			Device.CooldownMultiplier = 5;

			// play sound
			QuickCooldownAlertSound.Play();

			// Play Fast music
			PlayFastTrack();

			// notify clients
			if (NetworkManager.IsServer) SendGameEvent((ushort)MultiplayerEvents.EnabledQuickCooldown);
		}
	}
}
#endregion
