/*
 * At load, gives every enemy whose spriteID matches the first argument, ignoring case, this
 * sprite's position as its target. Each match must carry an EnemyGawkMovement, and the position is
 * read only once.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class GawkTarget : SpriteAnimator
    {
        private string targetGawk;
        public GawkTarget(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
           targetGawk = args[0];
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            foreach (Sprite sprite in level.enemyList.Values)
            {
                if (sprite.spriteID.ToLowerInvariant() == targetGawk.ToLowerInvariant())
                {
                    EnemyGawkMovement enemyGawkMovement = sprite.MustGetAnimator<EnemyGawkMovement>();
                    enemyGawkMovement.Target = self.Position;
                }
            }
        }
    }
}
