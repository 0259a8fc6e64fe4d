/*
 * Builds a rotating cloud from four sprites: a top cloud on the layer named by args[0], and a
 * bottom cloud and two openings on the level's sprite layer. Only the top cloud's animator runs by
 * itself. Update cycles it through four animations and copies its animation and frame to the
 * bottom cloud and bottom opening, so all parts stay in step. Both openings are registered as NPCs
 * under fixed sprite IDs.
 */
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using static GamedevUtility.Utility;

namespace Owlboy.GameMovements.Movements
{
    public class CloudRotationController : SpriteAnimator
    {
        private readonly TextureSprite topCloud;
        private readonly TextureSprite bottomCloud;
        private readonly TextureSprite topOpening;
        private readonly TextureSprite bottomOpening;
        private readonly TextureSpriteAnimator animTop;
        private readonly TextureSpriteAnimator animBottom;
        private readonly TextureSpriteAnimator animOpenTop;
        private readonly TextureSpriteAnimator animOpenBottom;

        public CloudRotationController(Level level, TextureSprite self, string[] args)
            : base(level, self)
        {
            SpriteList layer = level.layerDictionary[args[0]];
            SpriteList spr = level.spriteLayer;

            // top cloud
            topCloud = new TextureSprite(_spriteHandler, "levels\\level1\\cloud_rotate", 500, 75);
            topCloud.setOriginMiddle();
            topCloud.SetOriginY(0);
            topCloud.X = self.X;
            topCloud.Y = 0;
            // All four animations get identical details; Update walks through indices 0 to 3.
            animTop = new TextureSpriteAnimator(level.sprites, 4);

            for (int i = 0; i < 4; i++)
            {
                animTop.setAnimationDetails(i, 2, 0, 0, 0.12f, -1, "", 0, null);
            }

            animTop.Loop = true;
            animTop.active = true;
            topCloud.AddAnimator(animTop);
            layer.AddSprite(topCloud);

            // bottom cloud
            bottomCloud = new TextureSprite(_spriteHandler, "levels\\level1\\cloud_rotate2", 500, 58);
            bottomCloud.setOriginMiddle();
            bottomCloud.SetOriginY(0);
            bottomCloud.X = self.X;
            // With origin Y at 0 on both clouds, setting Y to the top's height puts the bottom
            // cloud directly under the top one.
            bottomCloud.Y = topCloud.Height;
            animBottom = new TextureSpriteAnimator(level.sprites, 4);

            for (int i = 0; i < 4; i++)
            {
                // The timing differs from the top's, but animBottom is inactive and overwritten
                // from animTop each update, so it never advances by itself.
                animBottom.setAnimationDetails(i, 2, 0, 0, 99f, -1, "", 0, null);
            }

            animBottom.Loop = true;
            animBottom.active = false;
            bottomCloud.AddAnimator(animBottom);
            spr.AddSprite(bottomCloud);

            // top opening
            topOpening = new TextureSprite(_spriteHandler, "levels\\level1\\opening1", 199, 18);
            topOpening.setOriginMiddle();
            // An origin at the full height anchors the bottom edge, so this opening ends exactly
            // where the top cloud ends.
            topOpening.SetOriginY(topOpening.DestinationRect.Height);
            topOpening.X = self.X;
            topOpening.Y = topCloud.Height;
            topOpening.Visible = false;
            animOpenTop = new TextureSpriteAnimator(level.sprites, 1);
            animOpenTop.setAnimationDetails(0, 4, -1, 0, 0.12f, -1, "", 0, null);
            animOpenTop.Loop = true;
            topOpening.AddAnimator(animOpenTop);
            spr.AddSprite(topOpening);
            topOpening.spriteID = "opening_top";
            level.AddToNpcList(topOpening);

            // bottom opening
            bottomOpening = new TextureSprite(_spriteHandler, "levels\\level1\\opening3", 199, 36);
            bottomOpening.setOriginMiddle();
            bottomOpening.SetOriginY(0);
            bottomOpening.X = self.X;
            // Raised 16 pixels so it overlaps the top cloud's lower edge.
            bottomOpening.Y = topCloud.Height - 16;
            animOpenBottom = new TextureSpriteAnimator(level.sprites, 1);
            animOpenBottom.setAnimationDetails(0, 4, -1, 0, 0.12f, -1, "", 0, null);
            animOpenBottom.active = false;
            animOpenBottom.Loop = true;
            animOpenBottom.CurrentFrame = 2;
            bottomOpening.AddAnimator(animOpenBottom);
            spr.AddSprite(bottomOpening);
            bottomOpening.spriteID = "opening_bottom";
            level.AddToNpcList(bottomOpening);

            active = true;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (active)
            {
                // Z orders are reassigned on every update. The top parts get int.MaxValue and
                // int.MaxValue - 20; the bottom parts get int.MinValue + 20 and int.MinValue.
                topOpening.zOrder = 2147483647;
                topCloud.zOrder = 2147483627;
                bottomOpening.zOrder = -2147483628;
                bottomCloud.zOrder = -2147483648;

                if (animTop.AnimationFinished)
                {
                    // Advances to the next animation only after the current one finishes, wrapping
                    // 3 back to 0.
                    animTop.setAnimation((animTop.CurrentAnimation + 1) % 4);
                }

                animBottom.setAnimation(animTop.CurrentAnimation);
                animBottom.CurrentFrame = animTop.CurrentFrame;

                // Animations 2 and 3 reuse the opening frames of 0 and 1. For example, animation 3
                // frame 1 gives (3 - 2) * 2 + 1 = 3, the same as animation 1 frame 1.
                if (animTop.CurrentAnimation >= 2)
                {
                    animOpenBottom.CurrentFrame = (animTop.CurrentAnimation - 2) * 2 + animTop.CurrentFrame;
                }
                else
                {
                    animOpenBottom.CurrentFrame = animTop.CurrentAnimation * 2 + animTop.CurrentFrame;
                }
            }
        }
    }
}
