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
            // A reused instance is filled with the string read from the stream and returned.
            if (existingInstance != null)
            {
                existingInstance.text = input.ReadString();
                return existingInstance;
            }

            return new ContentString(input.ReadString());
        }
    }
}
