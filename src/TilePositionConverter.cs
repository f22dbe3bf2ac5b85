/*
 * Supplies the one-line text a property grid shows for a collapsed TilePosition; every other
 * conversion falls through to ExpandableObjectConverter, which also lists the position's own
 * properties for expanding.
 */
using System;
using System.ComponentModel;

namespace SyobonAction4 {
    /// <summary>
    /// Lets a property grid show a TilePosition as an expandable entry.
    /// </summary>
    public class TilePositionConverter : ExpandableObjectConverter {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
            if (destinationType == typeof(TilePosition)) {
                return true;
            }

            return base.CanConvertTo(context, destinationType);
        }
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType) {
            if (destinationType == typeof(string) && value is TilePosition) {
                var t = (TilePosition)value;

                // Writes both coordinates as text, so X=3 and Y=5 give "X:3, Y: 5".
                return "X:" + Convert.ToString(t.X) + ", Y: " + Convert.ToString(t.Y);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
