// Stand-in for the XNA 3.1 members the game calls that MonoGame 3.8 lacks: the 3.1 sprite batch
// modes, SoundEffect.Play(volume) handing back its instance, and the transparent colours.
using Microsoft.Xna.Framework.Audio;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SpriteBlendMode { None, AlphaBlend, Additive }
    public enum SaveStateMode { None, SaveState }

    public static class SpriteBatch31
    {
        // XNA 3.1 blended with straight (not premultiplied) alpha.
        private static BlendState Blend(SpriteBlendMode mode)
        {
            return mode == SpriteBlendMode.Additive ? BlendState.Additive : mode == SpriteBlendMode.None ? BlendState.Opaque : BlendState.NonPremultiplied;
        }

        extension(SpriteBatch sb)
        {
            public void Begin(SpriteBlendMode mode) { sb.Begin(SpriteSortMode.Deferred, Blend(mode)); }
            public void Begin(SpriteBlendMode mode, SpriteSortMode sort, SaveStateMode state) { sb.Begin(sort, Blend(mode)); }
            public void Begin(SpriteBlendMode mode, SpriteSortMode sort, SaveStateMode state, Matrix transform)
            {
                sb.Begin(sort, Blend(mode), null, null, null, null, transform);
            }
        }
    }
}

namespace Microsoft.Xna.Framework
{
    public static class Color31
    {
        extension(Color)
        {
            public static Color TransparentWhite { get { return new Color(255, 255, 255, 0); } }
            public static Color TransparentBlack { get { return new Color(0, 0, 0, 0); } }
        }
    }
}

namespace Microsoft.Xna.Framework.Audio
{
    public static class SoundEffect31
    {
        extension(SoundEffect effect)
        {
            /// <summary>Plays at the given volume and hands back the playing instance.</summary>
            public SoundEffectInstance Play(float volume)
            {
                SoundEffectInstance instance = effect.CreateInstance();
                instance.Volume = volume;
                instance.Play();
                return instance;
            }
        }
    }
}

namespace System.Threading
{
    /// <summary>XNA 3.1 on the Xbox 360 pinned a thread to a hardware thread; a desktop lets the system choose.</summary>
    public static class Thread31
    {
        extension(Thread thread)
        {
            public void SetProcessorAffinity(params int[] hardwareThreads) { }
        }
    }
}
