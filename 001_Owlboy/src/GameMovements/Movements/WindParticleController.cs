/*
 * Creates wind particles from a ParticleCreator that is bound to the given layer and loads its
 * texture once. CreateNewParticle takes a sprite from the creator, gives it an id, a centred 32x32
 * collision and three single-frame animations. It then attaches a WindParticleMovement that flies
 * it at the given speed until it has covered the given distance, fades it and destroys it.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.Movements
{
    public class WindParticleController: SpriteAnimator
    {
        private SpriteList currentLayer;
        private ParticleCreator creator;

        public WindParticleController(SpriteHandler sprites, SpriteList currentLayer, int maxParticles, string texName, int width, int height, SortedList<string, Sprite> obstacleList):base(sprites)
        {
            this.currentLayer = currentLayer;
            creator = new ParticleCreator(sprites.level, texName, width, height);
            creator.Layer = currentLayer;
            creator.LoadTexture();

            active = true;
        }

        public TextureSprite CreateNewParticle(int x, int y, int animNum, float xSpeed, float ySpeed, int distance)
        {
            var newParticle = creator.GetSprite();

            // The counter suffix from GameInfo.UniqueSpriteId makes each particle's id distinct.
            newParticle.spriteID = "WindParticle" + GameInfo.UniqueSpriteId;
            newParticle.collisionDefinition = new Rectangle(-16, -16, 32, 32);
            newParticle.setOriginMiddle();
            newParticle.Active = false;
            newParticle.UpdateOffscreen = true;

            TextureSpriteAnimator curParticleAnim = new TextureSpriteAnimator(_spriteHandler, 3);
            for (int j = 0; j < 3; j++)
            {
                // Each of the three animations has one frame, so animNum only chooses which look
                // the particle has.
                curParticleAnim.setAnimationDetails(j, 1, -1, 0, 0.15f, -1, "", 0, null);
            }
            curParticleAnim.active = true;

            newParticle.X = x;
            newParticle.Y = y;
            newParticle.Active = true;
            newParticle.Alpha = 1f;
            var newMovement = new WindParticleMovement(_spriteHandler, level.obstacleList, 0, 0);
            // With this set, the movement destroys the sprite after fading out instead of only
            // raising its Destroyed flag.
            newMovement.DeleteWhenDone = true;
            newParticle.AddAnimator(newMovement);
            newMovement.MaxDistance = distance;
            // Must follow the MaxDistance assignment and the X/Y setup: it seeds the movement's
            // float position from x and y and zeroes the distance travelled.
            newMovement.Reset(xSpeed, ySpeed, x, y);
            curParticleAnim.setAnimation(animNum, true, 0);
            newParticle.AddAnimator(curParticleAnim);

            return newParticle;
        }
    }
}
