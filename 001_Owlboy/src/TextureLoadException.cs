/*
 * Exception tagged with a Type reason; ToString always prefixes the base text with a
 * checksum-mismatch line, whatever the type.
 */
using System;

namespace Owlboy
{
    public class TextureLoadException : Exception
    {
        public enum Type
        {
            ChecksumMismatch
        }

        public Type type;

        public TextureLoadException(Type type)
        {
            this.type = type;
        }

        public override string ToString()
        {
            return "Checksum mismatch." + "\n" + base.ToString();
        }
    }
}
