using System.Drawing;

namespace PRITAVIK.Gadget.Clock
{
    /// <summary>
    /// The drop shadow under the glyphs: colour, blur radius, opacity in percent and offset.
    /// </summary>
    public class ShadowStyle
    {
        public Color Color { get; set; }
        public int Radius { get; set; }
        public int Opacity { get; set; }
        public int DeltaX { get; set; }
        public int DeltaY { get; set; }
    }
}
