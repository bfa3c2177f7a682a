/*
 * Extends ISerializable with two methods that finish writing to or reading from a stream, each
 * given a DeferredFormatter context.
 */
using System.Runtime.Serialization;
using System.IO;

namespace PRITAVIK.Gadget.Clock.Effects
{
    public interface IDeferredSerializable : ISerializable
    {
        void FinishSerialization(Stream output, DeferredFormatter context);
        void FinishDeserialization(Stream input, DeferredFormatter context);
    }
}
