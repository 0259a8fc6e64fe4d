/*
 * Each update adds two stalagmite particles to the level's sprite layer at fixed level coordinates
 * and counts numberOfDebris down by one. After 120 updates, and 240 particles, the parent sprite
 * is destroyed. Each particle shows a random frame with a random angle and spin, falls with
 * gravity, and removes itself through FadeOutAndDestroy.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// Spawns two falling stalagmite particles per update until its debris count runs out,
    /// then destroys its parent.
    /// </summary>
    public class GuardianDebrisSpawner : SpriteAnimator
    {
        private int numberOfDebris = 120;

        public GuardianDebrisSpawner(SpriteHandler spriteHandler)
            : base(spriteHandler)
        {
            active = false;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            CreateCrumbleEffect(parent);
            CreateCrumbleEffect(parent);
            numberOfDebris--;
            if (numberOfDebris <= 0)
            {
                parent.destroy();
            }
        }


        void CreateCrumbleEffect(Sprite p)
        {
            var part = new TextureSprite(_spriteHandler, "levels\\dungeon2\\sprStalagmiteParticle_13x10_strip4", 13, 10);
            ((TextureSpriteRenderer)part.SpriteRenderer).SetSourceRectX(13 * GameInfo.random.Next(4));

            part.SpriteRenderer.loadTexture();
            part.setOriginMiddle();
            part.zOrder = int.MaxValue - 1;
            part.angle = MathHelper.ToRadians(GameInfo.random.Next(360));
            level.spriteLayer.AddSprite(part);
            FadeOutAndDestroy splodeOut = new FadeOutAndDestroy(_spriteHandler, 0.025f, part);

            part.AddAnimator(splodeOut);
            // The spawn band is X from 5560 to 5759, with Y either 3430 or 3429.
            part.X = 5560 + GameInfo.random.Next(200);
            part.Y = 3430 - GameInfo.random.Next(2);

            ParticleMovement movement = new ParticleMovement(level, part, false, 0, 0, 0, 0.12f);
            // NextDouble returns values from 0 up to 1, so spin falls between -2 and 2 and
            // starting vertical speed between 1 and 3.
            movement.rotateSpeed = (float) (-2 + 4*GameInfo.random.NextDouble());
            movement.vspeed = (float) (1 + 2*GameInfo.random.NextDouble());
            movement.gravity = 0.1f;
            part.AddAnimator(movement);
        }
    }
}
