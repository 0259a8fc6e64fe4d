using Microsoft.Xna.Framework.Content;

namespace Owlboy
{
    public class ContentString
    {
        public string text;

        public ContentString(string text)
        {
            this.text = text;
        }
    }

    public class GameMapReader : ContentTypeReader<ContentString>
    {
        protected override ContentString Read(ContentReader input, ContentString existingInstance)
        {
            // A reused instance is returned without reading the string, so the reader's stream
            // position does not move past it.
            if (existingInstance != null)
                return existingInstance;

            return new ContentString(input.ReadString());
        }
    }
}
