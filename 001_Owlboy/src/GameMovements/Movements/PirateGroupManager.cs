/*
 * When content loads, collects the PirateMinionMovement animators of every enemy sprite in the
 * level; sprites without one are skipped. Update adds nothing beyond the base update and the
 * active check.
 */
using Microsoft.Xna.Framework.Input;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.Movements
{
    public class PirateGroupManager : SpriteAnimator
    {
        List<PirateMinionMovement>pirates;

        public PirateGroupManager(Level level, TextureSprite self) : base(level, self)
        {
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            pirates = new List<PirateMinionMovement>();
            foreach (var sprite in level.enemyList.Values)
            {
                var pirate = sprite.GetAnimator<PirateMinionMovement>();
                if (pirate != null)
                {
                    pirates.Add(pirate);
                }
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) return;
        }
    }
}
