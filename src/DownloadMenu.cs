/*
 * Keeps a fixed-capacity list of downloadable levels as a vertical text menu, tracks the selected
 * entry, animates entry sizes and draws the list with the selected level's details. AddMenuItem
 * appends each download 25 pixels below the previous one, SelectNext and SelectPrev move the
 * cursor with wrap-around, Update grows the selected entry's scale and shrinks the rest, and Draw
 * renders with those scales. Draw also shows the shared DownloadManager message while its duration
 * lasts. Per-item data lives in parallel arrays that share one slot index.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace SyobonAction4
{
    public class DownloadMenu
    {
        /// <summary>
        /// Allows to specify how many menu items the menu will hold.
        /// </summary>
        private static int maxItems = 20;

        /// <summary>
        /// Specifies the current amount of menu items.
        /// </summary>
        private int menuItemCount;

        /// <summary>
        /// Specifies the currently selected menu item.
        /// </summary>
        private int curMenuItem;

        /// <summary>
        /// Holds all menu items as string.
        /// </summary>
        private String[] menuItems;

        /// <summary>
        /// Holds the menu item positions.
        /// </summary>
        private Vector2[] pos;

        /// <summary>
        /// Holds the menu item scaling.
        /// </summary>
        private Double[] scale;

        /// <summary>
        /// Holds the levels.
        /// </summary>
        private Download[] levels;

        /// <summary>
        /// Specifies the distance between the menu items.
        /// </summary>
        private int distance = 25;

        /// <summary>
        /// Holds the current menu position.
        /// </summary>
        private Vector2 currentPosition = new Vector2(50, 0);

        /// <summary>
        /// Also used for the selected level's detail lines in Draw, not only for unselected
        /// entries.
        /// </summary>
        private Color unselected;
        private Color selected;

        SpriteFont font;


        public DownloadMenu(Color unselectedColor, Color selectedColor, SpriteFont font)
        {
            this.font = font;
            // All four arrays share one index per item, so slot i in each describes the same
            // download.
            this.menuItems = new String[maxItems];
            this.pos = new Vector2[maxItems];
            this.scale = new Double[maxItems];
            this.levels = new Download[maxItems];

            this.unselected = unselectedColor;
            this.selected = selectedColor;

            this.menuItemCount = 0;
            this.curMenuItem = 0;
        }

        public void AddMenuItem(Download d)
        {
            // Once 20 items are held, further calls do nothing and the download is dropped without
            // notice.
            if (menuItemCount < maxItems)
            {
                menuItems[menuItemCount] = d.Name;

                scale[menuItemCount] = 1.0;

                levels[menuItemCount] = d;

                // The position advances before it is stored, so the first item lands at (50, 25),
                // the second at (50, 50), and so on.
                currentPosition.Y += distance;
                pos[menuItemCount++] = currentPosition;
            }
        }

        public void SelectNext()
        {
            // Wraps to the first item after the last: with three items, index 2 goes to 0. On an
            // empty menu the test is 0 < -1, so the index stays 0.
            if (curMenuItem < menuItemCount - 1)
                curMenuItem++;
            else
                curMenuItem = 0;
        }

        public void SelectPrev()
        {
            if (curMenuItem > 0)
                curMenuItem--;
            else
                curMenuItem = Math.Max(0, menuItemCount - 1);
        }

        public int GetSelectedNum()
        {
            return curMenuItem;
        }

        public String GetSelectedName()
        {
            // On an empty menu slot 0 was never filled, so this returns null; GetSelectedDownload
            // behaves the same way.
            return menuItems[curMenuItem];
        }

        public void Update(GameTime gameTime)
        {
            for (int i = 0; i < menuItemCount; i++)
            {
                if (i == curMenuItem)
                {
                    // The step uses the whole-seconds part of the frame time, so a frame under one
                    // second adds 0.04. Starting from 1.0, twelve calls reach 1.48 and the
                    // thirteenth reaches 1.52, which stops further growth.
                    if (scale[i] < 1.5)
                        scale[i] += 0.04 + (10.0 * gameTime.ElapsedGameTime.Seconds);
                }
                else if (scale[i] > 1 && i != curMenuItem)
                    scale[i] -= 0.04 + (10.0 * gameTime.ElapsedGameTime.Seconds);
            }
        }


        public void Draw(SpriteBatch spriteBatch, GameTime gameTime, bool standalone)
        {
            // When standalone is false, the caller must already have begun the batch and must end
            // it.
            if (standalone)
                spriteBatch.Begin();

            // Each Draw call subtracts the frame time from the shared duration, so the message
            // disappears once the duration reaches zero.
            if (!String.IsNullOrEmpty(DownloadManager.Message) && DownloadManager.MessageDuration > 0)
            {
                float deltatime = (float)gameTime.ElapsedGameTime.TotalSeconds;
                DownloadManager.MessageDuration -= deltatime;

                DrawShadowedString(spriteBatch, PlatformerGame.infoFont, DownloadManager.Message, new Vector2(250, 350), Color.Red);
            }
            for (int i = 0; i < menuItemCount; i++)
            {
                if (i == curMenuItem)
                {
                    Vector2 currentPos = pos[i];
                    // The item is shifted up and left by half of 22 times its scale, which is 11
                    // pixels at scale 1.0 and 16.5 at 1.5. This keeps the text roughly centred on
                    // its slot as it grows.
                    currentPos.X -= (float)(22 * scale[i] / 2);
                    currentPos.Y -= (float)(22 * scale[i] / 2);

                    spriteBatch.DrawString(font, menuItems[i], currentPos, selected, 0, new Vector2(0, 0), (float)scale[i], SpriteEffects.None, 0f);

                    // The detail lines are drawn only for the selected entry, at fixed screen
                    // positions in the right-hand column.
                    spriteBatch.DrawString(font, "Author: " + levels[i].Author, new Vector2(300, 25), unselected, 0, new Vector2(0, 0), 1.0f, SpriteEffects.None, 0f);
                    spriteBatch.DrawString(font, "Version: " + levels[i].Version, new Vector2(300, 50), unselected, 0, new Vector2(0, 0), 1.0f, SpriteEffects.None, 0f);
                    spriteBatch.DrawString(font, "Date: " + levels[i].Date, new Vector2(300, 75), unselected, 0, new Vector2(0, 0), 1.0f, SpriteEffects.None, 0f);
                    spriteBatch.DrawString(font, "Score: " + levels[i].Score, new Vector2(300, 100), unselected, 0, new Vector2(0, 0), 1.0f, SpriteEffects.None, 0f);
                    spriteBatch.DrawString(font, "Description: " + levels[i].Description, new Vector2(300, 150), unselected, 0, new Vector2(0, 0), 1.0f, SpriteEffects.None, 0f);
                }
                else
                {
                    Vector2 currentPos = pos[i];
                    currentPos.X -= (float)(22 * scale[i] / 2);
                    currentPos.Y -= (float)(22 * scale[i] / 2);

                    spriteBatch.DrawString(font, menuItems[i], currentPos, unselected, 0, new Vector2(0, 0), (float)scale[i], SpriteEffects.None, 0f);
                }
            }

            if (standalone)
                spriteBatch.End();
        }

        public Download GetSelectedDownload()
        {
            return levels[curMenuItem];
        }

        private void DrawShadowedString(SpriteBatch spriteBatch, SpriteFont font, string value, Vector2 position, Color color)
        {
            // The black copy is drawn first, one pixel down and right, so the coloured text sits
            // on top of its shadow.
            spriteBatch.DrawString(font, value, position + new Vector2(1.0f, 1.0f), Color.Black);
            spriteBatch.DrawString(font, value, position, color);
        }
    }
}
