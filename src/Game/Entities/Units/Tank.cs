/*
 * Implements the player-controlled tank entity: its physics body and shield geometry, driving and
 * jump-jet movement from player input, powerups and status effects such as EMP, shields and
 * resurrection, sounds, particle effects, drawing and network synchronisation. Initialize loads
 * all content and builds the cannon, inventory and camera, and must finish before the overridden
 * Initialized reports true. Each frame Update runs timers and effects, UpdateLocal and UpdateInput
 * handle driving, thrust, aiming and energy, and Draw renders layers in a fixed order. State
 * changes on the master either set bits in TankSyncFlags, which WriteNetworkSync serialises and
 * clears, or are replayed on shadows through InvokeMethodOnNetworkShadows or a shadow message. A
 * static ActiveTanks list holds each constructed tank until Dispose removes it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Net;

using DreamscapeEngine;
using DreamscapeEngine.Drawing.Sprites;
using DreamscapeEngine.Animation;
using DreamscapeEngine.Effects;
using DreamscapeEngine.Effects.Particles;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Game.Entities.Management;
using DreamscapeEngine.Game.Damage;
using DreamscapeEngine.Game.Objects;
using DreamscapeEngine.Game.Objects.Devices;
using DreamscapeEngine.Networking;
using DreamscapeEngine.Physics;
using DreamscapeEngine.Physics.Factories;
using DreamscapeEngine.Physics.Collisions;

using BattleHavoc.Game.Entities.Powerups;
using BattleHavoc.Game.Objects.Devices;
using BattleHavoc.Game.Effects;

namespace BattleHavoc.Game.Entities.Units
{
    public class Tank : Entity
    {
        /// <summary>
        /// Bit flags written as one byte after the base sync data. NoSyncRequired is 1 rather than
        /// 0, so the idle value still has a bit set, and other flags are ORed onto it: 1 |
        /// SyncJumpJetEnergy gives 5, which differs from 1 and so marks the tank as needing sync.
        /// SyncAll is 2|4|8 = 14 and does not include the NoSyncRequired bit.
        /// </summary>
        public enum TankNetSyncFlagsEnum { NoSyncRequired = 1, SyncCannon = 2, SyncJumpJetEnergy = 4, SyncActiveDeviceIcon = 8, SyncAll = 14 };
        /// <summary>
        /// Bands reported by JumpJetEnergyState; UpdateInput uses the same thresholds to pick the
        /// regeneration rate.
        /// </summary>
        public enum JumpJetEnergyStates { Red, Yellow, Green };
        /// <summary>
        /// Shared by all tanks; the constructor adds and re-sorts, Dispose removes.
        /// </summary>
        public static TankList ActiveTanks = new TankList();

        /// <summary>
        /// Comparison for List.Sort that orders tanks by ascending network gamer Id; every tank's
        /// ControllingPlayer and its NetGamer must be non-null when sorting.
        /// </summary>
        public static int SortActiveTanks(Tank t1, Tank t2) { return t1.ControllingPlayer.NetGamer.Id - t2.ControllingPlayer.NetGamer.Id; }

        // Filters
        public override bool Initialized { get { return (base.Initialized && IsTankInitialized); } }

        /// <summary>
        /// Force for one 60th of a second of thrust; UseEnergyJumpJets multiplies it by spent
        /// energy times 60, so a full frame at 60 fps applies exactly 850.
        /// </summary>
        private const float C_JUMP_JET_FORCE = 850.0F;
        /// <summary>
        /// Energy is measured in seconds of thrust: a full tank holds 6, and each second of thrust
        /// spends 1.
        /// </summary>
        private const float C_MAX_JUMP_JETS = 6.0F;
        /// <summary>
        /// Regeneration per second on the ground while energy is above the yellow level of 4.
        /// </summary>
        private const float C_GREEN_ENERGY_REGEN_RATE = 1.0F;
        /// <summary>
        /// Energy strictly above this is green; exactly 4 counts as yellow.
        /// </summary>
        private const float C_YELLOW_ENERGY_LEVEL = 4.0F;
        private const float C_YELLOW_ENERGY_REGEN_RATE = 0.5F;
        /// <summary>
        /// Energy at or below 2 is red and regenerates at only 0.1 per second, so climbing from 0
        /// to 2 takes 20 seconds, then 2 to 4 takes 4 seconds at 0.5 and 4 to 6 takes 2 seconds at
        /// 1.
        /// </summary>
        private const float C_RED_ENERGY_LEVEL = 2.0F;
        private const float C_RED_ENERGY_REGEN_RATE = 0.1F;

        /// <summary>
        /// Set last in Initialize; until then the Initialized override reports false.
        /// </summary>
        private bool IsTankInitialized = false;

        /// <summary>
        /// Seconds the resurrection effect lasts before the scheduled task ends it.
        /// </summary>
        private const float C_RESURRECTION_DELAY = 3.0F;

        private DynamicSpriteSheet TankSpriteSheet;

        // Tank body sprite members
        private Rectangle TankBodyRectangle;
        private Rectangle TankTreadRectangle;
        /// <summary>
        /// Centre of the body source rectangle; also used as the origin for the tread and armor
        /// sprites.
        /// </summary>
        private Vector2 TankBodyOrigin;

        /// <summary>
        /// Places the talk icon 25 pixels above its own height over the tank position.
        /// </summary>
        private Vector2 TankChatOrigin;

        // Armor sprite
        private DynamicSpriteSheetAnimator TankArmorAnimator;
        /// <summary>
        /// Recomputed from the animator's frame size each time enhanced armor starts.
        /// </summary>
        private Vector2 TankArmorOrigin;
        private Rectangle TankArmorSource;

        // Double damage sprite
        private Rectangle DoubleDamageTexture1;
        private Vector2 DoubleDamageTexture1Origin;
        private Rectangle DoubleDamageTexture2;
        private Vector2 DoubleDamageTexture2Origin;

        // Effects
        private SoundEffect AntiAirSoundEffect;
        /// <summary>
        /// Public, unlike the other sounds; loaded in Initialize and played by Respawn.
        /// </summary>
        public SoundEffect RespawnSoundEffect;
        private RespawnEffect RespawnEffect;
        private SpriteFont PlayerNameFont;
        private Vector2 PlayerNameOrigin;
        private Color PlayerNameColor;

        /// <summary>
        /// Seconds the red damage tint lasts after each hit.
        /// </summary>
        private const float C_DAMAGE_PULSATE_DURATION = 0.55F;
        private float PulsateDuration = 0.0F;
        private bool IsPulsating { get { return (PulsateDuration > 0.0F); } }
        /// <summary>
        /// Restarts the tint rather than extending it, so each hit leaves a fresh 0.55 seconds.
        /// </summary>
        public void PulsateDamage() { PulsateDuration = C_DAMAGE_PULSATE_DURATION; }

        // Hyperspace
        private SoundEffect HyperspaceSoundEffect;
        /// <summary>
        /// Created on first use and then handed back to PlayPositionalSound, the reuse pattern
        /// shared by the other positional sounds here.
        /// </summary>
        private SoundEffectInstance HyperspaceSoundEffectInstance;
        private string HyperspaceParticleEffect;

        /// <summary>
        /// Plays the hyperspace sound and particles at a position. On the master it also sends
        /// shadow message 0x01 with the packed position, which ReadNetworkMessage decodes to call
        /// this method on shadows; the IsNetworkMaster guard keeps shadows from sending it on
        /// again.
        /// </summary>
        public void ExecuteHyperspaceEffect(Vector2 position)
        {
            if (HyperspaceSoundEffectInstance == null)
                HyperspaceSoundEffectInstance = ParentModule.SoundManager.PlayPositionalSound(HyperspaceSoundEffect, position, 1.0F, false);
            else
                ParentModule.SoundManager.PlayPositionalSound(HyperspaceSoundEffectInstance, position, 1.0F, false);

            if (HyperspaceParticleEffect != null)
                ParentModule.EffectManager.ParticleManager.CreateParticleEmitter(HyperspaceParticleEffect, position);

            if (IsNetworkMaster)
            {
                PacketWriter m = ParentModule.NetworkManager.MessageManager.BeginShadowMessage(ID);
                m.Write((byte)0x01);
                m.Write(Compression.Pack(position));
                ParentModule.NetworkManager.MessageManager.SendShadowMessage();
            }
        }

        /// <summary>
        /// Teleports the tank: platform maps pick a random platform, other maps search for a random
        /// open point. Velocity is zeroed after the move so the tank arrives at rest, and the
        /// hyperspace effect is run once before and once after SetPosition.
        /// </summary>
        public void ExecuteHyperspace()
        {
            // Assumes the parent module is a BattleHavocModule; any other module leaves this null
            // and the next line throws.
            BattleHavocModule module = ParentModule as BattleHavocModule;

            if (module.CurrentMapType == MultiplayerMapType.Platform)
            {
                Vector2 destination = module.GetRandomValidPlatform().Position;

                // Up to 10 re-rolls to land more than 100 units away; if all fail, the last pick
                // is used even if it is close.
                for (int i = 0; i < 10; i++)
                {
                    if (Vector2.Distance(destination, Position) > 100.0F) break;
                    destination = module.GetRandomValidPlatform().Position;
                }

                // Lifts the destination 15 units (negative Y) above the platform position.
                destination.Y -= 15.0F;

                ExecuteHyperspaceEffect(SimulationPosition);
                SetPosition(destination);
                LinearVelocity = Vector2.Zero;
                ExecuteHyperspaceEffect(SimulationPosition);
            }
            else
            {
                Vector2 missionSize = module.ActiveMission.MissionSize;
                Vector2 destination = Vector2.Zero;
                Vector2 left = Vector2.Zero;
                Vector2 right = Vector2.Zero;
                Vector2 top = Vector2.Zero;
                Vector2 bottom = Vector2.Zero;
                PhysicsSimulator simulator = ParentModule.PhysicsSimulator;
                // Distance of the four clearance probes from the candidate point, a little more
                // than the 10-unit collision radius.
                const float probeOffset = 15.0F;

                // Up to 100 random candidates; if every one is rejected the loop ends without
                // moving the tank or playing any effect.
                for (int i = 0; i < 100; i++)
                {
                    // Keeps 25 units from the left, right and bottom edges while the top may reach
                    // 0; a 1000x800 mission gives X in 25..975 and Y in 0..775.
                    destination.X = DreamRandom.Float(25.0F, missionSize.X - 25.0F);
                    destination.Y = DreamRandom.Float(0.0F, missionSize.Y - 25.0F);

                    // Rejects candidates within 200 units of the current position.
                    if (Vector2.Distance(Position, destination) < 200.0F) continue;

                    left.X = destination.X - probeOffset;
                    left.Y = destination.Y;
                    right.X = destination.X + probeOffset;
                    right.Y = destination.Y;
                    top.X = destination.X;
                    top.Y = destination.Y - probeOffset;
                    bottom.X = destination.X;
                    bottom.Y = destination.Y + probeOffset;

                    // Rejects the point if any of the four probes touches geometry, so the tank is
                    // not placed inside or against terrain.
                    if (simulator.Collide(left) != null || simulator.Collide(right) != null || simulator.Collide(top) != null || simulator.Collide(bottom) != null) continue;

                    ExecuteHyperspaceEffect(SimulationPosition);
                    SetPosition(destination);
                    LinearVelocity = Vector2.Zero;
                    ExecuteHyperspaceEffect(SimulationPosition);
                    break;
                }
            }
        }

        // Resurrection
        private SoundEffect ResurrectionSoundEffect;
        private SoundEffectInstance ResurrectionSoundEffectInstance;
        private uint ResurrectEndTask;
        private bool IsResurrecting = false;
        private ResurrectionEffect ResurrectionEffect;
        /// <summary>
        /// Looping particles kept alive and switched with IsActive; Update keeps them at the tank's
        /// base while resurrecting.
        /// </summary>
        private DreamscapeEngine.Effects.Particles.ParticleEffectInstance ResurrectionEffectParticles;

        /// <summary>
        /// Cleared by ResetBasicStates and set by OnDestroyed when death interrupts a resurrection.
        /// </summary>
        public bool WasKilledDuringResurrection { get; private set; }

        /// <summary>
        /// Creates the instance on first use; later calls resume it only when it is not already
        /// playing.
        /// </summary>
        private void PlayResurrectionSound()
        {
            if (ResurrectionSoundEffectInstance == null) ResurrectionSoundEffectInstance = ResurrectionSoundEffect.Play(1.0f);
            else if (ResurrectionSoundEffectInstance.State != SoundState.Playing) ResurrectionSoundEffectInstance.Resume();
        }

        /// <summary>
        /// Relies on Resurrect having created the instance; ForceEndResurrection only calls this
        /// while IsResurrecting, which Resurrect sets in the same call that plays the sound.
        /// </summary>
        private void StopResurrectionSound()
        {
            if (ResurrectionSoundEffectInstance.State == SoundState.Playing) ResurrectionSoundEffectInstance.Stop();
        }

        /// <summary>
        /// False during an EMP; blocks movement, aiming, inventory input and energy regeneration,
        /// and greys the tank when drawn.
        /// </summary>
        public bool HasPower { get; set; }

        /// <summary>
        /// On the master it runs only when destroyed and not already resurrecting, repairing 35
        /// points and replaying itself on shadows; shadows always run it, since the master has
        /// decided. Both then start the effect, particles and sound, and schedule the end after
        /// C_RESURRECTION_DELAY, keeping the task id so ForceEndResurrection can cancel it.
        /// </summary>
        public void Resurrect()
        {
            if ((IsDestroyed && !IsResurrecting) || IsNetworkShadow)
            {
                if (!IsNetworkShadow) { DamageModule.Repair(35, this); InvokeMethodOnNetworkShadows("Resurrect"); }

                IsResurrected = true;
                IsResurrecting = true;

                ResurrectionEffect.Activate(Position);
                ParentModule.EffectManager.RegisterEffect(ResurrectionEffect);

                // Particles sit one collision radius below the centre, at the base of the tank.
                ResurrectionEffectParticles.Position = new Vector2(Position.X, Position.Y + C_COLLISION_RADIUS);
                ResurrectionEffectParticles.IsActive = true;

                PlayResurrectionSound();

                // The scheduled end clears the flag, effect and particles but leaves the sound to
                // finish; only ForceEndResurrection stops it.
                ResurrectEndTask = ParentModule.TaskScheduler.ScheduleTask(C_RESURRECTION_DELAY, delegate { IsResurrecting = false; ResurrectionEffect.EndResurrectionEffect(); ResurrectionEffectParticles.IsActive = false; }, false);
            }
        }

        /// <summary>
        /// Ends a resurrection early and cancels the scheduled task so it cannot fire later and end
        /// a newer resurrection.
        /// </summary>
        public void ForceEndResurrection()
        {
            if (IsResurrecting)
            {
                ParentModule.TaskScheduler.CancelTask(ResurrectEndTask);
                IsResurrecting = false;
                ResurrectionEffect.EndResurrectionEffect();
                ResurrectionEffectParticles.IsActive = false;

                StopResurrectionSound();
            }
        }

        // Engine sound
        private SoundEffect EngineSoundEffect;
        private SoundEffectInstance EngineSoundEffectInstance;
        private bool IsEngineSoundPlaying;

        /// <summary>
        /// The flag stops a playing loop from being restarted. Only non-shadows forward the call,
        /// so the replay on a shadow goes no further.
        /// </summary>
        public void StartEngineSound()
        {
            if (IsEngineSoundPlaying) return;

            if (EngineSoundEffectInstance == null) EngineSoundEffectInstance = ParentModule.SoundManager.PlayPositionalSound(EngineSoundEffect, this, 0.25F, true);
            else ParentModule.SoundManager.PlayPositionalSound(EngineSoundEffectInstance, this, 0.25F, true);

            IsEngineSoundPlaying = true;
            if (!IsNetworkShadow) InvokeMethodOnNetworkShadows("StartEngineSound");
        }

        /// <summary>
        /// Pauses rather than stops, so StartEngineSound hands the same instance back to
        /// PlayPositionalSound next time.
        /// </summary>
        public void StopEngineSound()
        {
            if (!IsEngineSoundPlaying) return;
            IsEngineSoundPlaying = false;

            EngineSoundEffectInstance.Pause();

            if (!IsNetworkShadow) InvokeMethodOnNetworkShadows("StopEngineSound");
        }

        // Jump jets

        private float JumpJetsDisableDelay = 0.0F;
        /// <summary>
        /// Cleared by DisableJumpJets; UseEnergyJumpJets refuses to fire while it is false.
        /// </summary>
        protected bool JumpJetsEnabled = true;
        /// <summary>
        /// When set, thrust spends no energy.
        /// </summary>
        public bool UnlimitedJumpJetsEnabled = false;
        /// <summary>
        /// True while thrust runs with energy left; lets a burst continue below the 0.2 start
        /// threshold until energy reaches 0 or the button is released.
        /// </summary>
        public bool JumpJetsActive = false;

        private float JumpJetsEnergy = 0.0F;

        /// <summary>
        /// Energy as a fraction of 6: 3 energy reads 0.5, and setting 0.5 stores 3. The setter
        /// neither clamps nor sets a sync flag.
        /// </summary>
        public float JumpJetsEnergyPercent { get { return JumpJetsEnergy / C_MAX_JUMP_JETS; } set { JumpJetsEnergy = C_MAX_JUMP_JETS * value; } }

        /// <summary>
        /// A second call while disabled is ignored, so the first delay is not extended. Update
        /// counts the delay down and re-enables at zero; a delay of zero or less is never counted
        /// down, leaving the jets off until EnableJumpJets is called.
        /// </summary>
        public void DisableJumpJets(float delay)
        {
            if (!JumpJetsEnabled) return;

            JumpJetsEnabled = false;
            JumpJetsDisableDelay = delay;
        }

        /// <summary>
        /// Also called by Update when the delay runs out and by ResetBasicStates.
        /// </summary>
        public void EnableJumpJets()
        {
            JumpJetsDisableDelay = 0.0F;
            JumpJetsEnabled = true;
        }

        private SoundEffect JumpJetSoundEffect;
        private SoundEffectInstance JumpJetSoundEffectInstance;
        private bool IsJumpJetSoundPlaying;

        // Jump jet energy is per second, so it must be converted to per frame.
        public bool UseEnergyJumpJets(PlayerInput input, float elapsed)
        {
            // Returning false makes UpdateInput fall back to ground handling and stop the jet
            // sound.
            if (!JumpJetsEnabled) return false;

            // Starting a burst needs at least 0.2 energy; a burst already running continues down
            // to zero.
            if (!JumpJetsActive && JumpJetsEnergy < 0.2F) return false;

            // Spends at most the remaining energy: with elapsed 1/60 and 0.01 energy left, only
            // 0.01 is spent and the force is 850 * 0.6 = 510.
            float fps_energy = Math.Min(elapsed, JumpJetsEnergy);

            Vector2 t = Vector2.Zero;
            // The angle is a quarter turn (pi/2) back from zero rotation, tilted by 0.4 times the
            // trigger span so the triggers steer the thrust sideways.
            float f = (input.Triggers.TriggerSpanValue * 0.4F) - 1.5707964F;
            t = DreamMath.RotationToVector(f);

            t.Normalize();

            // Scales the force by spent energy times 60, relative to one 60 fps frame.
            CollisionBody.ApplyForce(t * (C_JUMP_JET_FORCE * (fps_energy * 60.0F)));
            // Zero friction while thrusting; UpdateInput, UpdateLocal and ResetBasicStates restore
            // ground friction.
            CollisionGeometry.FrictionCoefficient = 0.0F;

            if (!UnlimitedJumpJetsEnabled)
            {
                JumpJetsEnergy -= fps_energy;
                // Energy change reaches shadows on the next sync.
                TankSyncFlags |= TankNetSyncFlagsEnum.SyncJumpJetEnergy;
            }

            // Stays active until energy reaches exactly zero.
            JumpJetsActive = JumpJetsEnergy > 0.0F;

            return true;
        }

        /// <summary>
        /// Also switches on the looping jump-jet particles; same one-shot flag and forwarding
        /// pattern as the engine sound.
        /// </summary>
        public void StartJumpJetSound()
        {
            if (IsJumpJetSoundPlaying) return;

            if (JumpJetSoundEffectInstance == null) JumpJetSoundEffectInstance = ParentModule.SoundManager.PlayPositionalSound(JumpJetSoundEffect, this, 0.5F, true);
            else ParentModule.SoundManager.PlayPositionalSound(JumpJetSoundEffectInstance, this, 0.5F, true);

            IsJumpJetSoundPlaying = true;
            JumpJetParticleEffect.IsActive = true;

            if (!IsNetworkShadow) InvokeMethodOnNetworkShadows("StartJumpJetSound");
        }

        public void StopJumpJetSound()
        {
            if (!IsJumpJetSoundPlaying) return;
            IsJumpJetSoundPlaying = false;

            JumpJetSoundEffectInstance.Pause();
            JumpJetParticleEffect.IsActive = false;

            if (!IsNetworkShadow) InvokeMethodOnNetworkShadows("StopJumpJetSound");
        }

        private bool IsMachineGunSoundPlaying;
        private SoundEffect MachineGunSoundEffect;
        private SoundEffectInstance MachineGunSoundEffectInstance;
        /// <summary>
        /// Same pattern as the engine sound, at full volume.
        /// </summary>
        public void StartMachineGunSound()
        {
            if (IsMachineGunSoundPlaying) return;

            if (MachineGunSoundEffectInstance == null) MachineGunSoundEffectInstance = ParentModule.SoundManager.PlayPositionalSound(MachineGunSoundEffect, this, 1.0F, true);
            else ParentModule.SoundManager.PlayPositionalSound(MachineGunSoundEffectInstance, this, 1.0F, true);

            IsMachineGunSoundPlaying = true;
            if (!IsNetworkShadow) InvokeMethodOnNetworkShadows("StartMachineGunSound");
        }

        public void StopMachineGunSound()
        {
            if (!IsMachineGunSoundPlaying) return;
            IsMachineGunSoundPlaying = false;

            MachineGunSoundEffectInstance.Pause();

            if (!IsNetworkShadow) InvokeMethodOnNetworkShadows("StopMachineGunSound");
        }

        private SoundEffect ExplosionSoundEffect;
        private SoundEffectInstance ExplosionSoundEffectInstance;
        private string ExplosionParticleEffect;
        /// <summary>
        /// Called from OnDestroyed; the sound instance is reused across deaths.
        /// </summary>
        public void ExecuteExplosion()
        {
            if (ExplosionSoundEffectInstance == null) ExplosionSoundEffectInstance = ParentModule.SoundManager.PlayPositionalSound(ExplosionSoundEffect, this, 1.0F, false);
            else ParentModule.SoundManager.PlayPositionalSound(ExplosionSoundEffectInstance, this, 1.0F, false);

            ParentModule.EffectManager.ParticleManager.CreateParticleEmitter(ExplosionParticleEffect, Position);
        }

        // Muzzle flash
        protected float FlashShowDelay = 0.0F;
        /// <summary>
        /// Position within FlashIndexes of the frame drawn next.
        /// </summary>
        protected byte FlashIndex = 0;
        protected Vector2 FlashOrigin;
        /// <summary>
        /// Sprite-sheet indices of the three muzzle-flash frames, stored as bytes.
        /// </summary>
        protected byte[] FlashIndexes;

        /// <summary>
        /// Needs TankSpriteSheet loaded, so Initialize calls it after loading the sheet.
        /// </summary>
        public void LoadFlashIndexes()
        {
            FlashIndexes = new byte[] {
                (byte)TankSpriteSheet.GetIndex("muzzleflash1"),
                (byte)TankSpriteSheet.GetIndex("muzzleflash2"),
                (byte)TankSpriteSheet.GetIndex("muzzleflash3")
            };

            Rectangle sr = TankSpriteSheet.SourceRectangle(FlashIndexes[0]);
            // Origin at the centre of the first frame's bottom edge, so the flash extends out from
            // the muzzle point; the same origin is used for all three frames.
            FlashOrigin = new Vector2((float)sr.Width * 0.5F, sr.Height);
        }

        /// <summary>
        /// Advances to the next flash frame on each shot, wrapped by DreamMath.WrapIndex, and shows
        /// it for 0.1 seconds (the value of C_RED_ENERGY_REGEN_RATE), counted down in Update.
        /// Masters replay it on shadows.
        /// </summary>
        public void ShowMuzzleFlash()
        {
            FlashIndex = (byte)DreamMath.WrapIndex(FlashIndexes.Length, FlashIndex + 1);
            FlashShowDelay = C_RED_ENERGY_REGEN_RATE;

            if (IsNetworkMaster) InvokeMethodOnNetworkShadows("ShowMuzzleFlash");
        }

        // Destroyed state
        private ParticleEffectInstance DestroyedTankEffect;
        /// <summary>
        /// Reinitialized and registered again on every death.
        /// </summary>
        private Shockwave DestroyedTankShockwave;

        // EMP stuff
        private DynamicSpriteSheetAnimator EMPOverlayEffect;
        private SoundEffect PowerDownSoundEffect;
        private SoundEffectInstance PowerDownSoundEffectInstnace;

        /// <summary>
        /// Fixed origin of 25,25 shared by the EMP and jump-jet-disabled overlays.
        /// </summary>
        Vector2 PowerOverlayOrigin = new Vector2(25.0F, 25.0F);
        /// <summary>
        /// Follows ControllingPlayer.Settings[0]; Update applies any change.
        /// </summary>
        public int TankMode { get; private set; }

        /// <summary>
        /// Mode 1 raises max hitpoints to 110; any other value uses 100.
        /// </summary>
        private void SetTankMode(int mode)
        {
            TankMode = mode;

            switch (TankMode)
            {
                case 1:
                    DamageModule.ChangeMaxHitpoints(110);
                    break;
                default:
                    DamageModule.ChangeMaxHitpoints(100);
                    break;
            }
        }

        // Shield activation
        Texture2D ShieldRefractionTexture;
        Vector2 ShieldRefractionOrigin;
        /// <summary>
        /// Scale applied to the ripple texture when drawing the shield refraction.
        /// </summary>
        Vector2 ShieldRefractionScale = new Vector2(0.6F);

        Rectangle ShieldSourceRectangle;
        Vector2 ShieldOrigin;

        SoundEffect ShieldSoundEffect;
        SoundEffectInstance ShieldSoundEffectInstance;
        SoundEffect ShieldRepulseSoundEffect;
        SoundEffectInstance ShieldRepulseSoundEffectInstance;

        public bool IsShieldActive { get; private set; }
        /// <summary>
        /// Shares the tank's body but has a 50-unit radius; it is in the simulator only while the
        /// shield is up.
        /// </summary>
        public Geom ShieldGeometry { get; private set; }

        /// <summary>
        /// Returns false if already active, so callers can tell whether activation happened. Adding
        /// the geometry lets OnShieldCollision see projectiles inside the 50-unit radius, and
        /// invulnerability blocks damage while the shield lasts.
        /// </summary>
        public bool ActivateShield()
        {
            if (IsShieldActive) return false;

            ParentModule.PhysicsSimulator.Add(ShieldGeometry);
            IsShieldActive = true;
            DamageModule.IsInvulnerable = true;

            if (ShieldSoundEffectInstance == null) ShieldSoundEffectInstance = ParentModule.SoundManager.PlayPositionalSound(ShieldSoundEffect, this, 0.5F, true);
            else ParentModule.SoundManager.PlayPositionalSound(ShieldSoundEffectInstance, this, 0.5F, true);

            if (IsNetworkMaster) InvokeMethodOnNetworkShadows("ActivateShield");

            return true;
        }

        /// <summary>
        /// Reverses ActivateShield; the looping sound is paused for reuse.
        /// </summary>
        public void DeActivateShield()
        {
            if (!IsShieldActive) return;

            ParentModule.PhysicsSimulator.Remove(ShieldGeometry);
            IsShieldActive = false;
            DamageModule.IsInvulnerable = false;

            ShieldSoundEffectInstance.Pause();

            if (IsNetworkMaster) InvokeMethodOnNetworkShadows("DeActivateShield");
        }

        /// <summary>
        /// Shield geometry callback. Only SimpleProjectiles past their apex are deflected, with
        /// velocity pointed straight away from the tank centre and speed kept: a projectile 10
        /// units to the right moving at 300 leaves at (300,0). Shadows only play the sound, since
        /// the velocity is left to the master. Always returns false, so the shield never produces a
        /// physical response.
        /// </summary>
        public bool OnShieldCollision(Geom g1, Geom g2, ContactList cList)
        {
            if (IsShieldActive)
            {
                // Takes whichever body is not the tank's.
                Entity e = g1.Body == CollisionBody ? g2.Body.SourceEntity : g1.Body.SourceEntity;

                if (e is SimpleProjectile)
                {
                    SimpleProjectile sp = e as SimpleProjectile;

                    if (sp.HasReachedApex)
                    {

                        if (!e.IsNetworkShadow)
                        {
                            Vector2 nv = Vector2.Zero;
                            nv.X = e.Position.X - Position.X;
                            nv.Y = e.Position.Y - Position.Y;
                            nv.Normalize();

                            float fx = e.LinearVelocity.Length();
                            nv.X *= fx;
                            nv.Y *= fx;

                            e.LinearVelocity = nv;
                            // Records this tank as the reflector on the projectile.
                            sp.ReflectedBy = this;
                        }

                        // The real power of this energy shield is that it reflects back projectiles, and not the radius of it.
                        if (ShieldRepulseSoundEffectInstance == null) ShieldRepulseSoundEffectInstance = ParentModule.SoundManager.PlayPositionalSound(ShieldRepulseSoundEffect, this, 1.0F, false);
                        else ParentModule.SoundManager.PlayPositionalSound(ShieldRepulseSoundEffectInstance, this, 1.0F, false);
                    }
                }
            }

            return false;
        }

        // Jump jet states
        public JumpJetEnergyStates JumpJetEnergyState
        {
            get
            {
                // Strict comparisons: 4.0 is yellow and 2.0 is red.
                if (JumpJetsEnergy > C_YELLOW_ENERGY_LEVEL) return JumpJetEnergyStates.Green;
                else if (JumpJetsEnergy > C_RED_ENERGY_LEVEL) return JumpJetEnergyStates.Yellow;
                else return JumpJetEnergyStates.Red;
            }
        }

        /// <summary>
        /// Sent to shadows with SyncActiveDeviceIcon; starts as icon_defaultbullet.
        /// </summary>
        public string ActiveWeaponIcon { get; private set; }

        public bool IsResurrected { get; set; }
        public bool FreezeInput { get; set; }
        public bool FreezeMovement { get; set; }

        // Enhanced armor
        public bool HasEnhancedArmor { get; private set; }

        /// <summary>
        /// Halves incoming damage through the armor modifier and starts the orbiting armor
        /// animation; the origin is recomputed here because it depends on the animator's frame
        /// size.
        /// </summary>
        internal void ActivateEnhancedArmor()
        {
            HasEnhancedArmor = true;
            DamageModule.ArmorModifier = 0.5F;

            TankArmorAnimator.Play("armorballs_01", "armorballs_16", true);
            TankArmorOrigin = new Vector2(TankArmorAnimator.FrameRectangle.Width * 0.5F, TankArmorAnimator.FrameRectangle.Height * 0.5F);
        }

        internal void DeActivateEnhancedArmor() { HasEnhancedArmor = false; DamageModule.ArmorModifier = 1.0F; }

        // Double damage
        public bool HasDoubleDamage { get; private set; }

        /// <summary>
        /// Doubles outgoing damage; DeActivateDoubleDamage restores 1.
        /// </summary>
        internal void ActivateDoubleDamage()
        {
            HasDoubleDamage = true;
            DamageModule.DamageModifier = 2.0F;
        }

        internal void DeActivateDoubleDamage() { HasDoubleDamage = false; DamageModule.DamageModifier = 1.0F; }

        /// <summary>
        /// Plays at the current position rather than following the tank; masters replay it on
        /// shadows.
        /// </summary>
        public void PlayAntiAirSoundEffect() { ParentModule.SoundManager.PlayPositionalSound(AntiAirSoundEffect, Position, 0.75F); if (IsNetworkMaster) InvokeMethodOnNetworkShadows("PlayAntiAirSoundEffect"); }

        // Respawn
        public float RespawnDelay = 15.0F;

        /// <summary>
        /// Seconds left before respawn, set from RespawnDelay by OnDestroyed and counted down by
        /// UpdateRespawn.
        /// </summary>
        public float TimeToRespawn { get; private set; }
        /// <summary>
        /// Whole seconds shown in TimeToRespawnString, kept so the string is rebuilt only when that
        /// number changes.
        /// </summary>
        private byte LastTimeToRespawnStringTime = 0;
        public string TimeToRespawnString { get; set; }

        /// <summary>
        /// Clamps at zero. The string is rebuilt only when the truncated whole second changes: from
        /// 15, a value of 14.9 gives "14", which stays until the time drops below 14.
        /// </summary>
        public void UpdateRespawn(float elapsed)
        {
            TimeToRespawn = Math.Max(0.0F, TimeToRespawn - elapsed);

            if (LastTimeToRespawnStringTime != TimeToRespawn)
            {
                // The cast truncates, so the string shows 0 during the final second.
                byte i = (byte)TimeToRespawn;
                if (i != LastTimeToRespawnStringTime)
                {
                    TimeToRespawnString = i.ToString();
                    LastTimeToRespawnStringTime = i;
                }
            }
        }

        // Respawn stuff.
        public void Respawn(Vector2 position)
        {
            // Clears every state first so nothing from the previous life carries over.
            ResetAllStates();

            DamageModule.Repair();

            // A removed tank is implemented again and registered with the entity manager before
            // being placed.
            if (!IsImplemented)
            {
                Implement();
                ParentModule.EntityManager.RegisterEntity(this);
            }

            // Only the master snaps its camera.
            if (IsNetworkMaster)
            {
                Camera.ReleaseTemporaryTarget();
                Camera.SnapFlex();
            }

            SetPosition(position);

            // The respawn effect is tinted with the player's colour.
            RespawnEffect.Activate(ControllingPlayer.Color.Color, position);
            ParentModule.EffectManager.RegisterEffect(RespawnEffect);

            ParentModule.SoundManager.PlayPositionalSound(RespawnSoundEffect, position, 0.75F, false);
        }

        // Network code
        public override bool RequiresNetworkSync { get { return base.RequiresNetworkSync || (TankSyncFlags != TankNetSyncFlagsEnum.NoSyncRequired && DueForSync); } }

        /// <summary>
        /// Marks every tank and cannon field for the next sync, on top of the base class's full
        /// sync.
        /// </summary>
        public override void ForceFullSync()
        {
            base.ForceFullSync();

            TankSyncFlags = TankNetSyncFlagsEnum.SyncAll;
            Cannon.CannonSyncFlags = TankCannon.CannonNetSyncFlagsEnum.SyncAll;
        }

        /// <summary>
        /// Holds 0 until Initialize calls ForceFullSync.
        /// </summary>
        public TankNetSyncFlagsEnum TankSyncFlags { get; private set; }

        /// <summary>
        /// Read order must match WriteNetworkSync: base data, the flag byte, then cannon, energy
        /// and icon, each only when its bit is set.
        /// </summary>
        public override void ReadNetworkSync(PacketReader reader)
        {
            base.ReadNetworkSync(reader);

            TankNetSyncFlagsEnum sFlag = (TankNetSyncFlagsEnum)reader.ReadByte();

            if ((sFlag & TankNetSyncFlagsEnum.SyncCannon) == TankNetSyncFlagsEnum.SyncCannon)
                Cannon.ReadNetworkSync(reader);

            if ((sFlag & TankNetSyncFlagsEnum.SyncJumpJetEnergy) == TankNetSyncFlagsEnum.SyncJumpJetEnergy)
                JumpJetsEnergy = reader.ReadSingle();

            if ((sFlag & TankNetSyncFlagsEnum.SyncActiveDeviceIcon) == TankNetSyncFlagsEnum.SyncActiveDeviceIcon)
                ActiveWeaponIcon = reader.ReadString();
        }

        public override void WriteNetworkSync(PacketWriter writer)
        {
            base.WriteNetworkSync(writer);

            // Flags go first so the reader knows which optional fields follow; a byte of 5 is
            // followed by the energy only.
            writer.Write((byte)TankSyncFlags);

            if ((TankSyncFlags & TankNetSyncFlagsEnum.SyncCannon) == TankNetSyncFlagsEnum.SyncCannon)
                Cannon.WriteNetworkSync(writer);

            if ((TankSyncFlags & TankNetSyncFlagsEnum.SyncJumpJetEnergy) == TankNetSyncFlagsEnum.SyncJumpJetEnergy)
                writer.Write(JumpJetsEnergy);

            if ((TankSyncFlags & TankNetSyncFlagsEnum.SyncActiveDeviceIcon) == TankNetSyncFlagsEnum.SyncActiveDeviceIcon)
                writer.Write(ActiveWeaponIcon);

            // Cleared after each write; flags set later build up until the next write.
            TankSyncFlags = TankNetSyncFlagsEnum.NoSyncRequired;
        }

        /// <summary>
        /// Cannon changes are folded into the tank's flags rather than synced on their own.
        /// </summary>
        protected override void CheckForStateChanges()
        {
            base.CheckForStateChanges();

            if (Cannon.RequiresNetworkSync) TankSyncFlags |= TankNetSyncFlagsEnum.SyncCannon;
        }

        /// <summary>
        /// Decodes shadow messages; only id 0x01, hyperspace, is handled.
        /// </summary>
        public override void ReadNetworkMessage(PacketReader reader)
        {
            byte message_id = reader.ReadByte();

            switch (message_id)
            {
                case 0x01:
                    Vector2 position = Compression.UnPackVector2(reader.ReadUInt32());
                    ExecuteHyperspaceEffect(position);
                    break;
            }
        }

        /// <summary>
        /// Assumes every device in the bottom inventory is a TankDevice. The sniper rifle
        /// switches the aim display to a laser sight; every other device uses the power arrow.
        /// </summary>
        private void Tank_OnDeviceChanged(Device newDevice)
        {
            ActiveWeaponIcon = ((TankDevice)newDevice).DeviceIconName;
            // The new icon reaches shadows on the next sync.
            TankSyncFlags |= TankNetSyncFlagsEnum.SyncActiveDeviceIcon;

            if (newDevice is Game.Objects.Devices.Types.SniperWeapon) Cannon.TargettingMode = TankCannon.TargetModeEnum.LaserSight;
            else Cannon.TargettingMode = TankCannon.TargetModeEnum.PowerArrow;
        }

        /// <summary>
        /// Joins ActiveTanks at once, before Initialize, and re-sorts so the list stays ordered by
        /// gamer Id.
        /// </summary>
        public Tank(GameModule gm, Player p) : base(gm, p, EntityTypeLibrary.GetType("Tank"))
        {
            Flags = EntityFlags.IsDrawable | EntityFlags.IsInteractive | EntityFlags.IsPlatformCollideable;

            ActiveTanks.Add(this);
            ActiveTanks.Sort(SortActiveTanks);
        }

        /// <summary>
        /// Ignored when already powered down. Only the master starts the effect, replays it on
        /// shadows and schedules the end after duration seconds; on other instances the call does
        /// nothing.
        /// </summary>
        public void TriggerEMPEffect(float duration)
        {
            if (!HasPower) return;

            if (IsNetworkMaster)
            {
                BeginEMPEffect();
                InvokeMethodOnNetworkShadows("BeginEMPEffect");

                ParentModule.TaskScheduler.ScheduleTask(duration, delegate { EndEMPEffect(); InvokeMethodOnNetworkShadows("EndEMPEffect"); }, false);
            }
        }

        /// <summary>
        /// Runs on master and shadows alike; ResetBasicStates stops movement sounds and spin so the
        /// tank halts while unpowered.
        /// </summary>
        public void BeginEMPEffect()
        {
            HasPower = false;
            ResetBasicStates();

            if (PowerDownSoundEffectInstnace == null) PowerDownSoundEffectInstnace = ParentModule.SoundManager.PlayPositionalSound(PowerDownSoundEffect, this, 0.75F, false);
            else ParentModule.SoundManager.PlayPositionalSound(PowerDownSoundEffectInstnace, this, 0.75F, false);
        }

        /// <summary>
        /// Restores input and the normal draw colour; the EMP overlay stops updating.
        /// </summary>
        public void EndEMPEffect() { HasPower = true; }

        // Collision stuff
        private const float C_TANK_TORQUE = 6500.0F;
        /// <summary>
        /// Speed caps applied while jump jets fire: X is clamped to ±175 and upward (negative) Y to
        /// -175; downward speed is not capped.
        /// </summary>
        private const float C_TANK_MAX_SPEED_X = 175.0F;
        private const float C_TANK_MAX_SPEED_Y = 175.0F;
        /// <summary>
        /// Normal friction, restored whenever thrust stops.
        /// </summary>
        private const float C_GROUND_FRICTION = 5.0F;

        /// <summary>
        /// Radius of the reflecting shield geometry.
        /// </summary>
        private const float C_SHIELD_RADIUS = 50.0F;
        /// <summary>
        /// Radius of the tank's body and main geometry; also used to offset effects to the tank's
        /// base.
        /// </summary>
        private const float C_COLLISION_RADIUS = 10.0F;

        private const float C_MIN_IMPACT_SPEED = 400.0F;
        private const float C_MAX_IMPACT_SPEED = 700.0F;

        /// <summary>
        /// Builds a circle body of radius 10 and mass 1 with collision rotation off, a 16-segment
        /// main geometry, and an 8-segment shield geometry on the same body. The shield has no
        /// collision response and is not added to the simulator here; ActivateShield adds it.
        /// </summary>
        protected override void InitializePhysicsAndCollision()
        {
            CollisionBody = BodyFactory.Instance.CreateCircleBody(C_COLLISION_RADIUS, 1.0F);
            CollisionBody.RotationalDragCoefficient = 0.01F;
            CollisionBody.EnableCollisionRotation = false;
            // Lets collision callbacks map a body back to this tank.
            CollisionBody.SourceEntity = this;

            CollisionGeometry = GeomFactory.Instance.CreateCircleGeom(CollisionBody, C_COLLISION_RADIUS, 16);
            CollisionGeometry.CollisionEnabled = true;
            CollisionGeometry.CollisionResponseEnabled = true;
            CollisionGeometry.FrictionCoefficient = C_GROUND_FRICTION;
            CollisionGeometry.CollisionGroup = (int)CollisionGroups.SmallGeom;
            CollisionGeometry.RestitutionCoefficient = 0.2F;

            ShieldGeometry = GeomFactory.Instance.CreateCircleGeom(CollisionBody, C_SHIELD_RADIUS, 8);
            ShieldGeometry.CollisionResponseEnabled = false;
            ShieldGeometry.OnCollision = OnShieldCollision;
        }

        /// <summary>
        /// Resets all states and fully repairs whenever the tank enters the world, and clears any
        /// pending removal flag.
        /// </summary>
        public override void Implement()
        {
            base.Implement();

            ResetAllStates();

            DamageModule.Repair();

            IsFlaggedForRemoval = false;
        }

        /// <summary>
        /// Stops the looping fire effect so it does not keep burning after the tank leaves.
        /// </summary>
        public override void DeImplement()
        {
            base.DeImplement();

            DestroyedTankEffect.IsActive = false;
        }

        public override void ImplementCollision()
        {
            base.ImplementCollision();
        }

        public override void DeImplementCollision()
        {
            base.DeImplementCollision();
        }

        /// <summary>
        /// Counts timers down, updates the base and the cannon, then moves the attached particle
        /// effects; they are placed after base.Update so they use this frame's position.
        /// </summary>
        public override void Update(float elapsed)
        {
            if (!JumpJetsEnabled && JumpJetsDisableDelay > 0.0F)
            {
                JumpJetsDisableDelay -= elapsed;
                if (JumpJetsDisableDelay <= 0.0F) EnableJumpJets();
                else JumpJetsDisabledEffect.Update(elapsed);
            }

            // Reads the player setting every frame so a mode change applies at once.
            if (TankMode != ControllingPlayer.Settings[0]) SetTankMode(ControllingPlayer.Settings[0]);
            if (HasEnhancedArmor) TankArmorAnimator.Update(elapsed);

            if (!HasPower) EMPOverlayEffect.Update(elapsed);

            if (PulsateDuration > 0.0F)
            {
                PulsateDuration -= elapsed;
                // Clamped so IsPulsating turns false exactly at zero.
                if (PulsateDuration < 0.0F) PulsateDuration = 0.0F;
            }

            // May go slightly negative; only the sign is checked.
            if (FlashShowDelay > 0.0F) FlashShowDelay -= elapsed;

            base.Update(elapsed);
            Cannon.Update(elapsed);

            JumpJetParticleEffect.Position = JumpJetNozzleMount.WorldPosition;
            if (IsDestroyed) DestroyedTankEffect.Position = new Vector2(Position.X, Position.Y + C_COLLISION_RADIUS);
            if (IsResurrecting) ResurrectionEffectParticles.Position = new Vector2(Position.X, Position.Y + C_COLLISION_RADIUS);
        }

        /// <summary>
        /// While input is frozen or the game is paused, stops any thrust and spin so the tank does
        /// not keep moving; friction is restored because thrust had set it to zero.
        /// </summary>
        protected override void UpdateLocal(float elapsed)
        {
            if (FreezeInput || ParentModule.IsGamePaused)
            {
                if (JumpJetsActive || IsJumpJetSoundPlaying)
                {
                    StopJumpJetSound();
                    JumpJetsActive = false;
                    CollisionGeometry.FrictionCoefficient = C_GROUND_FRICTION;
                }

                if (CollisionBody.Torque != 0.0F || CollisionBody.AngularVelocity != 0.0F)
                {
                    CollisionBody.ClearTorque();
                    CollisionBody.AngularVelocity = 0.0F;
                }
            }

            base.UpdateLocal(elapsed);

            // The cannon shows the current device's cooldown progress; this needs Inventory, which
            // is only created on non-shadows.
            Cannon.SetReadyState(Inventory.CurrentDevice.CurrentCooldownPercent);

            Inventory.Update(elapsed);
        }

        /// <summary>
        /// Starts the red tint on hits that do not destroy the tank, and rumbles the controller by
        /// twice the damage over 100: 25 damage gives 0.5 on both motors. Shadows do not rumble.
        /// </summary>
        protected override void OnDamage(DamageModule module, float damage_delta, Entity source)
        {
            base.OnDamage(module, damage_delta, source);

            if (!IsDestroyed) PulsateDamage();

            if (!IsNetworkShadow)
            {
                float rum = (2.0F * damage_delta) / 100.0F;
                ControllingPlayer.RumbleManager.Rumble(rum, rum);
            }
        }

        /// <summary>
        /// Shakes the camera, starts the burning particles and shockwave at the tank, explodes,
        /// resets movement state, drops powerups and starts the respawn countdown.
        /// </summary>
        protected override void OnDestroyed(DamageModule module, float damage_delta, Entity source)
        {
            base.OnDestroyed(module, damage_delta, source);

            CameraFramework.ShakeCamera(0.25F, 25.0F, 25.0F);
            if (ControllingPlayer.IsLocal) ControllingPlayer.RumbleManager.Rumble(2.0F, 2.0F);

            // Call effect used for destroyed tanks

            DestroyedTankEffect.Position = new Vector2(Position.X, Position.Y + C_COLLISION_RADIUS);
            DestroyedTankEffect.IsActive = true;

            DestroyedTankShockwave.Initialize(Position, 5, 700, 0.5F, 0.05F);
            ParentModule.EffectManager.RegisterEffect(DestroyedTankShockwave);

            ExecuteExplosion();
            
            // ResetBasicStates clears WasKilledDuringResurrection, so the flag has to be set after
            // it, as below.
            ResetBasicStates();

            ClearPowerups();

            if (IsResurrecting)
            {
                ForceEndResurrection();
                WasKilledDuringResurrection = true;
            }

            TimeToRespawn = RespawnDelay;
            // Shows the whole delay, such as "15", at once rather than waiting for UpdateRespawn's
            // first change.
            LastTimeToRespawnStringTime = (byte)RespawnDelay;
            TimeToRespawnString = LastTimeToRespawnStringTime.ToString();
        }

        /// <summary>
        /// Puts out the fire effect whenever hitpoints are restored, including by Resurrect's
        /// repair.
        /// </summary>
        protected override void OnRepair(DamageModule module, float repair_delta, Entity source)
        {
            base.OnRepair(module, repair_delta, source);

            if (DestroyedTankEffect != null) DestroyedTankEffect.IsActive = false;
        }

        /// <summary>
        /// Camera input works even when destroyed; movement needs power and no movement freeze.
        /// Holding X thrusts if UseEnergyJumpJets succeeds; otherwise the tank drives by torque and
        /// regenerates energy while on the ground.
        /// </summary>
        protected override void UpdateInput(PlayerInput input, float elapsed)
        {
            if (FreezeInput || ParentModule.IsGamePaused) return;

            if (input.StickRight.IsNewlyPressed) Camera.SnapFlex();

            Camera.HandleInput(input, elapsed);

            // Destroyed or resurrecting tanks keep camera control only.
            if (IsDestroyed | IsResurrecting) return;

            if (!FreezeMovement && HasPower)
            {
                if (input.ButtonX.IsPressed && UseEnergyJumpJets(input, elapsed))
                {
                    // Clamps speed while thrusting.
                    LinearVelocity = new Vector2(MathHelper.Clamp(LinearVelocity.X, -C_TANK_MAX_SPEED_X, C_TANK_MAX_SPEED_X), Math.Max(LinearVelocity.Y, -C_TANK_MAX_SPEED_Y));
                    StartJumpJetSound();
                }
                else
                {
                    StopJumpJetSound();
                    CollisionGeometry.FrictionCoefficient = C_GROUND_FRICTION;

                    // Torque rolls the round body; driving and regeneration only happen while
                    // touching the ground.
                    if (IsOnGround)
                    {
                        CollisionBody.ApplyTorque(input.Triggers.TriggerSpanValue * C_TANK_TORQUE);
                        if (input.Triggers.TriggerSpanValue != 0.0F && !IsEngineSoundPlaying) StartEngineSound();

                        // Jump jet energy regen.
                        float energy_regen = 0.0F;
                        // The rate comes from the band the energy is in before adding: at 3.9
                        // energy it is 0.5 per second, and it stays 0.5 at exactly 4 until energy
                        // is strictly above 4.
                        if (JumpJetsEnergy > C_YELLOW_ENERGY_LEVEL) energy_regen = C_GREEN_ENERGY_REGEN_RATE;
                        else if (JumpJetsEnergy > C_RED_ENERGY_LEVEL) energy_regen = C_YELLOW_ENERGY_REGEN_RATE;
                        else energy_regen = C_RED_ENERGY_REGEN_RATE;

                        if (JumpJetsEnergy < C_MAX_JUMP_JETS)
                        {
                            JumpJetsEnergy = Math.Min(JumpJetsEnergy + (elapsed * energy_regen), C_MAX_JUMP_JETS);
                            TankSyncFlags |= TankNetSyncFlagsEnum.SyncJumpJetEnergy;
                        }
                    }
                }
            }

            // The engine sound stops when the triggers are released, the tank leaves the ground or
            // the jets are active.
            if (IsEngineSoundPlaying && (input.Triggers.TriggerSpanValue == 0.0F || !IsOnGround || JumpJetsActive)) StopEngineSound();

            AngularVelocity = 0.0F;

            if (HasPower)
            {
                // Stick aiming and power changes are scaled by elapsed time; the D-pad adds one
                // more step, checked in the order left, right, up, down.
                Cannon.ApplyAngularVelocity(input.StickLeft.StickOrientation.X * elapsed);
                Cannon.ChangePowerScale(input.StickLeft.StickOrientation.Y * elapsed);

                if (input.DPad.Left.IsPressed) Cannon.ApplyAngularVelocity(-elapsed);
                else if (input.DPad.Right.IsPressed) Cannon.ApplyAngularVelocity(elapsed);
                else if (input.DPad.Up.IsPressed) Cannon.ChangePowerScale(elapsed);
                else if (input.DPad.Down.IsPressed) Cannon.ChangePowerScale(-elapsed);

                Inventory.HandleInput(input, elapsed);
            }

            // Cleared once the button is released, so the 0.2 start threshold applies again; while
            // it is held, UseEnergyJumpJets keeps it set until the energy runs out.
            if (!input.ButtonX.IsPressed) JumpJetsActive = false;
        }

        public override void Draw()
        {
            // Layers of a live tank in draw order: name, double-damage rings, treads, body, armor,
            // cannon, muzzle flash, then one status overlay.
            if (!DamageModule.IsDestroyed)
            {
                Color PowerColor = HasPower ? Color.White : Color.Gray;

                // Pulsate color if damaged
                if (IsPulsating) PowerColor = new Color(Vector3.Lerp(PowerColor.ToVector3(), new Vector3(1.0F, 0.0F, 0.0F), DreamMath.Pulsate(PulsateDuration, 20.0F)));

                if (Settings.Game.ShowPlayerNames)
                {
                    // Drawn at the tank with the origin from ReCondition, which puts the name
                    // above the tank.
                    ParentModule.SpriteBatch.DrawString(PlayerNameFont, ControllingPlayer.Name, Position, PlayerNameColor, 0.0F, PlayerNameOrigin, 1.0F, SpriteEffects.None, 1.0F);
                }

                // Draw double damage overlay
                if (HasDoubleDamage)
                {
                    Color DoubleDamageColor = Color.White;

                    Powerup powerup = GetPowerup(typeof(DoubleDamageContainer.DoubleDamage));
                    // With under 5 seconds left, the overlay's alpha pulses to show the powerup is
                    // ending.
                    if (powerup != null) if (powerup.Duration < 5.0F) DoubleDamageColor = new Color(new Vector4(1.0F, 1.0F, 1.0F, DreamMath.Pulsate((float)ParentModule.ParentGame.TotalElapsedGameTime, 20.0F, 0.25F)));

                    // The two rings turn in opposite directions by the total game time in radians.
                    ParentModule.SpriteBatch.Draw(TankSpriteSheet.Texture, Position, DoubleDamageTexture2, DoubleDamageColor, (float)ParentModule.ParentGame.TotalElapsedGameTime, DoubleDamageTexture2Origin, 1.0F, SpriteEffects.None, 1.0F);
                    ParentModule.SpriteBatch.Draw(TankSpriteSheet.Texture, Position, DoubleDamageTexture1, DoubleDamageColor, -(float)ParentModule.ParentGame.TotalElapsedGameTime, DoubleDamageTexture1Origin, 1.0F, SpriteEffects.None, 1.0F);
                }

                // Draw tank body
                ParentModule.SpriteBatch.Draw(TankSpriteSheet.Texture, Position, TankTreadRectangle, PowerColor, Rotation, TankBodyOrigin, 1.0F, SpriteEffects.None, 1.0F);
                // The body sprite is drawn with rotation 0 over the rotating tread sprite, so only
                // the treads show the roll.
                ParentModule.SpriteBatch.Draw(TankSpriteSheet.Texture, Position, TankBodyRectangle, PowerColor, 0.0F, TankBodyOrigin, 1.0F, SpriteEffects.None, 1.0F);

                // Draw enhanced armor overlay
                if (HasEnhancedArmor && HasPower)
                {
                    Color ArmorColor = Color.White;

                    Powerup powerup = GetPowerup(typeof(EnhancedArmorContainer.EnhancedArmor));
                    if (powerup != null) if (powerup.Duration < 5.0F) ArmorColor = new Color(new Vector4(1.0F, 1.0F, 1.0F, DreamMath.Pulsate((float)ParentModule.ParentGame.TotalElapsedGameTime, 20.0F, 0.25F)));

                    ParentModule.SpriteBatch.Draw(TankSpriteSheet.Texture, Position, TankArmorSource, ArmorColor, 0.0F, TankBodyOrigin, 1.0F, SpriteEffects.None, 1.0F);
                    // Two armor frames five apart orbit with offsets of ±0.785 radians from the
                    // game time.
                    ParentModule.SpriteBatch.Draw(TankSpriteSheet.Texture, Position, TankArmorAnimator.FrameRectangle, ArmorColor, (float)ParentModule.ParentGame.TotalElapsedGameTime + 0.785F, TankArmorOrigin, 1.0F, SpriteEffects.None, 1.0F);
                    ParentModule.SpriteBatch.Draw(TankSpriteSheet.Texture, Position, TankArmorAnimator.GetOffsetFrame(5), ArmorColor, (float)ParentModule.ParentGame.TotalElapsedGameTime - 0.785F, TankArmorOrigin, 1.0F, SpriteEffects.None, 1.0F);
                }

                // Draw cannon
                Cannon.Draw(ParentModule.ParentGame.SpriteBatch, PowerColor);

                // Draw muzzle flash
                if (FlashShowDelay > 0.0F) ParentModule.SpriteBatch.Draw(TankSpriteSheet.Texture, Cannon.GetMuzzlePoint(-5.0F), TankSpriteSheet.SourceRectangle(FlashIndexes[FlashIndex]), Color.White, Cannon.Rotation, FlashOrigin, 1.0F, SpriteEffects.None, 1.0F);

                // Draw EMP overlay
                if (!HasPower)
                {
                    // Only one overlay is drawn: EMP first, then the jump-jet-disabled animation,
                    // then the shield.
                    ParentModule.SpriteBatch.Draw(TankSpriteSheet.Texture, Position, EMPOverlayEffect.FrameRectangle, Color.White, 0.0F, PowerOverlayOrigin, 1.0F, SpriteEffects.None, 1.0F);
                }
                else if (!JumpJetsEnabled && JumpJetsDisableDelay > 0.0F)
                {
                    ParentModule.SpriteBatch.Draw(TankSpriteSheet.Texture, Position, JumpJetsDisabledEffect.FrameRectangle, Color.White, 0.0F, PowerOverlayOrigin, 1.0F, SpriteEffects.None, 1.0F);
                }
                else
                // Draw shield icon
                {
                    if (IsShieldActive)
                    {
                        ParentModule.SpriteBatch.Draw(TankSpriteSheet.Texture, Position, ShieldSourceRectangle, Color.White, 0.0F, ShieldOrigin, 1.0F, SpriteEffects.None, 1.0F);
                        // Adds a refraction ripple whose X and Y offsets come from
                        // DreamMath.Pulsate over game time, timed differently per axis.
                        ParentModule.EffectManager.RefractionEffect.Draw(ShieldRefractionTexture, new Vector2(Position.X + DreamMath.Pulsate(ParentModule.ParentGame.TotalElapsedGameTime + 5.0F, 4.0F, -5.0F, 5.0F), Position.Y + DreamMath.Pulsate(ParentModule.ParentGame.TotalElapsedGameTime, 2.0F, -5.0F, 5.0F)), null, Color.White, 0.0F, ShieldRefractionOrigin, ShieldRefractionScale, 0.02F);
                    }
                }
            }
            else
            {
                // Destroyed tanks draw only the body, dimmed.
                ParentModule.SpriteBatch.Draw(TankSpriteSheet.Texture, Position, TankBodyRectangle, Color.DimGray, 0.0F, TankBodyOrigin, 1.0F, SpriteEffects.None, 1.0F);
            }

            // Voice-chat icon for a talking player, drawn for live and destroyed tanks alike.
            if (ControllingPlayer.NetGamer != null && ControllingPlayer.NetGamer.IsTalking)
                ParentModule.SpriteBatch.Draw(TankSpriteSheet.Texture, Position, TankSpriteSheet.SourceRectangle(0), Color.White, 0.0F, TankChatOrigin, 1.0F, SpriteEffects.None, 1.0F);
        }

        /// <summary>
        /// Main body collision. While shielded, any non-shadow Projectile is sent straight away
        /// from the centre with its speed kept and the contact ignored (false); other contacts,
        /// shadow projectiles included, collide normally (true). Unlike OnShieldCollision this does
        /// not wait for the apex.
        /// </summary>
        protected override bool OnCollision(Geom g1, Geom g2, ContactList cList)
        {
            if (IsShieldActive)
            {
                Entity e = g1.Body == CollisionBody ? g2.Body.SourceEntity : g1.Body.SourceEntity;

                if (e is Projectile && !e.IsNetworkShadow)
                {
                    Projectile sp = e as Projectile;

                    Vector2 nv = Vector2.Zero;
                    nv.X = e.Position.X - Position.X;
                    nv.Y = e.Position.Y - Position.Y;
                    nv.Normalize();

                    float fx = e.LinearVelocity.Length();
                    nv.X *= fx;
                    nv.Y *= fx;

                    e.LinearVelocity = nv;

                    sp.ReflectedBy = this;

                    if (ShieldRepulseSoundEffectInstance == null) ShieldRepulseSoundEffectInstance = ParentModule.SoundManager.PlayPositionalSound(ShieldRepulseSoundEffect, this, 0.5F, false);
                    else ParentModule.SoundManager.PlayPositionalSound(ShieldRepulseSoundEffectInstance, this, 0.5F, false);

                    return false;
                }
                else return true;
            }
            else return base.OnCollision(g1, g2, cList);
        }

        /// <summary>
        /// Stops sounds, spin and thrust friction and resets the camera without touching health,
        /// energy or powerups. Used on death, EMP, dispose and by ResetAllStates.
        /// </summary>
        public void ResetBasicStates()
        {
            WasKilledDuringResurrection = false;

            CollisionGeometry.FrictionCoefficient = C_GROUND_FRICTION;

            StopEngineSound();
            StopJumpJetSound();
            StopMachineGunSound();

            // Re-enables jump jets only when a timed disable is running.
            if (!JumpJetsEnabled && JumpJetsDisableDelay > 0.0F) EnableJumpJets();
            if (CollisionBody.Torque != 0.0F || CollisionBody.AngularVelocity != 0.0F)
            {
                CollisionBody.ClearTorque();
                CollisionBody.AngularVelocity = 0.0F;
            }

            Camera.ReleaseTemporaryTarget();
            Camera.SnapFlex();
        }

        /// <summary>
        /// Full reset for a new life: stops motion, refills energy to 6, restores power, clears
        /// powerups and temporary damage, stops the fire, resets the cannon and selects the first
        /// bottom-inventory device with its cooldown cleared. Inventory is null on shadows, hence
        /// the check.
        /// </summary>
        public void ResetAllStates()
        {
            LinearVelocity = Vector2.Zero;
            JumpJetsEnergy = C_MAX_JUMP_JETS;

            ResetBasicStates();

            IsResurrected = false;

            HasPower = true;

            ClearPowerups();
            DamageModule.ClearTemporaryDamage();

            DestroyedTankEffect.IsActive = false;

            Cannon.Reset();
            if (Inventory != null) { Inventory.GetDeviceList(DeviceUsageType.BottomInventory).SelectDevice(0); Inventory.GetDeviceList(DeviceUsageType.BottomInventory).SelectedDevice.ResetCooldown(); }
        }

        /// <summary>
        /// DeImplement runs after base.Remove so the fire effect is stopped as well.
        /// </summary>
        public override void Remove() { base.Remove(); DeImplement(); }

        /// <summary>
        /// Stops looping sounds before the particle effects are disposed, leaves ActiveTanks, and
        /// for local players unregisters the sound listener and camera that Initialize registered;
        /// ReleaseID runs last, after base.Dispose.
        /// </summary>
        public override void Dispose()
        {
            ResetBasicStates();

            ActiveTanks.Remove(this);

            JumpJetParticleEffect.Dispose();
            DestroyedTankEffect.Dispose();
            ResurrectionEffectParticles.Dispose();

            if (ControllingPlayer != null && ControllingPlayer.IsLocal)
            {
                ParentModule.SoundManager.UnRegisterListener(this);
                ParentModule.RenderManager.UnRegisterCamera(Camera);
            }

            base.Dispose();
            ReleaseID();
        }

        public BattleHavocLogicCamera Camera { get; private set; }
        public TankCannon Cannon { get; private set; }
        public BattleHavoc.Game.Objects.Devices.HavocInventory Inventory { get; private set; }

        /// <summary>
        /// The body sprite name is the player's colour name in lower case plus "_tank_body"; needs
        /// the sprite sheet and ControllingPlayer.
        /// </summary>
        public void GetTankBodyRectangle()
        {
            TankBodyRectangle = TankSpriteSheet.SourceRectangle(string.Format("{0}_tank_body", ControllingPlayer.Color.Name.ToLower()));
        }

        /// <summary>
        /// Resolves the cannon sprite from the player's colour the same way Initialize does.
        /// </summary>
        public void FixTankCannonIndex()
        {
            Cannon.CannonTextureIndex = TankSpriteSheet.GetIndex(string.Format("{0}_tank_gun", ControllingPlayer.Color.Name.ToLower()));
        }

        MountPoint JumpJetNozzleMount;
        ParticleEffectInstance JumpJetParticleEffect;
        DynamicSpriteSheetAnimator JumpJetsDisabledEffect;

        /// <summary>
        /// Loads sounds, textures and fonts, sets up damage with 100 hitpoints, then sprite
        /// rectangles, animators, particle effects, the cannon and, for non-shadows, the inventory.
        /// Order matters: the sprite sheet comes before everything that reads it, Cannon before the
        /// inventory whose device-changed handler writes to it, and ForceFullSync last because it
        /// touches the cannon.
        /// </summary>
        public override void Initialize()
        {
            ShieldSoundEffect = ParentModule.Content.Load<SoundEffect>(ResourcePool.Global, "Sounds\\Devices\\shield");
            ShieldRepulseSoundEffect = ParentModule.Content.Load<SoundEffect>(ResourcePool.Global, "Sounds\\Devices\\shield_hit");

            HyperspaceSoundEffect = ParentModule.Content.Load<SoundEffect>(ResourcePool.Global, "Sounds\\Devices\\hyperspace");
            HyperspaceSoundEffect = ParentModule.Content.Load<SoundEffect>(ResourcePool.Global, "Sounds\\Devices\\hyperspace");

            EngineSoundEffect = ParentModule.Content.Load<SoundEffect>(ResourcePool.Global, "Sounds\\Tank\\tank_drive");

            JumpJetSoundEffect = ParentModule.Content.Load<SoundEffect>(ResourcePool.Global, "Sounds\\Devices\\jumpjets");

            ExplosionSoundEffect = ParentModule.Content.Load<SoundEffect>(ResourcePool.Global, "Sounds\\Tank\\tank_explode");
            PowerDownSoundEffect = ParentModule.Content.Load<SoundEffect>(ResourcePool.Global, "Sounds\\Tank\\tank_powerdown");

            MachineGunSoundEffect = ParentModule.Content.Load<SoundEffect>(ResourcePool.Global, "Sounds\\Weapons\\machinegun");

            ResurrectionSoundEffect = ParentModule.Content.Load<SoundEffect>(ResourcePool.Global, "Sounds\\Powerups\\resurrection");

            RespawnSoundEffect = ParentModule.Content.Load<SoundEffect>(ResourcePool.Global, "Sounds\\Events\\dm_resurrection");
            AntiAirSoundEffect = ParentModule.Content.Load<SoundEffect>(ResourcePool.Global, "Sounds\\Weapons\\antiair");

            ShieldRefractionTexture = ParentModule.Content.Load<Texture2D>(ResourcePool.Global, "Textures\\Effects\\Refraction\\ripple");
            ShieldRefractionOrigin = new Vector2(ShieldRefractionTexture.Width * 0.5F, ShieldRefractionTexture.Height * 0.5F);

            ExplosionParticleEffect = "Effects\\Particles\\tank_explosion";
            HyperspaceParticleEffect = "Effects\\Particles\\hyperspace";
            PlayerNameFont = ParentModule.Content.Load<SpriteFont>(ResourcePool.Global, "Fonts\\Bionic_14");

            ResurrectionEffect = new ResurrectionEffect(ParentModule);
            RespawnEffect = new RespawnEffect(ParentModule);

            Camera = new BattleHavocLogicCamera(ParentModule);
            Camera.MainTarget = this;

            // The damage module and its tracking exist before base.Initialize runs.
            InitializeDamageModule(100);
            DamageModule.InitializeDamageTracking();

            base.Initialize();
            SetSyncDelay(0.02F);
            AutoSyncRotation = true;

            TankSpriteSheet = ParentModule.Content.Load<DynamicSpriteSheet>(ResourcePool.Global, "Textures\\Units\\Tank\\TankSpriteSheet");

            GetTankBodyRectangle();

            TankArmorSource = TankSpriteSheet.SourceRectangle("tank_armor");
            TankArmorAnimator = new DynamicSpriteSheetAnimator(TankSpriteSheet);
            TankArmorAnimator.SetFPS(0.05F);

            TankTreadRectangle = TankSpriteSheet.SourceRectangle("tank_tread");

            // Integer division: a 33-wide body gives an origin X of 16.
            TankBodyOrigin = new Vector2(TankBodyRectangle.Width / 2, TankBodyRectangle.Height / 2);
            TankChatOrigin = new Vector2(TankSpriteSheet.SourceRectangle(0).Width / 2, TankSpriteSheet.SourceRectangle(0).Height + 25);

            DoubleDamageTexture1 = TankSpriteSheet.SourceRectangle("doubledamage_small");
            DoubleDamageTexture1Origin = new Vector2(DoubleDamageTexture1.Width * 0.5F, DoubleDamageTexture1.Height * 0.5F);

            DoubleDamageTexture2 = TankSpriteSheet.SourceRectangle("doubledamage_large");
            DoubleDamageTexture2Origin = new Vector2(DoubleDamageTexture2.Width * 0.5F, DoubleDamageTexture2.Height * 0.5F);

            EMPOverlayEffect = new DynamicSpriteSheetAnimator(TankSpriteSheet);
            EMPOverlayEffect.Play("emp_01", "emp_17", true);

            JumpJetsDisabledEffect = new DynamicSpriteSheetAnimator(TankSpriteSheet);
            JumpJetsDisabledEffect.Play("antiair_01", "antiair_21", true);

            ShieldSourceRectangle = TankSpriteSheet.SourceRectangle("tank_shield");
            ShieldOrigin = new Vector2(ShieldSourceRectangle.Width * 0.5F, ShieldSourceRectangle.Height * 0.5F);

            // Nozzle 8 units below the centre; the offset is not locked to rotation, so it stays
            // below while the body rolls.
            JumpJetNozzleMount = CreateMountPoint(new Vector2(0.0F, 8.0F));
            JumpJetNozzleMount.LockOffsetToParentRotation = false;

            // Looping, kept-alive effect switched on and off by the jump-jet sound methods.
            JumpJetParticleEffect = ParentModule.EffectManager.ParticleManager.RequestEffect("Effects\\Particles\\jumpjets");
            JumpJetParticleEffect.KeepAlive = true;
            JumpJetParticleEffect.LoopEffect = true;
            JumpJetParticleEffect.IsActive = false;

            DestroyedTankEffect = ParentModule.EffectManager.ParticleManager.RequestEffect("Effects\\Particles\\tank_destroyed_fire");
            DestroyedTankEffect.KeepAlive = true;
            DestroyedTankEffect.LoopEffect = true;
            DestroyedTankEffect.IsActive = false;

            DestroyedTankShockwave = new Shockwave(ParentModule);
            
            ResurrectionEffectParticles = ParentModule.EffectManager.ParticleManager.RequestEffect("Effects\\Particles\\tank_resurrect");
            ResurrectionEffectParticles.KeepAlive = true;
            ResurrectionEffectParticles.LoopEffect = true;
            ResurrectionEffectParticles.IsActive = false;

            // The cannon sprite index uses the same colour-based name as FixTankCannonIndex.
            Cannon = new TankCannon(CreateMountPoint(Vector2.Zero), TankSpriteSheet, TankSpriteSheet.GetIndex(string.Format("{0}_tank_gun", ControllingPlayer.Color.Name.ToLower())), new Vector2(5.0F, 25.0F));

            if (!IsNetworkShadow)
            {
                Inventory = new Game.Objects.Devices.HavocInventory(ParentModule);
                Inventory.GetDeviceList(DeviceUsageType.BottomInventory).OnDeviceChanged += Tank_OnDeviceChanged;
                Inventory.BindTank(this);
                Inventory.BindPlayer(ControllingPlayer);
            }

            // Default icon until the first device change.
            ActiveWeaponIcon = "icon_defaultbullet";

            LoadFlashIndexes();

            if (ControllingPlayer != null && ControllingPlayer.IsLocal)
            {
                ParentModule.SoundManager.RegisterListener(this);
                ParentModule.RenderManager.RegisterCamera(Camera);
            }

            // Set only after everything above, so Initialized stays false during setup.
            IsTankInitialized = true;
            ForceFullSync();
        }

        /// <summary>
        /// Centres the name horizontally and raises its bottom edge twice the collision radius (20
        /// units) above the tank position, coloured as the player at 75% alpha; uses PlayerNameFont
        /// loaded in Initialize.
        /// </summary>
        public override void ReCondition(Player p)
        {
            base.ReCondition(p);

            Vector2 PlayerNameSize = PlayerNameFont.MeasureString(p.Name);
            PlayerNameOrigin = new Vector2(PlayerNameSize.X * 0.5F, PlayerNameSize.Y + C_COLLISION_RADIUS + C_COLLISION_RADIUS);
            PlayerNameColor = new Color(new Vector4(p.Color.Color.ToVector3(), 0.75F));
        }
    }
}
