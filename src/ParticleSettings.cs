/*
 * Holds the editable settings of a simple particle effect, plus a tile coordinate type. The
 * attributes tell a property-grid designer how to convert TilePosition and how to edit the texture
 * list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.ComponentModel;
using SimpleParticleEngine;

namespace SyobonAction4
{
    /// <summary>
    /// Designers use the named converter to turn the position to and from text.
    /// </summary>
    [TypeConverter(typeof(TilePositionConverter))]
    [Description("")]
    public class TilePosition
    {
        public int X { get; set; }
        public int Y { get; set; }

        public TilePosition()
        {
            X = 0;
            Y = 0;
        }
    }

    public class ParticleSettings
    {
        public string Name { get; set; }

        /// <summary>
        /// This editor lets a designer edit Textures as a list of strings.
        /// </summary>
        [Editor("System.Windows.Forms.Design.StringCollectionEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a",
            "System.Drawing.Design.UITypeEditor, System.Drawing, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        public List<string> Textures { get; set; }
        public ParticleType ParticleType { get; set; }
        public bool ChangingColor { get; set; }
        public int NumberParticles { get; set; }
        public int IncreaseParticles { get; set; }
        public int TTL { get; set; }
        public ParticleEmitterPosition EmitterPosition { get; set; }
        public string Object { get; set; }
        public bool StartsWithLevel { get; set; }

        /// <summary>
        /// Defaults give rain with 50 particles, an increase of 10 and a TTL of 20. Textures starts
        /// as an empty list rather than null, while ChangingColor and StartsWithLevel stay false.
        /// </summary>
        public ParticleSettings()
        {
            Textures = new List<string>();
            ParticleType = ParticleType.Rain;
            TTL = 20;
            NumberParticles = 50;
            IncreaseParticles = 10;

        }
    }
}
