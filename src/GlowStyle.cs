using System.Drawing;

namespace PRITAVIK.Gadget.Clock
{
    /// <summary>
    /// The glow around the glyphs: colour, blur radius and opacity in percent.
    /// </summary>
    public class GlowStyle
    {
        public Color Color { get; set; }
        public int Radius { get; set; }
        public int Opacity { get; set; }
    }
}
