/*
 * Creates windhole particles from a ParticleCreator bound to the given layer. Each particle gets a
 * centred 32x32 collision, three single-frame animations and a WindholeParticleMovement that
 * drifts and rotates it. Its life is set by frame counts rather than distance.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.Movements
{
    public class WindholeParticleController: SpriteAnimator
    {
        private SpriteList currentLayer;
        private ParticleCreator creator;

        public WindholeParticleController(SpriteHandler sprites, SpriteList currentLayer, int maxParticles, string texName, int width, int height, SortedList<string, Sprite> obstacleList):base(sprites)
        {
            this.currentLayer = currentLayer;
            creator = new ParticleCreator(sprites.level, texName, width, height);
            creator.Layer = currentLayer;
            creator.LoadTexture();

            active = true;
        }

        public TextureSprite CreateNewParticle(int x, int y, int animNum, float xSpeed, float ySpeed, int distance, float rotateSpeed)
        {
            var newParticle = creator.GetSprite();

            // Uses the same id prefix as WindParticleController, made unique by
            // GameInfo.UniqueSpriteId.
            newParticle.spriteID = "WindParticle" + GameInfo.UniqueSpriteId;
            newParticle.collisionDefinition = new Rectangle(-16, -16, 32, 32);
            newParticle.setOriginMiddle();
            newParticle.Active = false;
            newParticle.UpdateOffscreen = true;

            TextureSpriteAnimator curParticleAnim = new TextureSpriteAnimator(_spriteHandler, 3);
            for (int j = 0; j < 3; j++)
            {
                curParticleAnim.setAnimationDetails(j, 1, -1, 0, 0.15f, -1, "", 0, null);
            }
            curParticleAnim.active = true;

            // Position must be set before the movement is constructed, because its constructor
            // copies the sprite's X and Y as its starting point.
            newParticle.X = x;
            newParticle.Y = y;
            newParticle.Active = true;
            newParticle.Alpha = 1f;
            var newMovement = new WindholeParticleMovement(_spriteHandler, newParticle, xSpeed, ySpeed);
            newMovement.RotateSpeed = rotateSpeed;
            newParticle.AddAnimator(newMovement);
            // animNum chooses one of the three single-frame looks.
            curParticleAnim.setAnimation(animNum, true, 0);
            newParticle.AddAnimator(curParticleAnim);

            return newParticle;
        }
    }
}
