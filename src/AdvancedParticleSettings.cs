/*
 * Holds the settings of one advanced particle effect. The constructor presets a continuous smoke
 * effect with 9 effects, a period of 0.5 and the smoke sprite, starting with the level.
 */
using System;
using Microsoft.Xna.Framework;
using SimpleParticleEngine;
using AdvancedParticleEngine;

namespace SyobonAction4
{
    public class AdvancedParticleSettings
    {
        public string Name { get; set; }
        public string Texture { get; set; }
        public AdvancedParticleEngine.ParticleType ParticleType { get; set; }
        public int NumberEffects { get; set; }
        public bool IsContinous { get; set; }
        public double Period { get; set; }
        public double Scale { get; set; }
        public ParticleEmitterPosition EmitterPosition { get; set; }
        public string Object { get; set; }
        public bool StartsWithLevel { get; set; }

        /// <summary>
        /// Scale stays 0, and Name and Object stay null, until a caller sets them.
        /// </summary>
        public AdvancedParticleSettings()
        {
            ParticleType = AdvancedParticleEngine.ParticleType.Smoke;
            IsContinous = true;
            NumberEffects = 9;
            Period = 0.5;
            StartsWithLevel = true;
            Texture = "Sprites/smoke";
        }
    }
}
