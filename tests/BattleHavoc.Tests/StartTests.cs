using Xunit;

namespace BattleHavoc.Tests
{
    public class StartTests
    {
        [Fact]
        public void GameStartsThroughTheLogoIntroToTheStartScreen()
        {
            GameDriver game = GameDriver.Shared;
            Assert.Equal(BattleHavocModule.BattleHavocSystemStates.Intro, game.FirstState);
            // The logo timeline runs about 7.6 s, then the start screen fades in over 2 s.
            Assert.InRange(game.IntroSeconds, 9.0f, 10.5f);
        }
    }
}
