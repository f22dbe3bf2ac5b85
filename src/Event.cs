/*
 * Holds a named activation area and a list of event vectors. Both constructors start the vector
 * list empty, so callers can add to it right away.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace SyobonAction4 {
    public class Event {
        public string Name { get; set; }
        public ActivationArea ActivationArea { get; set; }
        public List<EventVector> EventVectors { get; set; }

        public Event(string name) {
            this.Name = name;
            this.EventVectors = new List<EventVector>();
        }

        public Event() {
            this.EventVectors = new List<EventVector>();
        }
    }
}
