/*
 * Reports whether any touch in the collection is newly pressed or moving. Released or invalid
 * touches don't count, and an empty collection gives false.
 */
using Microsoft.Xna.Framework.Input.Touch;

namespace SyobonAction4 {
    public static class TouchCollectionExtensions {
        public static bool AnyTouch(this TouchCollection touchState) {
            foreach (TouchLocation location in touchState) {
                if (location.State == TouchLocationState.Pressed || location.State == TouchLocationState.Moved) {
                    return true;
                }
            }
            return false;
        }
    }
}
