/*
 * Shows a singleplayer stage briefing panel with the stage name, bronze, silver and gold times,
 * the target count, the best time, and the tank's button devices that have limited resources.
 * Activate fills every display string and the device list from the tank, the stage data and the
 * saved statistics, then sets IsActive. While the panel is shown, Update waits for a new A press,
 * then unfreezes the first active tank and deactivates the panel. Draw lays the panel out at fixed
 * offsets from one centre point.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using DreamscapeEngine;
using DreamscapeEngine.Game.Entities;

using BattleHavoc.Game.Entities.Units;
using DreamscapeEngine.Drawing.Sprites;
using DreamscapeEngine.Game;
using BattleHavoc.Game.Objects.Devices;
using DreamscapeEngine.Game.Objects.Devices;


namespace BattleHavoc.Game.Module.Singleplayer
{
    class ObjectiveDisplay
    {
        private BattleHavocModule ParentModule;

        private SpriteFont MediumText;
        private SpriteFont SmallText;

        private DynamicSpriteSheet HUDSpriteSheet;
        private Texture2D ObjectivesPanelBackground;

        private Vector2 ObjectivesPanelOrigin;
        private string BronzeTimeString;
        private string SilverTimeString;
        private string GoldTimeString;
        private string TargetsString;
        private string BestTimeString;
        private string StageName;
        private Vector2 StageNameOrigin;

        public bool IsActive
        {get;
            private set;}

        /// <summary>
        /// Activate fills this list with the tank's button devices whose resource is not infinite,
        /// and DrawRelativeDevices lays them out in that order.
        /// </summary>
        public List<TankDevice> RelativeDevices = new List<TankDevice>();


        public ObjectiveDisplay(BattleHavocModule parent)
        {
            ParentModule = parent;

            MediumText = ParentModule.Content.Load<SpriteFont>(ResourcePool.GameContent, @"Fonts\Bionic_18");
            SmallText = ParentModule.Content.Load<SpriteFont>(ResourcePool.GameContent, @"Fonts\Bionic_14");

            ObjectivesPanelBackground = ParentModule.Content.Load<Texture2D>(ResourcePool.UIContent, @"Textures\Interface\Singleplayer\level_start_bg");
            ObjectivesPanelOrigin = new Vector2(ObjectivesPanelBackground.Width * 0.5f, ObjectivesPanelBackground.Height * 0.5f);
            HUDSpriteSheet = ParentModule.Content.Load<DynamicSpriteSheet>(ResourcePool.UIContent, @"Textures\Interface\HUD\HUDSpriteSheet");
        }




        public void Update(float elapsed)
        {
            // On A, the press is voided, the first tank in Tank.ActiveTanks has its input
            // unfrozen, and the panel deactivates.
            if (GameModule.MasterPlayerInput.ButtonA.IsNewlyPressed)
            {
                GameModule.MasterPlayerInput.ButtonA.VoidLastPress();
                Tank.ActiveTanks[0].FreezeInput = false;
                DeActivate();
            }
        }

        public void Draw()
        {

            // The panel is centred at the fixed point (640, 360).
            DrawPanel(new Vector2(640f, 360f));

  
        }

        public void DrawPanel(Vector2 center)
        {
            ParentModule.SpriteBatch.Draw(ObjectivesPanelBackground, center, null, Color.White, 0f, ObjectivesPanelOrigin, 1f, SpriteEffects.None, 1f);


            // StageNameOrigin is half the measured size of the name, so the name is centred on the
            // panel's X.
            ParentModule.SpriteBatch.DrawString(MediumText, StageName, new Vector2(center.X, center.Y - 262f), Color.Black, 0f, StageNameOrigin, 1f, SpriteEffects.None, 1f);
            ParentModule.SpriteBatch.DrawString(MediumText, BronzeTimeString, new Vector2(center.X - 155f, center.Y - 67f), Color.White);
            ParentModule.SpriteBatch.DrawString(MediumText, SilverTimeString, new Vector2(center.X + 15f, center.Y - 67f), Color.White);
            ParentModule.SpriteBatch.DrawString(MediumText, GoldTimeString, new Vector2(center.X + 190f, center.Y - 67f), Color.White);

            ParentModule.SpriteBatch.DrawString(MediumText, BestTimeString, new Vector2(center.X + 204f, center.Y - 6f), Color.White);
            ParentModule.SpriteBatch.DrawString(MediumText, BronzeTimeString, new Vector2(center.X + 190f, center.Y - 189f), Color.White);

            ParentModule.SpriteBatch.DrawString(MediumText, TargetsString, new Vector2(center.X - 25, center.Y - 189f), Color.White);

            DrawRelativeDevices(new Vector2(center.X, center.Y + 84f));
        }

        public void DrawRelativeDevices(Vector2 drawPoint)
        {
            // get required width
            float width = RelativeDevices.Count * 54 + (RelativeDevices.Count - 1) * 40;
            // Each icon is 54 wide with a 40 gap between icons. Three devices need 3*54 + 2*40 =
            // 242, so the row starts 121 left of centre, and each step of 94 is one icon plus one
            // gap. An empty list gives -40 but draws nothing.
            drawPoint.X -= width * 0.5f;

            foreach (TankDevice device in RelativeDevices)
            {
                ParentModule.SpriteBatch.Draw(HUDSpriteSheet.Texture, drawPoint, HUDSpriteSheet.SourceRectangle(device.DeviceIconName), Color.White);
                string val = String.Format("{0}/{1}", device.ResourceLevel, device.MaxResourceLevel);
                // The count, such as "3/25", is centred at half the icon width (27) and placed 56
                // below the icon's top.
                ParentModule.SpriteBatch.DrawString(SmallText, val, new Vector2(drawPoint.X + 27, drawPoint.Y + 56), Color.White, 0f, new Vector2(SmallText.MeasureString(val).X * 0.5f, 0), 1f, SpriteEffects.None, 1f);
                drawPoint.X += 94;
            }
        }

        public void Activate(Tank tank, SingleplayerStageInformation stage, SingleplayerStageStatistics stats)
        {

            // The list is cleared first so devices from an earlier activation do not carry over.
            RelativeDevices.Clear();


            DeviceList itemList = tank.Inventory.GetDeviceList(DeviceUsageType.Button);
            foreach (Device device in itemList.Devices)
            {
                if(device.ResourceType != DeviceResourceType.Infinite)
                    RelativeDevices.Add(device as TankDevice);
            }


            // Times are in seconds and shown as minutes plus two-digit seconds, so 95 becomes
            // "1:35". Only the Minutes component is used, so 3700 seconds shows as "1:40".
            TimeSpan span = TimeSpan.FromSeconds(stage.TimeForBronze);
            BronzeTimeString = String.Format("{0}:{1:00}", span.Minutes, span.Seconds);

            span = TimeSpan.FromSeconds(stage.TimeForSilver);
            SilverTimeString = String.Format("{0}:{1:00}", span.Minutes, span.Seconds);

            span = TimeSpan.FromSeconds(stage.TimeForGold);
            GoldTimeString = String.Format("{0}:{1:00}", span.Minutes, span.Seconds);

            TargetsString = stage.NumberOfTargets.ToString();
            StageName = stage.Name;
            StageNameOrigin = MediumText.MeasureString(stage.Name) * 0.5f;

            // A stage without a completed run shows "-" as its best time.
            if (!stats.IsComplete)
            {
                BestTimeString = "-";
            }
            else
            {
                span = TimeSpan.FromSeconds(stats.BestTime);
                BestTimeString = String.Format("{0}:{1:00}", span.Minutes, span.Seconds);
            }




            // IsActive is set last, after every string the panel draws has been filled.
            IsActive = true;

        }


        public void DeActivate()
        {

            IsActive = false;
        }


    }
}
