using System.Drawing;

namespace PRITAVIK.Gadget.Clock
{
    /// <summary>
    /// The backdrop digits of bg-a.png and bg-b.png: set type, outline colour, outline width,
    /// opacity in percent and blur radius.
    /// </summary>
    public class ShadingStyle
    {
        public int Type { get; set; }
        public Color Color { get; set; }
        public int Radius { get; set; }
        public int Opacity { get; set; }
        public int Blur { get; set; }
    }
}
