using System;
using Microsoft.Xna.Framework;

namespace SyobonAction4
{
    public static class Accelerometer
    {
        private static bool isInitialized;

        private static bool isActive;

        public static void Initialize()
        {
            Accelerometer.isInitialized = true;
        }

        public static AccelerometerState GetState()
        {
            if (!Accelerometer.isInitialized)
            {
                // Enforces the call order, so Initialize must run before GetState.
                throw new InvalidOperationException("You must Initialize before you can call GetState");
            }
            return new AccelerometerState(default(Vector3), Accelerometer.isActive);
        }
    }
}
