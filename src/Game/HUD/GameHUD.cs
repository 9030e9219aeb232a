/*
 * Draws a horizontal row of status panels, one for each tank in Tank.ActiveTanks, all cut from a
 * single HUD sprite sheet. The constructor loads the source rectangles and two fonts once.
 * DrawPlayerModules then walks the tanks left to right and builds each panel at a running top_left
 * position. For each tank it draws, in order, the jump-jet bar, the life bar, the player-colour
 * background, the weapon icon, the module frame, and the overlays (crown, jump-jet, resource
 * level, dead state). DrawTab stacks small tabs down a panel's left side using TemporaryTabCount,
 * which DrawPlayerModules resets to zero for each tank.
 */
using System;
using DreamscapeEngine.Drawing.Sprites;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using DreamscapeEngine.Game.Objects;
using DreamscapeEngine.Game.Objects.Devices;
using DreamscapeEngine;
using DreamscapeEngine.Game;

namespace BattleHavoc.Game.HUD
{
    class GameHUD : IDisposable
    {

        #region Members

        // class reference
        protected BattleHavocModule GameModule;

        // textures
        public DynamicSpriteSheet HUDTextures;
        public SpriteFont ResourceLevelFont;
        public SpriteFont RespawnTimerFont;

        public Rectangle ModuleTabSource;
        public Rectangle ModuleSource;
        public Rectangle ModuleSourceMode1;
        public Rectangle ModuleSourceDark;
        public Rectangle ModuleSourceMode1Dark;      
        public Rectangle SpacerSource;
        public Rectangle LeaderCrownSource;
        public Rectangle UnlimitedJumpJetSource;
        public Rectangle InvulnerabilitySource;
        public Rectangle InfinityRectangle;
        public Rectangle DeadSkullOverlay;

        // positional members
        public ushort C_MODULE_PADDING_LEFT = 135;
        public ushort C_MODULE_PADDING_TOP = 57;
        public ushort C_MODULE_SPACING = 25;

        // temporary members
        private byte TemporaryTabCount = 0;
        /// <summary>
        /// Holds half the measured respawn-timer text size, so the text is centred on its draw
        /// point.
        /// </summary>
        private Vector2 RespawnStringOrigin = Vector2.Zero;
        private Vector2 StringSize = Vector2.Zero;
        private Vector2 StringPosition = Vector2.Zero;

        #endregion

        #region Constructor

        public GameHUD(BattleHavocModule module)
        {
            // set class references
            GameModule = module;

            // load textures
            HUDTextures = module.Content.Load<DynamicSpriteSheet>(ResourcePool.Effects, @"Textures\Interface\HUD\HUDSpriteSheet");
            ModuleSource = HUDTextures.SourceRectangle("player_module");
            ModuleSourceMode1 = HUDTextures.SourceRectangle("player_module_mode1");
            ModuleSourceDark = HUDTextures.SourceRectangle("player_module_dark");
            ModuleSourceMode1Dark = HUDTextures.SourceRectangle("player_module_mode1_dark");
            ModuleTabSource = HUDTextures.SourceRectangle("module_tab");
            SpacerSource = HUDTextures.SourceRectangle("spacer");
            LeaderCrownSource = HUDTextures.SourceRectangle("leader_crown");
            UnlimitedJumpJetSource = HUDTextures.SourceRectangle("unlimited_jumpjets_overlay");
            InvulnerabilitySource = HUDTextures.SourceRectangle("invulnerability_overlay");
            InfinityRectangle = HUDTextures.SourceRectangle("infinity");
            DeadSkullOverlay = HUDTextures.SourceRectangle("dead_overlay");
            

            
            ResourceLevelFont = module.Content.Load<SpriteFont>(ResourcePool.CommonResources, @"Fonts\Bionic_14");
            RespawnTimerFont = module.Content.Load<SpriteFont>(ResourcePool.CommonResources, @"Fonts\Bionic_32");

        }

        #endregion

        #region Public Methods

        public void Draw()
        {
            DrawPlayerModules();
        }

