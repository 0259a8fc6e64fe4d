/*
 * Moves its sprite back and forth around its starting point by accelerating toward xOrg/yOrg every
 * frame, with no speed cap until slowedDown is set. Once slowedDown is set, the pull drops to
 * 0.025 per frame and speeds are clamped to ±1 horizontally and ±0.5 vertically. In that mode the
 * camera is handed once to an invisible helper sprite, the first time the face moves right while
 * past x = 400 or left while before it. The helper sits at the starting x and is moved to the
 * face's current height at handoff.
 */
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class AsioFaceMovement : SpriteAnimator
    {
        /// <summary>
        /// Positions are kept as floats so sub-pixel speeds add up over frames; parent only
        /// receives the truncated integers.
        /// </summary>
        private float xPos, yPos;
        private float xOrg, yOrg;
        private float vspeed, hspeed;
        public bool slowedDown;
        public bool cameraGivenAway;

        private TextureSprite invisibleCenterSprite;
        public AsioFaceMovement(SpriteHandler sprHandler, TextureSprite self) : base(sprHandler)
        {
            xPos = self.X;
            yPos = self.Y;

            xOrg = self.X;
            yOrg = self.Y;

            vspeed = 1f;
            hspeed = 2f;

            // A hidden 32x32 sprite at the start position, on the level's sprite layer, used only
            // as a camera target.
            invisibleCenterSprite = new TextureSprite(sprHandler, "sprite", 32, 32);
            invisibleCenterSprite.SpriteRenderer.loadTexture();
            invisibleCenterSprite.Visible = false;
            invisibleCenterSprite.X = self.X;
            invisibleCenterSprite.Y = self.Y;
            level.spriteLayer.AddSprite(invisibleCenterSprite);
        }

        public override void Update(Sprite parent)
        {

            if (slowedDown)
            {
                if (xPos > xOrg)
                {
                    hspeed -= 0.025f;
                    if (hspeed < -1.0f)
                        hspeed = -1.0f;

                }
                else
                {
                    hspeed += 0.025f;
                    if (hspeed > 1.0f)
                        hspeed = 1.0f;
                }

                if(cameraGivenAway == false)
                {
                     if (hspeed > 0f && xPos > 400f)
                    {
                        invisibleCenterSprite.Y = parent.Y;
                        level.cam.setTarget(invisibleCenterSprite);
                        // cameraGivenAway stops further handoffs once one has happened.
                        cameraGivenAway = true;
                    }
                    if (hspeed < 0f && xPos < 400f)
                    {
                        invisibleCenterSprite.Y = parent.Y;
                        level.cam.setTarget(invisibleCenterSprite);
                        cameraGivenAway = true;
                    }
                }
                

                if (yPos > yOrg)
                {
                    vspeed -= 0.025f;
                    if (vspeed < -0.5f)
                        vspeed = -0.5f;
                }
                else
                {
                    vspeed += 0.025f;
                    if (vspeed > 0.5f)
                        vspeed = 0.5f;
                }
            }
            else
            {
                // A pull of 0.05 per frame toward the origin with no clamp, so the sprite keeps
                // swinging past its start instead of settling.
                if (xPos > xOrg)
                {
                    hspeed -= 0.05f;

                }
                else
                {
                    hspeed += 0.05f;
                }

                if (yPos > yOrg)
                {
                    vspeed -= 0.05f;
                }
                else
                {
                    vspeed += 0.05f;
                }
            }
            xPos += hspeed;
            yPos += vspeed;

            parent.X = (int)xPos;
            parent.Y = (int)yPos;
        }
    }
}
