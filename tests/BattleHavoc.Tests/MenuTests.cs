/*
 * Works the main menu of the shared game with the keyboard. Each test starts from ToMainMenu,
 * which passes the start screen the first time and returns to the root screen after that. Tests
 * then check which screen is active, which item is selected and the engine state that a choice
 * changes, such as volumes, overlays, awards and trial mode. Escape acts as the pad's B and Space
 * as A.
 */
using System.Linq;
using BattleHavoc.Game.Module.Menu;
using DreamscapeEngine;
using DreamscapeEngine.Game;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace BattleHavoc.Tests
{
    public class MenuTests
    {
        private readonly GameDriver game = GameDriver.Shared;

        [Fact]
        public void PressingAAtTheStartScreenSignsInAndOpensTheMainMenu()
        {
            // On the first call this passes the start screen with Space, which signs pad one in as
            // a local gamer.
            MainMenuView menu = game.ToMainMenu();

            Assert.Equal(PlayerIndex.One, GameModule.MasterPlayer.LocalPlayerIndex);
            Assert.NotNull(SignedInGamer.SignedInGamers[PlayerIndex.One]);
            Assert.False(SignedInGamer.SignedInGamers[PlayerIndex.One].IsSignedInToLive);
            Assert.IsType<RootScreen>(menu.Active);
        }

        [Fact]
        public void DownMovesOverTheItemsAUsesOneAndBGoesBack()
        {
            MainMenuView menu = game.ToMainMenu();
            // The root screen opens on its first item, and one press of S moves to the next one.
            Assert.Equal("Tutorial", menu.SelectedText);
            game.Press(Keys.S);
            Assert.Equal("Singleplayer", menu.SelectedText);

            menu.Choose("Help & Options");
            Assert.IsType<OptionsScreen>(menu.Active);
            game.Press(Keys.Escape);
            Assert.IsType<RootScreen>(menu.Active);
        }

        [Fact]
        public void OptionsChangeTheVolumesOfSoundsAndMusicAndShowTheControls()
        {
            MainMenuView menu = game.ToMainMenu();
            menu.Choose("Help & Options");
            float sound = Settings.Game.SoundVolume;
            // On the selected sound item, A lowers the volume by 0.1; Max covers a volume already
            // at the bottom. The engine's master volume must follow the setting.
            game.Press(Keys.A);
            Assert.Equal(System.Math.Max(0.0f, sound - 0.1f), Settings.Game.SoundVolume, 3);
            Assert.Equal(Settings.Game.SoundVolume, SoundEffect.MasterVolume, 3);

            // S moves the cursor to the music item, and A changes the music volume, which the
            // media player must match.
            game.Press(Keys.S);
            game.Press(Keys.A);
            Assert.Equal(Settings.Game.MusicVolume, MediaPlayer.Volume, 3);

            menu.Choose("Controls");
            Assert.True(game.Module.ImageOverlayManager.IsOverlayActive);
            game.Run(1);
            // After a second on the controls overlay, Space closes it; the overlay is then given
            // up to two seconds to go.
            game.Press(Keys.Space);
            game.RunUntil(() => !game.Module.ImageOverlayManager.IsOverlayActive, 2);
        }

        [Fact]
        public void CreditsRunThroughTheirPairsAndReturn()
        {
            MainMenuView menu = game.ToMainMenu();
            menu.Choose("Help & Options");
            menu.Choose("Credits");
            Assert.IsType<CreditsScreen>(menu.Active);
            // Left alone, the credits run to their end and return to the options screen on their
            // own within 60 seconds.
            game.RunUntil(() => menu.Active is OptionsScreen, 60);

            menu.Choose("Credits");
            game.Run(1);
            // A second visit is cut short with B, which returns to the options screen at once.
            game.Press(Keys.Escape);
            Assert.IsType<OptionsScreen>(menu.Active);
        }

        [Fact]
        public void AnUnlockedAwardIsListedAndLoadedAgainForTheSameGamer()
        {
            MainMenuView menu = game.ToMainMenu();
            menu.Choose("Awards");
            Assert.IsType<AwardsScreen>(menu.Active);
            Assert.Equal(12, Player.DefaultAwardList.Count);
            Assert.All(game.Module.Players, p => Assert.Equal(12, p.Awards.Count));

            GameModule.MasterPlayer.UnlockAward(10);
            // A restart makes a new Player for the pad, which loads what its gamer saved.
            Player again = new Player(game.Module);
            again.SetPlayerIndex(PlayerIndex.One);
            again.Update(0);
            Assert.True(again.Awards.First(a => a.ID == 10).Unlocked);
            Assert.Equal(GameModule.MasterPlayer.Awards.Select(a => a.Unlocked), again.Awards.Select(a => a.Unlocked));
        }

        [Fact]
        public void InTrialLeaveGameOpensThePurchaseScreenWhoseBuyNeedsLive()
        {
            // The game starts in trial mode, and the Xbox LIVE test sets it back to trial mode
            // when it finishes.
            Assert.True(Guide.IsTrialMode);
            MainMenuView menu = game.ToMainMenu();
            menu.Choose("Leave Game");
            Assert.IsType<PurchaseScreen>(menu.Active);
            // The buy item needs LIVE, which a local gamer lacks, so a message box shows and trial
            // mode stays on.
            game.Press(Keys.R);
            Assert.True(DreamscapeEngine.MessageBox.IsVisible);
            Assert.True(Guide.IsTrialMode);
        }
    }
}