        private void DrawTab(Vector2 top_left, Rectangle iconRect, Color c)
        {
            // The tab is shifted left by its width minus 10, so it overlaps the panel edge by 10
            // px. Each earlier tab pushes it down by the tab height minus 2, starting 10 px below
            // the top. With a 30 px tab, the third tab (count 2) sits 28*2+10 = 66 px down.
            top_left.X -= (ModuleTabSource.Width - 10);
            top_left.Y += ((ModuleTabSource.Height - 2) * TemporaryTabCount + 10);
            
            GameModule.SpriteBatch.Draw(HUDTextures.Texture,
                top_left, ModuleTabSource, c);


            // The icon is centred inside the tab and scaled to 0.4.
            var origin = new Vector2(iconRect.Width * 0.5f, iconRect.Height * 0.5f);
            top_left.X += ModuleTabSource.Width * 0.5f;
            top_left.Y += ModuleTabSource.Height * 0.5f;

            GameModule.SpriteBatch.Draw(HUDTextures.Texture,
                top_left, iconRect, Color.White, 0, origin, 0.4f, SpriteEffects.None, 1);

            // Advancing the count makes the next DrawTab call for this tank land below this one.
            TemporaryTabCount++;
        }

        public void DrawPlayerModules()
        {

           


            Vector2 top_left = new Vector2(this.C_MODULE_PADDING_LEFT,
                this.C_MODULE_PADDING_TOP);


            for (int i = 0; i < Entities.Units.Tank.ActiveTanks.Count; i++)
            {

                // Tabs restart at the top for every panel.
                this.TemporaryTabCount = 0;
                var tank = Entities.Units.Tank.ActiveTanks[i];

                // The jump-jet bar is at most 72 px tall. Its top is offset by 72-height, so the
                // bottom stays fixed at top_left.Y+82 and the bar shrinks downward from the top.
                // At 50% energy, height is 36 and the bar starts at Y+46.
                int height = (int)Math.Round(72 * tank.JumpJetsEnergyPercent);

                var barColor = Color.Green;
                // Green is the default; the Red and Yellow energy states override it.
                if (tank.JumpJetEnergyState == Entities.Units.Tank.JumpJetEnergyStates.Red)
                    barColor = Color.Red;
                else if (tank.JumpJetEnergyState == Entities.Units.Tank.JumpJetEnergyStates.Yellow)
                    barColor = Color.Yellow;

                GameModule.SpriteBatch.Draw(HUDTextures.Texture,
                        new Rectangle((int)(84 + top_left.X), (int)(10 + top_left.Y + 72-height), 7, height),
                        SpacerSource, barColor);

               // The life bar is 10 px high and up to 72 px wide, in proportion to LifePercentage,
               // and uses the controlling player's colour. At 25% life it is 18 px wide.
               GameModule.SpriteBatch.Draw(HUDTextures.Texture,
                        new Rectangle((int)(22 + top_left.X), (int)(94 + top_left.Y), (int)Math.Round(72*tank.DamageModule.LifePercentage), 10),
                        SpacerSource, tank.ControllingPlayer.Color.Color);


                // colored background
                GameModule.SpriteBatch.Draw(HUDTextures.Texture,
                    new Rectangle((int)(10 + top_left.X), (int)(6 + top_left.Y), 64, 74),
                    SpacerSource, tank.ControllingPlayer.Color.Color);

                // draw the weapon icon
                if (!string.IsNullOrEmpty(tank.ActiveWeaponIcon))
                {
                    // The icon's source rectangle is looked up by name in the HUD sheet on each
                    // draw. Tanks with no icon name skip this step.
                    GameModule.SpriteBatch.Draw(HUDTextures.Texture,
                        new Rectangle((int)(15 + top_left.X), (int)(10 + top_left.Y), 54, 54),
                            HUDTextures.SourceRectangle(tank.ActiveWeaponIcon),
                        Color.White);
                }


                // draw the module
                if (tank.TankMode == 1)
                    GameModule.SpriteBatch.Draw(HUDTextures.Texture, top_left, ModuleSourceMode1, Color.White);
                else
                    GameModule.SpriteBatch.Draw(HUDTextures.Texture, top_left, ModuleSource, Color.White);


                // draw the module overlays
                if (tank.ControllingPlayer.IsLeader)
                {
                    // The crown sits 35 px above the panel, so it appears outside the frame.
                    GameModule.SpriteBatch.Draw(HUDTextures.Texture,
                        new Vector2(top_left.X + 7, top_left.Y - 35), LeaderCrownSource, Color.White);
                }


                if (tank.UnlimitedJumpJetsEnabled)
                {
                    Color c = Color.White;
                    var upw = tank.GetPowerup(typeof(Entities.Powerups.UnlimitedJumpJetsContainer.UnlimitedJumpJets));
                    if (upw != null)
                    {
                        // When the unlimited jump-jet powerup has under 3 units of Duration left,
                        // the overlay's alpha follows DreamMath.Pulsate over total game time, so
                        // it flickers before expiring. If no powerup is found, the overlay stays
                        // opaque white.
                        if (upw.Duration < 3)
                            c = new Color(new Vector4(1, 1, 1, DreamscapeEngine.DreamMath.Pulsate(GameModule.ParentGame.TotalElapsedGameTime, 10, 0.5f, 1)));
                    }

                    GameModule.SpriteBatch.Draw(HUDTextures.Texture,
                        new Vector2(top_left.X + 77, top_left.Y + 4),
                        UnlimitedJumpJetSource, c);
                }



                // draw the device info for local players
                if (tank.IsNetworkMaster)
                {
                    // Only tanks where IsNetworkMaster is true show weapon resource info. Infinite
                    // weapons get the infinity icon instead of text.
                    var device = tank.Inventory.CurrentWeapon;
                    if (device.ResourceType == DeviceResourceType.Infinite)
                    {
                        GameModule.SpriteBatch.Draw(HUDTextures.Texture,
                            new Vector2(top_left.X + 32, top_left.Y + 65),
                            InfinityRectangle, Color.White);
                    }
                    else
                    {

                        string sLevel = null;
                        // Ammo shows the raw level. Heat shows the level rounded to one decimal,
                        // e.g. 2.46 becomes "2.5 Seconds".
                        if (device.ResourceType == DeviceResourceType.Ammo)
                            sLevel = string.Format("{0}", device.ResourceLevel);
                        else if (device.ResourceType == DeviceResourceType.Heat)
                            sLevel = string.Format("{0} Seconds", Math.Round((double)device.ResourceLevel, 1));


                        StringSize = ResourceLevelFont.MeasureString(sLevel);
                        // Subtracting half the measured size centres the text on (top_left.X+43,
                        // top_left.Y+73).
                        StringPosition.X = (top_left.X + 43) - (StringSize.X * 0.5f);
                        StringPosition.Y = (top_left.Y + 73) - (StringSize.Y * 0.5f);
                        GameModule.SpriteBatch.DrawString(ResourceLevelFont, sLevel, StringPosition, Color.White);

                    }

                }

                // A destroyed tank gets the dark frame for its mode drawn after the normal one. It
                // then shows either a respawn countdown or the skull overlay.
                if (tank.IsDestroyed)
                {
                    if (tank.TankMode == 1)
                        GameModule.SpriteBatch.Draw(HUDTextures.Texture, top_left, ModuleSourceMode1Dark, Color.White);
                    else
                        GameModule.SpriteBatch.Draw(HUDTextures.Texture, top_left, ModuleSourceDark, Color.White);


                    // only show the respawn time in deathmatch mode
                    if (GameModule.MultiplayerGameType == MultiplayerGameTypeEnum.Deathmatch ||
                        GameModule.SystemState == BattleHavocModule.BattleHavocSystemStates.SinglePlayer)
                    {

                        // Halving the measured size gives a centring origin, so the countdown is
                        // centred at offset (43, 43) within the panel.
                        RespawnStringOrigin = RespawnTimerFont.MeasureString(tank.TimeToRespawnString);
                        RespawnStringOrigin.X *= 0.5f;
                        RespawnStringOrigin.Y *= 0.5f;

                        GameModule.SpriteBatch.DrawString(RespawnTimerFont, tank.TimeToRespawnString,
                           new Vector2(top_left.X + 43, top_left.Y + 43), Color.White, 0,
                           RespawnStringOrigin, 1, SpriteEffects.None, 1);
                    }
                    else
                    {
                        GameModule.SpriteBatch.Draw(HUDTextures.Texture,
                            top_left, DeadSkullOverlay, Color.White);
                    }

                }


                // advance postition for next player
                top_left.X = top_left.X + (ModuleSource.Width + C_MODULE_SPACING);
            }


        }





        /// <summary>
        /// Only the module and sprite-sheet references are cleared here; the fonts and rectangles
        /// stay assigned.
        /// </summary>
        public void Dispose()
        {
            GameModule = null;
            HUDTextures = null;

        }
        #endregion
    }
}
