/*
 * Describes one level event: an EventAction triggered either by a named object or at a tile
 * position, with an optional required object and script event name. The Executed flag marks
 * whether the event has already run.
 */
using System;
using Microsoft.Xna.Framework;
using SimpleParticleEngine;
using System.ComponentModel;

namespace SyobonAction4
{
    public class EventVector
    {
        public String Object { get; set; }
        public int TileX { get; set; }
        public int TileY { get; set; }
        public string RequiresObject { get; set; }
        public EventAction EventAction { get; set; }
        public string ScriptEvent { get; set; }

        /// <summary>
        /// Browsable(false) keeps this runtime flag out of property-grid editors.
        /// </summary>
        [Browsable(false)]
        public bool Executed { get; set; }

        /// <summary>
        /// Leaves every property at its default, with Executed false.
        /// </summary>
        public EventVector()
        {

        }

        public EventVector(String obj, EventAction ea)
        {
            this.Object = obj;
            this.EventAction = ea;
            this.Executed = false;
        }

        public EventVector(int X, int Y, EventAction ea)
        {
            this.TileX = X;
            this.TileY = Y;
            this.EventAction = ea;
            this.Executed = false;
        }
    }
}
