/*
 * Holds up to 20 text items, one of them selected, for a scaled text menu. SelectNext and
 * SelectPrev move the selection and wrap around at both ends. Update pulses the selected item's
 * scale between 1 and 1.5 and shrinks the others back toward 1. Draw renders every item at its
 * scale, in the selected or unselected color. Items are added before the first Update or Draw
 * call.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace SyobonAction4
{
    public class Menu
    {
        /// <summary>
        /// Shared capacity: each menu gets its arrays of this size when it is built.
        /// </summary>
        static int maxItems = 20;
        int menuItemCount;
        int curMenuItem;
        string[] menuItems;
        Vector2[] pos;
        double[] scale;
        Color unselected;
        Color selected;
        SpriteFont font;
        bool curPulsingState;
        bool pulsing;

        public Menu(Color unselectedColor, Color selectedColor, SpriteFont font, bool pulsing = true)
        {
            this.font = font;
            menuItems = new string[maxItems];
            pos = new Vector2[maxItems];
            scale = new double[maxItems];
            unselected = unselectedColor;
            selected = selectedColor;
            menuItemCount = 0;
            curMenuItem = 0;
            this.pulsing = pulsing;
        }
        /// <summary>
        /// Items past the capacity are dropped without notice.
        /// </summary>
        public void AddMenuItem(string name, Vector2 p)
        {
            if (menuItemCount < maxItems)
            {
                menuItems[menuItemCount] = name;
                scale[menuItemCount] = 1.0;
                pos[menuItemCount++] = p;
            }
        }
        /// <summary>
        /// Resetting the pulse state makes the newly selected item grow from its current scale.
        /// </summary>
        public void SelectNext()
        {
            this.curPulsingState = false;
            if (curMenuItem < menuItemCount - 1)
            {
                curMenuItem++;
            }
            else curMenuItem = 0;
        }
        /// <summary>
        /// With no items, this sets the index to -1.
        /// </summary>
        public void SelectPrev()
        {
            this.curPulsingState = false;
            if (curMenuItem > 0)
            {
                curMenuItem--;
            }
            else curMenuItem = menuItemCount - 1;
        }
        
        public int GetSelectedNum()
        {
            return curMenuItem;
        }

        public string GetSelectedName()
        {
            return menuItems[curMenuItem];
        }

        /// <summary>
        /// Steps are 0.01 per frame for the selected item and 0.04 per frame for the others. The
        /// elapsed term adds only the whole-seconds part of the frame time, which is 0 for frames
        /// under a second. Example: from scale 1.0, the selected item takes about 50 frames to
        /// reach 1.5, then shrinks back to 1 at the same rate.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            for (int i = 0; i < menuItemCount; i++)
            {
                if (i == curMenuItem)
                {
                    if(this.pulsing)
                    {
                        if (scale[i] < 1.5 && !curPulsingState)
                        {
                            scale[i] += 0.01 + 1f * gameTime.ElapsedGameTime.Seconds;
                            if (scale[i] >= 1.5) curPulsingState = true;
                        }
                        else
                        {
                            if(curPulsingState) scale[i] -= 0.01 + 1f * gameTime.ElapsedGameTime.Seconds;
                            if (scale[i] <= 1) curPulsingState = false;
                        }
                    }
                }
                else if (scale[i] > 1.0 && (i != curMenuItem))
                    scale[i] -= (0.04 + 10f * gameTime.ElapsedGameTime.Seconds);
            }
        }

        /// <summary>
        /// If standalone is true, the method wraps drawing in its own Begin and End calls;
        /// otherwise the caller's batch must already be open.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, bool standalone)
        {
            if(standalone) spriteBatch.Begin();

            for (int i = 0; i < menuItemCount; i++)
            {
                if (i == curMenuItem)
                {
                    Vector2 pos = this.pos[i];
                    // Moves the text up and left by 11 times its scale as it grows; at scale 1.5
                    // the shift is 16.5 pixels on each axis.
                    pos.X -= (float)(22 * scale[i] / 2);
                    pos.Y -= (float)(22 * scale[i] / 2);

                    spriteBatch.DrawString(font, menuItems[i], pos, selected, 0, new Vector2(0,0), (float)scale[i], SpriteEffects.None, 0);
                }
                else
                {
                    Vector2 pos = this.pos[i];
                    pos.X -= (float)(22 * scale[i] / 2);
                    pos.Y -= (float)(22 * scale[i] / 2);

                    spriteBatch.DrawString(font, menuItems[i], pos, unselected, 0, new Vector2(0,0), (float)scale[i], SpriteEffects.None, 0);
                }
            }
            if(standalone) spriteBatch.End();
        }
    }
}
