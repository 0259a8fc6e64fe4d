/*
 * Each frame while active, copies the other sprite's current texture source rectangle onto its own
 * sprite, so both show the same animation frame. The copy is made before the base update runs.
 */
using Microsoft.Xna.Framework;
using GamedevUtility;
using static GamedevUtility.Parse;
using static GamedevUtility.Geometry;
using static GamedevUtility.Option;
using static GamedevUtility.Utility;
using Owlboy;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class AnimationMimic : SpriteAnimator
    {
        private TextureSprite sprToMimic;

        public AnimationMimic(Level level, TextureSprite self, TextureSprite sprToMimic) : base(level, self)
        {
            this.sprToMimic = sprToMimic;
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                self.SetSourceRect(sprToMimic.TexRenderer.SourceRect);
            }
            base.Update(parent);
        }
    }
}
