namespace PRITAVIK.Gadget.Clock.Effects
{
    /// <summary>
    /// The context handed to the stream-based finishing steps of IDeferredSerializable.
    /// </summary>
    public class DeferredFormatter
    {
    }
}
