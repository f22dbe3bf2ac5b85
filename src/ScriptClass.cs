/*
 * Abstract base for scripts, which receive a Level through Initalize and advance through Update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SyobonAction4 {
    public abstract class ScriptClass {
        public abstract void Update(GameTime gameTime);
        public abstract void Initalize(Level lvl);
    }
}
