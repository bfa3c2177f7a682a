using System.Drawing;

namespace PRITAVIK.Gadget.Clock
{
    /// <summary>
    /// How the glyphs themselves are drawn: font, fill, outline, opacity in percent and blur
    /// radius.
    /// </summary>
    public class FontStyle
    {
        public FontFamily FontFamily { get; set; }
        public float FontSize { get; set; }
        public Color FillColor { get; set; }
        public Color EdgeColor { get; set; }
        public float EdgeWidth { get; set; }
        public int Opacity { get; set; }
        public int Blur { get; set; }
    }
}
