/*
 * Runs a five-second round-start countdown that draws 3, 2, 1 and then "Fight" centred on point
 * (640, 360). Activate resets the timer to 5 and plays the first countdown sound. Update counts
 * down and plays a countdown sound after roughly every further second while more than 2 seconds
 * remain. At 2 seconds it plays the round-start sound once, and at 0 it turns IsActive off. Draw
 * picks its image from the same CountDown value.
 */
using DreamscapeEngine.Game;
using DreamscapeEngine.Effects;
using DreamscapeEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace BattleHavoc.Game.Effects
{
    /// <summary>
    /// Provides a countdown effect before and after a level start.
    /// </summary>
    class StartCountDown : IEffect
    {
        private BattleHavocModule ParentModule;
        private SoundEffect CountDownSoundEffect;
        private SoundEffectInstance CountDownSoundEffectInstance;
        private SoundEffect StartRoundSoundEffect;
        private SoundEffectInstance StartRoundSoundEffectInstance;
        

        private Texture2D Texture3;
        private Texture2D Texture2;
        private Texture2D Texture1;
        private Texture2D TextureFight;
        private float CountDown = 0.0f;
        private float TimeElapsed = 0.0f;
        private bool HasStartSoundPlayed = false;
        private bool isActive = false;

        /// <summary>
        /// Play countdown sound effect
        /// </summary>
        private void PlayCountDownSound()
        {
            // The first call creates the instance with Play at volume 0.5. Later calls reuse that
            // instance and call Resume when it is not playing.
            if (CountDownSoundEffectInstance == null)
            {
                CountDownSoundEffectInstance = CountDownSoundEffect.Play(0.5f);
                return;
            }

            if (CountDownSoundEffectInstance.State != SoundState.Playing)
                CountDownSoundEffectInstance.Resume();
        }

        /// <summary>
        /// Play start round sound effect
        /// </summary>
        private void PlayStartRoundSound()
        {
            if (StartRoundSoundEffectInstance == null)
            {
                StartRoundSoundEffectInstance = StartRoundSoundEffect.Play(0.5f);
                return;
            }

            if (StartRoundSoundEffectInstance.State != SoundState.Playing)
                StartRoundSoundEffectInstance.Resume();
        }

        public bool IsAdditive
        {
            get { return false; }
        }

        public bool IsActive
        {
            get { return isActive; }
            private set { isActive = value; }
        }

        public StartCountDown(GameModule module)
        {
            // The module must be a BattleHavocModule; otherwise the cast gives null and the loads
            // below fail.
            ParentModule = module as BattleHavocModule;
            Texture3 = ParentModule.Content.Load<Texture2D>(ResourcePool.GameData, @"Textures\Interface\countdown_3");
            Texture2 = ParentModule.Content.Load<Texture2D>(ResourcePool.GameData, @"Textures\Interface\countdown_2");
            Texture1 = ParentModule.Content.Load<Texture2D>(ResourcePool.GameData, @"Textures\Interface\countdown_1");
            TextureFight = ParentModule.Content.Load<Texture2D>(ResourcePool.GameData, @"Textures\Interface\fight");
            CountDownSoundEffect = ParentModule.Content.Load<SoundEffect>(ResourcePool.GameData, @"Sounds\GUI\countdown");
            StartRoundSoundEffect = ParentModule.Content.Load<SoundEffect>(ResourcePool.GameData, @"Sounds\GUI\roundstart");
        }

        public void Activate()
        {
            IsActive = true;
            CountDown = 5f;
            TimeElapsed = 0f;

            HasStartSoundPlayed = false;
            // Sound for "3" plays at once; the sounds for "2" and "1" come from Update.
            PlayCountDownSound();
        }

        public void Draw(SpriteBatch sb)
        {
            // Example: 1.5 seconds after Activate, CountDown is 3.5, so the "2" image is drawn.
            // "Fight" also shows for any value at or below 2, including after the countdown ends.
            if (CountDown <= 2)
            {
                // Fight!
                sb.Draw(TextureFight, new Vector2(640 - TextureFight.Width * 0.5f, 360 - TextureFight.Height * 0.5f), Color.White);
            }
            else if (CountDown <= 3)
            {
                // 1
                sb.Draw(Texture1, new Vector2(640 - Texture1.Width * 0.5f, 360 - Texture1.Height * 0.5f), Color.White);
            }
            else if (CountDown <= 4)
            {
                // 2
                sb.Draw(Texture2, new Vector2(640 - Texture2.Width * 0.5f, 360 - Texture2.Height * 0.5f), Color.White);
            }
            else if (CountDown <= 5)
            {
                sb.Draw(Texture3, new Vector2(640 - Texture3.Width * 0.5f, 360 - Texture3.Height * 0.5f), Color.White);
            }
            

        }

        public void Update(float elapsed)
        {
            if (CountDown > 0)
            {
                CountDown -= elapsed;
                if (CountDown <= 0)
                {
                    IsActive = false;
                }
                else if (CountDown > 2)
                {
                    // The accumulator resets to zero, not to the overshoot, so frame timing makes
                    // each sound interval slightly longer than one second.
                    TimeElapsed += elapsed;
                    if (TimeElapsed >= 1.0f)
                    {
                        PlayCountDownSound();
                        TimeElapsed = 0f;
                    }
                }
                //Once they hit 2, display fight and play the round start sound
                else
                {
                    // The flag keeps the round-start sound to a single play across the frames
                    // between 2 and 0.
                    if (!HasStartSoundPlayed)
                    {
                        PlayStartRoundSound();

                        HasStartSoundPlayed = true;
                    }  
                }

            }
            
        }
    }
}
