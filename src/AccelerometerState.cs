/*
 * Holds one accelerometer sample as an immutable value: the acceleration vector and whether the
 * sensor was active, both set only through the constructor.
 */
using Microsoft.Xna.Framework;

namespace SyobonAction4
{
    /// <summary>
    /// One reading of the accelerometer.
    /// </summary>
    public struct AccelerometerState
    {
        public Vector3 Acceleration { get; private set; }
        public bool IsActive { get; private set; }

        public AccelerometerState(Vector3 acceleration, bool isActive)
            : this()
        {
            Acceleration = acceleration;
            IsActive = isActive;
        }
    }
}
