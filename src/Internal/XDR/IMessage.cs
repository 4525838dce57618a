using System.IO;

namespace CaldaNix.Internal.XDR
{
    /// <summary>
    /// A message that goes over the wire in XDR form.
    /// </summary>
    internal interface IMessage
    {
        void Save(BinaryWriter writer);

        void Load(BinaryReader reader);
    }
}
