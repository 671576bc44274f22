using System;
using System.Collections;
using System.Text;
using Zaltara.Client.Entities.Data;

namespace Zaltara.Client.Serialization
{
    /// <summary>
    /// Text helpers for the object and array dumps. A flat dump is "{(type) key: value;...}", and
    /// PrettyPrintDump breaks it into indented lines at the three tokens.
    /// </summary>
    internal static class DefaultObjectDumpFormatter
    {
        public static readonly char TOKEN_INDENT_OPEN = '{';
        public static readonly char TOKEN_INDENT_CLOSE = '}';
        public static readonly char TOKEN_DIVIDER = ';';

        private static readonly int HEX_BYTES_PER_LINE = 16;

        /// <summary>
        /// Nested objects and arrays give their flat dump, byte arrays their length, other
        /// collections their elements in brackets.
        /// </summary>
        public static string FormattedValue(SOLLAVODataWrapper wrapper)
        {
            switch ((SOLLAVODataType) wrapper.Type)
            {
                case SOLLAVODataType.NULL:
                    return "NULL";

                case SOLLAVODataType.SOLLAVO_OBJECT:
                    return ((ISFSObject) wrapper.Data).GetDump(false);

                case SOLLAVODataType.SOLLAVO_ARRAY:
                    return ((ISFSArray) wrapper.Data).GetDump(false);

                case SOLLAVODataType.BYTE_ARRAY:
                    return "Byte[" + ((byte[]) wrapper.Data).Length + "]";
            }

            if (wrapper.Data is ICollection collection)
            {
                StringBuilder sb = new StringBuilder("[");

                foreach (object item in collection)
                {
                    if (sb.Length > 1) sb.Append(", ");
                    sb.Append(item);
                }

                return sb.Append(']').ToString();
            }

            return wrapper.Data.ToString();
        }

        /// <summary>
        /// Puts each open token, divider and close token on a line break and indents the content
        /// between an open and its close token by one tab.
        /// </summary>
        public static string PrettyPrintDump(string rawDump)
        {
            StringBuilder sb = new StringBuilder();
            int indent = 0;

            foreach (char ch in rawDump)
            {
                if (ch == TOKEN_INDENT_OPEN)
                {
                    indent++;
                    sb.Append('\n').Append('\t', indent - 1).Append(ch).Append('\n').Append('\t', indent);
                }
                else if (ch == TOKEN_INDENT_CLOSE)
                {
                    indent = Math.Max(0, indent - 1);
                    sb.Append('\n').Append('\t', indent).Append(ch);
                }
                else if (ch == TOKEN_DIVIDER)
                {
                    sb.Append('\n').Append('\t', indent);
                }
                else
                {
                    sb.Append(ch);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Sixteen bytes per line: hex pairs, then the printable ASCII characters ('.' for others).
        /// </summary>
        public static string HexDump(byte[] buffer)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Binary size: ").Append(buffer.Length).Append('\n');

            for (int pos = 0; pos < buffer.Length; pos += HEX_BYTES_PER_LINE)
            {
                int count = Math.Min(HEX_BYTES_PER_LINE, buffer.Length - pos);
                StringBuilder chars = new StringBuilder();

                for (int i = 0; i < HEX_BYTES_PER_LINE; i++)
                {
                    if (i < count)
                    {
                        byte b = buffer[pos + i];
                        sb.Append(b.ToString("X2")).Append(' ');
                        chars.Append(b >= 33 && b <= 126 ? (char) b : '.');
                    }
                    else
                    {
                        sb.Append("   ");
                    }
                }

                sb.Append("    ").Append(chars).Append('\n');
            }

            return sb.ToString();
        }
    }
}
