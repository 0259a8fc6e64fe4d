/*
 * Turns a cutscene sprite to face a target sprite by setting its horizontal flip on every update
 * once its start delay has passed. Either constructor activates it at once, and the target
 * defaults to the level's hero.
 */
using Microsoft.Xna.Framework.Graphics;


namespace Owlboy.GameMovements.NPCMovements
{
    public class LookAtHero : CutsceneActorMovement
    {
        /// <summary>
        /// Target to face. Despite the name, it is whatever sprite the second constructor was
        /// given.
        /// </summary>
        private readonly Sprite hero;

        public LookAtHero(Level level, TextureSprite self) : base(level, self)
        {
            hero = level.hero;
            active = true;
            movementType = nameof(LookAtHero);
        }

        public LookAtHero(Level level, TextureSprite self, Sprite target) : base(level, self)
        {
            hero = target;
            active = true;
            movementType = nameof(LookAtHero);
        }

        public override void Update(Sprite parent)
        {
            if (!(parent is TextureSprite textureSprite) || !active)
            {
                return;
            }

            var currentElapsedTime = _spriteHandler.CurrentElapsedTime;
            var ellapsedTime = currentElapsedTime - StartSeconds;

            // Until DelaySeconds have passed since StartSeconds, the facing is left unchanged.
            if (!(ellapsedTime >= DelaySeconds))
            {
                return;
            }

            // Compares origin-adjusted X positions, so facing follows the sprites' anchor points;
            // equal positions count as "not left of the target" and flip the sprite.
            if (textureSprite.X + textureSprite.origin.X < hero.X + hero.origin.X)
            {
                textureSprite.flipped = SpriteEffects.None;
            }
            else
            {
                textureSprite.flipped = SpriteEffects.FlipHorizontally;
            }
        }
    }
}
