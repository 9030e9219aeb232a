/*
 * Runs the between-rounds shop where up to eight players scroll a device list, buy items with
 * their money and signal when they are done. Reset arms a round. Update reads local input, applies
 * purchases to the player's tank inventory and counts down the timer. Draw renders one panel per
 * player in a four-by-two grid. Per-player state lives in three eight-slot arrays indexed by
 * position in Players. Peers share the finished flag and cursor position through the network
 * shadow methods, while the details view stays local.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

using DreamscapeEngine;
using DreamscapeEngine.Animation;
using DreamscapeEngine.Drawing.Sprites;
using DreamscapeEngine.Game;

using BattleHavoc.Game.Entities.Units;
using DreamscapeEngine.Networking;
using DreamscapeEngine.Game.Objects.Devices;

namespace BattleHavoc
{
    class BuyScreen : INetworkShadowSyncObject, IDisposable
    {
        /// <summary>
        /// Per-slot state, indexed by a player's position in Players. Reset, Update, Draw and the
        /// sync methods all read and write these slots with the same index.
        /// </summary>
        private bool[] m_buying = new bool[8];
        private bool[] m_details_visible = new bool[8];
        private byte[] m_selected_item = new byte[8];

        /// <summary>
        /// Raised from Update on every call while the timer is at zero or no player is still
        /// buying, so subscribers may see it more than once.
        /// </summary>
        public event BuyScreenFinishedCallBack OnBuyFinished;

        /// <summary>
        /// Must be called before each buy round; it restarts the timer and reopens the shop, with
        /// the details closed, for every current player. Slots beyond Players.Count keep their old
        /// values, which IsBuying does not read.
        /// </summary>
        public void Reset(float time)
        {
            m_time_left = time;

            // With MaxRounds 5, rounds 1 to 3 read "Buy Round 1 of 4" and so on, and round 4 reads
            // "Final Buy Round".
            if (m_parent_module.CurrentRound == m_parent_module.MaxRounds - 1)
                m_round_string = "Final Buy Round";
            else
                m_round_string = String.Format("Buy Round {0} of {1}", m_parent_module.CurrentRound, m_parent_module.MaxRounds - 1);

            // Centres the title on the point (641, 60). A string 200 wide and 30 high starts at
            // (541, 45).
            var measure = m_title_font.MeasureString(m_round_string);
            m_round_string_position = new Vector2(641 - measure.X / 2, 60 - measure.Y / 2);

            for (int i = 0; i < m_parent_module.Players.Count; ++i)
            {
                m_buying[i] = true;
                m_details_visible[i] = false;
                m_selected_item[i] = 0;
            }
        }

        public bool IsBuying
        {
            get
            {
                // Scans only the current players' slots; a player who left keeps no round open.
                for (int i = 0; i < m_parent_module.Players.Count; ++i)
                    if (m_buying[i])
                        return true;
                return false;
            }
        }

        public delegate void BuyScreenFinishedCallBack();

        /// <summary>
        /// Loads fonts, shop data, sounds and textures from the module's content, then registers
        /// this object with the shadow manager. Dispose reverses that registration.
        /// </summary>
        public BuyScreen(BattleHavocModule module)
        {
            m_parent_module = module;

            m_item_font = m_parent_module.Content.Load<SpriteFont>(ResourcePool.Game, "Fonts\\Bionic_14");
            m_title_font = m_parent_module.Content.Load<SpriteFont>(ResourcePool.Game, "Fonts\\Bionic_18");

            m_device_shop = m_parent_module.Content.Load<DeviceShop>(ResourcePool.Shared, "Data\\DeviceShop");
            m_purchased_soundeffect = m_parent_module.Content.Load<SoundEffect>(ResourcePool.Shared, "Sounds\\GUI\\purchased");
            m_fail_soundeffect = module.Content.Load<SoundEffect>(ResourcePool.Shared, "Sounds\\GUI\\fail");
            // Replaces literal backslash-n sequences in each description with real newlines, so
            // DrawString breaks lines in the details panel. Each item is read, changed and stored
            // back in the list.
            for (int i = 0; i < m_device_shop.SaleItems.Count; ++i)
            {
                DeviceShopItem item = m_device_shop.SaleItems[i];
                item.Description = m_device_shop.SaleItems[i].Description.Replace("\\n", "\n");
                m_device_shop.SaleItems[i] = item;
            }

            m_hud_texture = m_parent_module.Content.Load<DynamicSpriteSheet>(ResourcePool.Shared, "Textures\\Interface\\HUD\\HUDSpriteSheet");
            m_selector_sprite_sheet = m_parent_module.Content.Load<DynamicSpriteSheet>(ResourcePool.Shared, "Textures\\Interface\\BuyScreen\\BuyScreenSelector");
            // The selector animation starts here and runs for the object's lifetime. Update
            // advances it, and both panel draw methods use its current frame.
            m_selector_animator = new DynamicSpriteSheetAnimator(m_selector_sprite_sheet);
            m_selector_animator.Play(0, 11, true);
            m_selector_animator.SetFPS(1.0f / 15.0f);
            m_background = m_parent_module.Content.Load<Texture2D>(ResourcePool.Shared, "Textures\\Interface\\BuyScreen\\background");
            m_noplayerpanel = m_parent_module.Content.Load<Texture2D>(ResourcePool.Shared, "Textures\\Interface\\BuyScreen\\noplayerpanel");
            m_frame = m_parent_module.Content.Load<Texture2D>(ResourcePool.Shared, "Textures\\Interface\\BuyScreen\\frame");
            m_details_panel = m_parent_module.Content.Load<Texture2D>(ResourcePool.Shared, "Textures\\Interface\\BuyScreen\\details");
            m_blank_spacer = m_parent_module.Content.Load<Texture2D>(ResourcePool.Shared, "Textures\\Interface\\white_1px");

            // Uses a fixed ID of 50000, so peers address this object by that value. The same
            // object is registered both as a local sync source and as a shadow that receives
            // updates.
            SetNetworkShadowID(50000);
            m_parent_module.ShadowManager.RegisterLocalSyncObject(this);
            m_parent_module.ShadowManager.RegisterShadow(this);
        }

        public void Dispose()
        {
            // Drops the purchase sound instance and unregisters both shadow-manager roles added in
            // the constructor.
            m_purchased_soundeffectinstance  = null;
            m_parent_module.ShadowManager.UnRegisterLocalSyncObject(this);
            m_parent_module.ShadowManager.UnRegisterShadow(this);
        }

        /// <summary>
        /// Handles only local players who are still buying. While a player's details panel is open,
        /// only B (close) is checked, so they cannot move or buy until they close it. After the
        /// input pass it runs the countdown, checks whether the round has ended and advances the
        /// selector animation.
        /// </summary>
        public void Update(float elapsed)
        {
            for (int i = 0; i < m_parent_module.Players.Count; ++i)
            {
                if (!m_parent_module.Players[i].IsLocal || !m_buying[i])
                    continue;
                
                if (!m_details_visible[i])
                {
                    if (m_parent_module.Players[i].Input.StickLeft.IsNewlyMovedUp)
                    {
                        // The byte is widened to int before clamping, so moving up from 0 gives
                        // -1, which clamps back to 0. With 6 items, moving down from 5 gives 6,
                        // which clamps to 5.
                        m_selected_item[i] = (byte)MathHelper.Clamp(m_selected_item[i] - 1, 0, m_device_shop.SaleItems.Count - 1);
                        // A cursor change is flagged for sync so peers' panels show the same
                        // highlighted row.
                        RequiresNetworkSync = true;
                    }
                    else if (m_parent_module.Players[i].Input.StickLeft.IsNewlyMovedDown)
                    {
                        m_selected_item[i] = (byte)MathHelper.Clamp(m_selected_item[i] + 1, 0, m_device_shop.SaleItems.Count - 1);
                        RequiresNetworkSync = true;
                    }
                    else if (m_parent_module.Players[i].Input.ButtonA.IsNewlyPressed)
                    {
                        var item = m_device_shop.SaleItems[m_selected_item[i]];
                        
                        // A purchase needs enough money, and in trial mode the item must allow
                        // trial use. Failing either check plays the fail sound instead.
                        if (m_parent_module.Players[i].TotalMoney >= item.Price && (item.AllowInTrial || !Guide.IsTrialMode))
                        {
                            var tank = Tank.ActiveTanks.GetTank(m_parent_module.Players[i]);
                            var device = tank.Inventory.Search(item.DeviceID);

                            // The player can buy a device they lack, or top up one below its
                            // maximum. A device already at its maximum is refused, and the fail
                            // sound plays.
                            if (device == null || device.ResourceLevel < device.MaxResourceLevel)
                            {
                                tank.Inventory.GiveResources(item.DeviceID, item.Amount);
                                m_parent_module.Players[i].ConsumeMoney(item.Price, false);

                                // The first purchase creates a sound instance. Later purchases
                                // resume that instance only if it is not playing, so quick
                                // repeated buys do not stack copies of the sound.
                                if (m_purchased_soundeffectinstance == null)
                                    m_purchased_soundeffectinstance = m_purchased_soundeffect.Play(0.5f);
                                else
                                    if (m_purchased_soundeffectinstance.State != SoundState.Playing)
                                        m_purchased_soundeffectinstance.Resume();
                            }
                            else
                            {
                                if (m_fail_soundeffectinstance == null)
                                    m_fail_soundeffectinstance = m_fail_soundeffect.Play(0.5f);
                                else
                                    if (m_fail_soundeffectinstance.State != SoundState.Playing)
                                        m_fail_soundeffectinstance.Resume();
                            }
                        }
                        else
                        {
                            if (m_fail_soundeffectinstance == null)
                                m_fail_soundeffectinstance = m_fail_soundeffect.Play(0.5f);
                            else
                                if (m_fail_soundeffectinstance.State != SoundState.Playing)
                                    m_fail_soundeffectinstance.Resume();
                        }
                    }
                    else if (m_parent_module.Players[i].Input.ButtonStart.IsNewlyPressed)
                    {
                        // Finishing is one-way for the round, and only Reset reopens the shop. The
                        // flag is synced so peers see the panel close and can count this player as
                        // done.
                        m_buying[i] = false;
                        RequiresNetworkSync = true;
                        m_parent_module.Players[i].Input.ButtonStart.VoidLastPress();
                    }
                    else if (m_parent_module.Players[i].Input.ButtonY.IsNewlyPressed)
                    {
                        // Opening details is not flagged for sync, so it stays local to this
                        // machine.
                        m_details_visible[i] = true;
                    }
                }
                else
                {
                    if (m_parent_module.Players[i].Input.ButtonB.IsNewlyPressed)
                        m_details_visible[i] = false;
                }
            }

            // The countdown clamps at zero, so m_time_left never goes negative.
            if (m_time_left > 0.0f)
                m_time_left = Math.Max(m_time_left - elapsed, 0.0f);
            // The round ends when time runs out or every current player has pressed Start.
            if (m_time_left == 0.0f || !IsBuying)
            {
                if (OnBuyFinished != null)
                    OnBuyFinished();
            }

            m_selector_animator.Update(elapsed);
        }

        /// <summary>
        /// Draw order sets the layering. The background goes first, then the panels of players
        /// still buying, then the frame overlay, then the cover panels over empty or finished
        /// slots, and last the timer and round title.
        /// </summary>
        public void Draw()
        {
            m_parent_module.SpriteBatch.Draw(m_background, new Vector2(70, 80), Color.White);

            for (byte i = 0; i < 8; ++i)
            {
                // Slots 0 to 3 use the top-row layout and slots 4 to 7 the bottom-row layout.
                if (i >= m_parent_module.Players.Count || !m_buying[i])
                    continue;
                else if (i < 4)
                    DrawPlayerPanelTop(i, m_parent_module.SpriteBatch);
                else
                    DrawPlayerPanelBottom(i, m_parent_module.SpriteBatch);
            }

            m_parent_module.SpriteBatch.Draw(m_frame, Vector2.Zero, Color.White);

            for (byte i = 0; i < 8; ++i)
            {
                if (i >= m_parent_module.Players.Count || !m_buying[i])
                {
                    // Covers any slot with no player or whose player has finished. Slot 5 lands at
                    // (347, 358), the second column of the bottom row.
                    m_parent_module.SpriteBatch.Draw(m_noplayerpanel, new Vector2(60 + (i % 4) * 287, 78 + (i / 4) * 280), Color.White);
                }
            }

            // The cast truncates, so 9.7 seconds left shows as "9".
            string timeleft_string = String.Format("{0}", (int)m_time_left);
            m_parent_module.SpriteBatch.DrawString(m_title_font, timeleft_string, new Vector2(643, 668) - m_title_font.MeasureString(timeleft_string) / 2, Color.Black);
            m_parent_module.SpriteBatch.DrawString(m_title_font, m_round_string, m_round_string_position, Color.Black);
        }

        /// <summary>
        /// Draws a top-row panel. It shows a coloured name bar with the gamertag and money, the
        /// animated selector, a five-row window of shop items centred on the selection, and the
        /// details overlay if it is open.
        /// </summary>
        private void DrawPlayerPanelTop(byte playerIndex, SpriteBatch sb)
        {
            var player = m_parent_module.Players.Count > playerIndex ? m_parent_module.Players[playerIndex] : null;
            if (player == null)
                return;

            var tank = Tank.ActiveTanks.GetTank(player);

            // Top-row panels are 287 pixels apart horizontally, so slot 2 starts at x = 634.
            Vector2 position = new Vector2(60 + playerIndex * 287, 78);
            sb.Draw(m_blank_spacer, new Rectangle((int)position.X, (int)position.Y, 282, 54), player.Color.Color);
            sb.DrawString(m_item_font, player.NetGamer.Gamertag, new Vector2(position.X + 25, position.Y + 35), Color.Black);

            String moneyString = String.Format("${0}", player.TotalMoney);
            Vector2 moneyStringMeasure = m_item_font.MeasureString(moneyString);
            sb.DrawString(m_item_font, moneyString, new Vector2(position.X + 275 - moneyStringMeasure.X, position.Y + 35), Color.Black);


            sb.Draw(m_selector_sprite_sheet.Texture, new Vector2(position.X + 22, position.Y + 134), m_selector_animator.FrameRectangle, Color.White);
            // Offsets -2 to 2 around the selected index form the visible window, with rows 40
            // pixels apart. Rows past either end of the list are skipped, so with item 0 selected
            // only three rows draw.
            for (int i = -2; i <= 2; ++i)
            {
                int index = m_selected_item[playerIndex] + i;
                if (index < 0 || index >= m_device_shop.SaleItems.Count)
                    continue;

                var shopItem = m_device_shop.SaleItems[index];

                // The tank or its inventory may be missing here, in which case no resource line is
                // drawn.
                var device = (tank == null || tank.Inventory == null) ? null : tank.Inventory.Search(shopItem.DeviceID);

                Vector2 itemPositon = new Vector2(position.X + 30, position.Y + 145 + (i * 40));
                // The highlighted row shows the name (or a trial lock label), the device icon at
                // 0.8 scale and the price. The other rows show only the name, greyed out if the
                // item is locked in trial mode.
                if( i == 0 )
                {
                    if (shopItem.AllowInTrial || !Guide.IsTrialMode)
                        sb.DrawString(m_item_font, shopItem.Name, itemPositon, Color.Black);
                    else
                        sb.DrawString(m_item_font, "[Locked-Trial]", itemPositon, Color.Black);

                    sb.Draw(m_hud_texture.Texture, new Vector2(itemPositon.X + 158, itemPositon.Y - 6), m_hud_texture.SourceRectangle(shopItem.DeviceIcon), Color.White, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 1);
                    sb.DrawString(m_item_font, String.Format("${0}", shopItem.Price), new Vector2(itemPositon.X + 204, itemPositon.Y + 8), Color.Black, 0, Vector2.Zero, 0.9f, SpriteEffects.None, 1);
                }
                else
                {
                    if (!shopItem.AllowInTrial && Guide.IsTrialMode)
                        sb.DrawString(m_item_font, shopItem.Name, itemPositon, Color.Gray);
                    else
                        sb.DrawString(m_item_font, shopItem.Name, itemPositon, Color.White);
                }


                // Shows what the player already holds, either as "uses/max" or as seconds rounded
                // to one decimal place, so 12.34 shows as "12.3 Seconds". Nothing is shown when
                // the level is zero.
                if( device != null && device.ResourceLevel != 0.0f )
                {
                    sb.DrawString(m_item_font, 
                        device.ResourceType == DeviceResourceType.Uses ? String.Format("{0}/{1}", device.ResourceLevel, device.MaxResourceLevel) : String.Format("{0} Seconds", Math.Round(device.ResourceLevel, 1)),
                        new Vector2(itemPositon.X, itemPositon.Y + 16), 
                        i == 0 ? Color.Black : Color.White);
                }
            }

            // The details overlay always describes the selected item, which the clamped cursor
            // keeps inside the list.
            if (m_details_visible[playerIndex])
            {
                sb.Draw(m_details_panel, new Vector2(position.X + 40, position.Y + 75), Color.White);
                sb.DrawString(m_title_font, m_device_shop.SaleItems[m_selected_item[playerIndex]].Name, new Vector2(position.X + 54, position.Y + 94), Color.White);
                sb.DrawString(m_item_font, m_device_shop.SaleItems[m_selected_item[playerIndex]].Description, new Vector2(position.X + 54, position.Y + 125), Color.White);
            }
        }

        /// <summary>
        /// Draws a bottom-row panel in the same way as DrawPlayerPanelTop, but with the name bar
        /// below the list and the overlay and icon offsets adjusted for the lower half.
        /// </summary>
        private void DrawPlayerPanelBottom(byte playerIndex, SpriteBatch sb)
        {
            var player = m_parent_module.Players.Count > playerIndex ? m_parent_module.Players[playerIndex] : null;
            if (player == null)
                return;

            var tank = Tank.ActiveTanks.GetTank(player);

            // The column is taken from playerIndex % 4, and every bottom panel uses y = 325. Slot
            // 6 therefore starts at (634, 325).
            Vector2 position = new Vector2(60 + (playerIndex % 4) * 287, 78 + 242 + 5);
            // The name bar sits 266 pixels below the panel origin, at y = 591, under the item list
            // rather than above it.
            sb.Draw(m_blank_spacer, new Rectangle((int)position.X, (int)position.Y + 266, 282, 56), player.Color.Color);
            sb.DrawString(m_item_font, player.NetGamer.Gamertag, new Vector2(position.X + 25, position.Y + 275), Color.Black);

            String moneyString = String.Format("${0}", player.TotalMoney);
            Vector2 moneyStringMeasure = m_item_font.MeasureString(moneyString);
            sb.DrawString(m_item_font, moneyString, new Vector2(position.X + 275 - moneyStringMeasure.X, position.Y + 275), Color.Black);


            sb.Draw(m_selector_sprite_sheet.Texture, new Vector2(position.X + 22, position.Y + 134), m_selector_animator.FrameRectangle, Color.White);
            for (int i = -2; i <= 2; ++i)
            {
                int index = m_selected_item[playerIndex] + i;
                if (index < 0 || index >= m_device_shop.SaleItems.Count)
                    continue;

                var shopItem = m_device_shop.SaleItems[index];
                var device = (tank == null || tank.Inventory == null) ? null : tank.Inventory.Search(shopItem.DeviceID);

                Vector2 itemPositon = new Vector2(position.X + 30, position.Y + 145 + (i * 40));
                if (i == 0)
                {
                    if (shopItem.AllowInTrial || !Guide.IsTrialMode)
                        sb.DrawString(m_item_font, shopItem.Name, itemPositon, Color.Black);
                    else
                        sb.DrawString(m_item_font, "[Locked-Trial]", itemPositon, Color.Black);

                    sb.Draw(m_hud_texture.Texture, new Vector2(itemPositon.X + 158, itemPositon.Y - 8), m_hud_texture.SourceRectangle(shopItem.DeviceIcon), Color.White, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 1);
                    sb.DrawString(m_item_font, String.Format("${0}", shopItem.Price), new Vector2(itemPositon.X + 210, itemPositon.Y + 8), Color.Black, 0, Vector2.Zero, 0.9f, SpriteEffects.None, 1);
                }
                else
                {
                    if (!shopItem.AllowInTrial && Guide.IsTrialMode)
                        sb.DrawString(m_item_font, shopItem.Name, itemPositon, Color.Gray);
                    else
                        sb.DrawString(m_item_font, shopItem.Name, itemPositon, Color.White);
                }

                if (device != null && device.ResourceLevel != 0.0f)
                {
                    sb.DrawString(m_item_font,
                        device.ResourceType == DeviceResourceType.Uses ? String.Format("{0}/{1}", device.ResourceLevel, device.MaxResourceLevel) : String.Format("{0} Seconds", Math.Round(device.ResourceLevel, 1)),
                        new Vector2(itemPositon.X, itemPositon.Y + 16), 
                        i == 0 ? Color.Black : Color.White);
                }
            }

            if( m_details_visible[playerIndex] )
            {
                sb.Draw(m_details_panel, new Vector2(position.X + 40, position.Y + 50), Color.White);
                sb.DrawString(m_title_font, m_device_shop.SaleItems[m_selected_item[playerIndex]].Name, new Vector2(position.X + 54, position.Y + 70), Color.White);
                sb.DrawString(m_item_font, m_device_shop.SaleItems[m_selected_item[playerIndex]].Description, new Vector2(position.X + 54, position.Y + 100), Color.White);
            }
        }

        private BattleHavocModule m_parent_module;
        private DeviceShop m_device_shop;

        private DynamicSpriteSheet m_hud_texture;
        private SpriteFont m_item_font;
        private SpriteFont m_title_font;
        private SoundEffect m_fail_soundeffect;
        private SoundEffectInstance m_fail_soundeffectinstance;
        private SoundEffect m_purchased_soundeffect;
        private SoundEffectInstance m_purchased_soundeffectinstance;

        private DynamicSpriteSheet m_selector_sprite_sheet;
        private DynamicSpriteSheetAnimator m_selector_animator;
        private Texture2D m_background;
        private Texture2D m_noplayerpanel;
        private Texture2D m_frame;
        private Texture2D m_details_panel;

        private Texture2D m_blank_spacer;

        private String m_round_string;
        private Vector2 m_round_string_position;
        private float m_time_left;

        #region NetworkShadow Methods

        public ushort NetworkShadowID { get; protected set; }
        public void SetNetworkShadowID(ushort id) { NetworkShadowID = id; }
        
        public bool RequiresNetworkSync { get; protected set; }
        public bool IsSyncImportant { get; protected set; }

        /// <summary>
        /// Writes the ID, a count byte, then one (index, buying, selected item) triple per local
        /// player. Remote players' slots are never written, so each machine sends only the state it
        /// owns.
        /// </summary>
        public void WriteNetworkSync(Microsoft.Xna.Framework.Net.PacketWriter writer)
        {
            writer.Write(NetworkShadowID);

            // Records where the count byte goes and writes a zero placeholder, because the number
            // of local players is known only after the loop.
            int start = writer.Position;
            byte amount = 0;

            writer.Write(amount);
            for (byte playerIndex = 0; playerIndex < m_parent_module.Players.Count; ++playerIndex)
            {
                if (m_parent_module.Players[playerIndex].IsLocal)
                {
                    writer.Write(playerIndex);
                    writer.Write(m_buying[playerIndex]);
                    writer.Write(m_selected_item[playerIndex]);
                    amount++;
                }
            }

            // Goes back to patch the real count, then returns to the end so later writes append
            // after this object's data. With two local players, the placeholder becomes 2 and six
            // bytes of triples follow it.
            writer.Seek(start, System.IO.SeekOrigin.Begin);
            writer.Write(amount);
            writer.Seek(0, System.IO.SeekOrigin.End);

            RequiresNetworkSync = false;
        }

        /// <summary>
        /// Reads from the count byte onward and applies each triple. Indexes beyond the eight slots
        /// are read but ignored, and a selected item outside the current shop list leaves the
        /// cursor unchanged while the buying flag is still applied.
        /// </summary>
        public void ReadNetworkSync(Microsoft.Xna.Framework.Net.PacketReader reader)
        {
            byte amount = reader.ReadByte();
            for (byte i = 0; i < amount; ++i)
            {
                byte playerIndex = reader.ReadByte();
                bool buying = reader.ReadBoolean();
                byte selectedItem = reader.ReadByte();

                if (playerIndex >= m_buying.Length || playerIndex >= m_selected_item.Length)
                    continue;

                m_buying[playerIndex] = buying;
                if (selectedItem < m_device_shop.SaleItems.Count)
                    m_selected_item[playerIndex] = selectedItem;
            }
        }

        public virtual void ReadNetworkMessage(Microsoft.Xna.Framework.Net.PacketReader reader)
        {
        }

        #endregion
    }
}
