using System.Reflection;
using Xunit;

namespace BattleHavoc.Tests
{
    public class StartTests
    {
        [Fact]
        public void GameStartsThroughTheLogoIntroToTheStartScreen()
        {
            using (BattleHavocGame game = new BattleHavocGame())
            {
                game.RunOneFrame();
                BattleHavocModule module = (BattleHavocModule)game.ActiveModule;
                Assert.Equal(BattleHavocModule.BattleHavocSystemStates.Intro, module.SystemState);

                FieldInfo introState = typeof(BattleHavocModule).GetField("IntroState", BindingFlags.NonPublic | BindingFlags.Instance);
                for (int frame = 0; frame < 12 * 30 && introState.GetValue(module).ToString() != "StartScreen"; frame++)
                {
                    module.Update(1.0f / 30.0f);
                    module.Draw();
                }

                Assert.Equal("StartScreen", introState.GetValue(module).ToString());
            }
        }
    }
}
