// Stand-in for SQL Server: reads the values a client sends and writes the tokens it answers with,
// in the TDS 7.4 layout.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SqlServer
{
    /// <summary>
    /// TokenWriter appends TDS tokens, with strings in UTF-16, to an in-memory buffer that the
    /// server sends whole. PayloadReader walks a request payload from a given offset. Its Parameter
    /// method decodes one RPC parameter and throws NotSupportedException for any type other than
    /// intn and the four character types. Integers come back as long and character values as
    /// strings, with null where the length marks a null.
    /// </summary>
    internal sealed class TokenWriter
    {
        // SQL_Latin1_General_CP1_CI_AS: the collation every character column and parameter carries.
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private const ushort NVarCharBytes = 8000;

        private readonly MemoryStream _buffer = new MemoryStream();
        private readonly BinaryWriter _writer;

        public TokenWriter() => _writer = new BinaryWriter(_buffer, Encoding.Unicode);

        public byte[] ToArray() => _buffer.ToArray();

        public void WritePreLoginResponse()
        {
            // Options VERSION, ENCRYPTION (not supported), INSTOPT and MARS, each pointing at its data.
            _writer.Write(new byte[]
            {
                0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x04, 0, 29, 0, 1, 0xFF,
                16, 0, 0, 0, 0, 0, 0x02, 0x00, 0x00
            });
        }

        public void WriteLoginResponse()
        {
            WriteEnvChange(1, UsVarChar("master"));
            WriteEnvChange(7, Prefixed(Collation));
            var program = "SQL Server stand-in";
            _writer.Write((byte) 0xAD);
            _writer.Write((ushort) (1 + 4 + 1 + program.Length * 2 + 4));
            _writer.Write((byte) 1);
            _writer.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            WriteBVarChar(program);
            _writer.Write(new byte[] { 16, 0, 0, 0 });
            WriteDone(0xFD, 0, 0);
        }

        public void WriteColumns(IReadOnlyList<string> names)
        {
            _writer.Write((byte) 0x81);
            _writer.Write((ushort) names.Count);
            foreach (var name in names)
            {
                _writer.Write(0u); // user type
                _writer.Write((ushort) 0x0001); // nullable
                _writer.Write((byte) 0xE7); // nvarchar
                _writer.Write(NVarCharBytes);
                _writer.Write(Collation);
                WriteBVarChar(name);
            }
        }

        public void WriteRow(IEnumerable<string> values)
        {
            _writer.Write((byte) 0xD1);
            foreach (var value in values)
            {
                if (value == null)
                {
                    _writer.Write((ushort) 0xFFFF);
                    continue;
                }
                // Values longer than 4000 characters are cut to 4000 to fit the declared column
                // size, whereas SQL Server returns such values whole.
                var bytes = Encoding.Unicode.GetBytes(value.Length > NVarCharBytes / 2 ? value.Substring(0, NVarCharBytes / 2) : value);
                _writer.Write((ushort) bytes.Length);
                _writer.Write(bytes);
            }
        }

        public void WriteError(string message)
        {
            var server = "stand-in";
            _writer.Write((byte) 0xAA);
            _writer.Write((ushort) (4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4));
            _writer.Write(50000); // number
            _writer.Write((byte) 1); // state
            _writer.Write((byte) 16); // class: an error the client raises
            _writer.Write((ushort) message.Length);
            _writer.Write(Encoding.Unicode.GetBytes(message));
            WriteBVarChar(server);
            WriteBVarChar(string.Empty);
            _writer.Write(1); // line
        }

        public void WriteReturnStatus(int status)
        {
            _writer.Write((byte) 0x79);
            _writer.Write(status);
        }

        public void WriteDone(byte token, ushort status, long rowCount)
        {
            _writer.Write(token);
            _writer.Write(status);
            _writer.Write((ushort) 0);
            _writer.Write(rowCount);
        }

        private void WriteEnvChange(byte type, byte[] newValue)
        {
            _writer.Write((byte) 0xE3);
            _writer.Write((ushort) (1 + newValue.Length + 1));
            _writer.Write(type);
            _writer.Write(newValue);
            _writer.Write((byte) 0); // no old value
        }

        private void WriteBVarChar(string text)
        {
            _writer.Write((byte) text.Length);
            _writer.Write(Encoding.Unicode.GetBytes(text));
        }

        private static byte[] UsVarChar(string text) => Prefixed(Encoding.Unicode.GetBytes(text), (byte) text.Length);

        private static byte[] Prefixed(byte[] bytes) => Prefixed(bytes, (byte) bytes.Length);

        private static byte[] Prefixed(byte[] bytes, byte length)
        {
            var result = new byte[bytes.Length + 1];
            result[0] = length;
            bytes.CopyTo(result, 1);
            return result;
        }
    }

    internal sealed class PayloadReader
    {
        private readonly byte[] _payload;
        private int _position;

        public PayloadReader(byte[] payload, int position)
        {
            _payload = payload;
            _position = position;
        }

        public bool AtEnd => _position >= _payload.Length;

        public byte Peek() => _payload[_position];

        public byte Byte() => _payload[_position++];

        public ushort UInt16()
        {
            _position += 2;
            return BitConverter.ToUInt16(_payload, _position - 2);
        }

        public string Unicode(int characters) => Encoding.Unicode.GetString(Bytes(characters * 2));

        /// <summary>One RPC parameter: its name, status, type and value; strings and integers only.</summary>
        public (string Name, object Value) Parameter()
        {
            var name = Unicode(Byte());
            Byte(); // status flags
            var type = Byte();
            switch (type)
            {
                case 0x26: // intn
                {
                    Byte();
                    var length = Byte();
                    var bytes = Bytes(length);
                    object value = length switch
                    {
                        0 => null,
                        1 => (long) bytes[0],
                        2 => (long) BitConverter.ToInt16(bytes, 0),
                        4 => (long) BitConverter.ToInt32(bytes, 0),
                        _ => BitConverter.ToInt64(bytes, 0)
                    };
                    return (name, value);
                }
                case 0xE7: // nvarchar
                case 0xEF: // nchar
                case 0xA7: // varchar
                case 0xAF: // char
                {
                    var maxLength = UInt16();
                    Bytes(5); // collation
                    var bytes = maxLength == 0xFFFF ? PartiallyLengthPrefixed() : LengthPrefixed();
                    var encoding = type == 0xE7 || type == 0xEF ? Encoding.Unicode : Encoding.Latin1;
                    return (name, bytes == null ? null : encoding.GetString(bytes));
                }
                default:
                    throw new NotSupportedException($"The parameter type 0x{type:X2} is not served");
            }
        }

        private byte[] LengthPrefixed()
        {
            var length = UInt16();
            return length == 0xFFFF ? null : Bytes(length);
        }

        private byte[] PartiallyLengthPrefixed()
        {
            var total = BitConverter.ToUInt64(Bytes(8), 0);
            if (total == ulong.MaxValue) return null;
            var data = new MemoryStream();
            for (var chunk = BitConverter.ToInt32(Bytes(4), 0); chunk > 0; chunk = BitConverter.ToInt32(Bytes(4), 0))
                data.Write(Bytes(chunk), 0, chunk);
            return data.ToArray();
        }

        private byte[] Bytes(int count)
        {
            var bytes = new byte[count];
            Array.Copy(_payload, _position, bytes, 0, count);
            _position += count;
            return bytes;
        }
    }
}
