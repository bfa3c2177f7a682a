namespace PRITAVIK.Gadget.Clock
{
    /// <summary>
    /// Corrections to a computed image cell: extra width and height, and a shift of the glyph
    /// centre.
    /// </summary>
    public class Revise
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public int OffsetX { get; set; }
        public int OffsetY { get; set; }
    }
}
