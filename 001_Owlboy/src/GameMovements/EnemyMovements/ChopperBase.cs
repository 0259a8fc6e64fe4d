/*
 * Sets up a chopper enemy: a collision box, two animations, registration as both enemy and
 * interactor, and combat settings of 6 health, no knockback, punch immunity and reflected bullets.
 * It also creates a blade sound cue owned by the sprite's id, reflect and flash shaders, and
 * preallocates small explosions and metal debris effects.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class ChopperBase : BaseEnemyMovement
    {
        protected GameCue oo;

        public ChopperBase(Level level, TextureSprite self)
            : base(level, self)
        {
            self.SetCollisionDefinition(-45, 0, 90, 80);
            self.CreateAnimations(level, 2, true);
            self.DefineAnimation(8, -1, 0, 0.06f, -1, "");
            self.DefineAnimation(3, -1, 0, 0.06f, -1, "");

            level.AddToEnemyList(self);
            level.AddToInteractors(this);

            health = 6;
            knockBackAmount = 0.0f;
            InvulnerableToPunch = true;
            bulletCollision = BulletCollisionType.Reflect;

            oo = new GameCue("sndCopterBlades1");
            oo.owner = self.spriteID;

            reflectShader = new ReflectShader(_spriteHandler, self, 0.02f, 0.1f);
            flashEffect = new FullColorShader(_spriteHandler, Color.White);
            level.effects.PrepareSmallExplosions(100);
            level.effects.PrepareMetalDebris(50);
        }

    }
}
