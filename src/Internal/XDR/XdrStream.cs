using System.IO;
using System.Text;

namespace CaldaNix.Internal.XDR
{
    /// <summary>
    /// Writes or reads XDR fields, whichever side it was made for, so one list of fields serves
    /// both. Ints and longs are big-endian; a string is its byte length and its UTF-8 bytes,
    /// padded with zeros to a multiple of four. A null string goes out empty.
    /// </summary>
    internal class XdrStream
    {
        private readonly BinaryWriter writer;
        private readonly BinaryReader reader;

        public XdrStream(BinaryWriter writer)
        {
            this.writer = writer;
        }

        public XdrStream(BinaryReader reader)
        {
            this.reader = reader;
        }

        public void Int(ref int value)
        {
            long wide = value;
            Number(ref wide, 4);
            value = (int)wide;
        }

        public void Long(ref long value)
        {
            Number(ref value, 8);
        }

        public void Text(ref string value)
        {
            if (writer != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(value ?? "");
                int length = bytes.Length;
                Int(ref length);
                writer.Write(bytes);
                writer.Write(new byte[Padding(length)]);
            }
            else
            {
                int length = 0;
                Int(ref length);
                value = Encoding.UTF8.GetString(reader.ReadBytes(length));
                reader.ReadBytes(Padding(length));
            }
        }

        public void Part(XdrPart part)
        {
            part.Fields(this);
        }

        private void Number(ref long value, int size)
        {
            if (writer != null)
            {
                for (int shift = (size - 1) * 8; shift >= 0; shift -= 8)
                    writer.Write((byte)(value >> shift));
            }
            else
            {
                value = 0;
                for (int i = 0; i < size; i++)
                    value = (value << 8) | reader.ReadByte();
            }
        }

        private static int Padding(int length)
        {
            return (4 - length % 4) % 4;
        }
    }

    /// <summary>
    /// A part of a message, with the one list of its fields.
    /// </summary>
    internal abstract class XdrPart
    {
        protected internal abstract void Fields(XdrStream stream);
    }

    /// <summary>
    /// A whole message. It goes out with its kind first, which tells a reader what follows.
    /// </summary>
    internal abstract class XdrMessage : XdrPart, IMessage
    {
        public abstract int Kind { get; }

        public void Save(BinaryWriter writer)
        {
            KindAndFields(new XdrStream(writer));
        }

        public void Load(BinaryReader reader)
        {
            KindAndFields(new XdrStream(reader));
        }

        private void KindAndFields(XdrStream stream)
        {
            int kind = Kind;
            stream.Int(ref kind);
            Fields(stream);
        }
    }
}
