/*
 * Builds a TextureSprite from a content-pipeline binary stream. ReadContent reads width, height,
 * an animation count, that many five-integer animation records and then a raw texture, and returns
 * them as a TextureInfo. ConstructSprite then sizes the sprite to the stored width and height and
 * defines one animation per record, in record order. The stream carries no field tags, so the read
 * order must match the order in which the data was written.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy
{
    public class SpriteReader : ContentTypeReader<TextureSprite>
    {
        protected override TextureSprite Read(ContentReader input, TextureSprite existingInstance)
        {
            var info = ReadContent(input);
            return ConstructSprite(info);

        }

        private TextureSprite ConstructSprite(TextureInfo info)
        {
            // The sprite is bound to the sprite collection of TextureHandler._level, so that level
            // must be set before content loads.
            var texSprite = new TextureSprite(TextureHandler._level.sprites, info.texture)
            {
                Width = info.width,
                Height = info.height,
            };

            texSprite.SetDestinationRectBounds(info.width, info.height);
            texSprite.SetSourceRect(0, 0, info.width, info.height);
            // The loop below defines one animation per entry of anims, an array created with
            // exactly numberOfAnims slots.
            texSprite.CreateAnimations(TextureHandler._level, info.numberOfAnims, active: true, spriteHandler: null);
            foreach(var anim in info.anims)
            {
                int frames = anim.frames;
                int repeatFrame = anim.repeatFrame;
                int repeatTimes = anim.repeatTimes;
                float speed = anim.speed;
                int goToIfFinish = anim.goToNextAnim;
                // DefineAnimation takes repeatTimes before repeatFrame, the reverse of the order
                // used in AnimInfo.
                texSprite.DefineAnimation(frames, repeatTimes, repeatFrame, speed, goToIfFinish);
            }
            
            return texSprite;
        }

        private struct AnimInfo
        {
            public int frames;
            public int repeatFrame;
            public int repeatTimes;
            public float speed;
            public int goToNextAnim;

            public AnimInfo(int frames, int repeatFrame, int repeatTimes, float speed, int goToNextAnim)
            {
                this.frames      = frames;
                this.repeatFrame = repeatFrame;
                this.repeatTimes = repeatTimes;
                this.speed       = speed;
                this.goToNextAnim = goToNextAnim;
            }
        }

        private struct TextureInfo
        {
            public int width;
            public int height;
            public AnimInfo[] anims;
            public int numberOfAnims;

            public Texture2D texture;
        }

        private TextureInfo ReadContent(ContentReader input)
        {
            TextureInfo spriteInfo;

            spriteInfo.width = input.ReadInt32();
            spriteInfo.height = input.ReadInt32();
            // A count of zero gives an empty array and no animations, while a negative count makes
            // the array allocation throw.
            spriteInfo.numberOfAnims = input.ReadInt32();

            spriteInfo.anims = new AnimInfo[spriteInfo.numberOfAnims];

            for (int i = 0; i < spriteInfo.numberOfAnims; i++)
            {
                int numFrames = input.ReadInt32();
                int repeatFrame = input.ReadInt32();
                int repeatTimes = input.ReadInt32();
                // The speed is stored in thousandths, so a stored 250 becomes 0.25f.
                int speed = input.ReadInt32();
                int goToIfFinish = input.ReadInt32();
                AnimInfo animInfo = new AnimInfo(numFrames, repeatFrame, repeatTimes, (speed)/1000f, goToIfFinish);
                spriteInfo.anims[i] = animInfo;
            }
            // The texture follows the last animation record.
            spriteInfo.texture = input.ReadRawObject<Texture2D>();

            return spriteInfo;
        }
    }
}
