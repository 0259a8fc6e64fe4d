/*
 * Animates a dream island that reacts to rocks thrown by the player. When a thrown rock comes
 * within 100 pixels while the idle animation plays, it runs animation 1, then 2, then returns to
 * 0. The island is solid only while its alpha is above 0.25.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;
using GamedevUtility;

namespace Owlboy.GameMovements.Movements
{
    public class DreamIslandMovment : SpriteAnimator
    {
        private List<ThrowableRockMovement> rockList;
        private TextureSpriteAnimator anims;

        public DreamIslandMovment(SpriteHandler spriteHandler, List<ThrowableRockMovement> rockList, TextureSpriteAnimator anims) 
            : base (spriteHandler) 
        {
            this.rockList = rockList;
            movementType = "DreamIslandMovement";
            this.anims = anims;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            //Search for thrown rocks...
            bool rockIsNear = false;
            bool rockExists = false;
            foreach (ThrowableRockMovement tr in rockList)
            {
                rockExists = true;
                Vector2 rockPos = new Vector2(tr.self.X, tr.self.Y);
                Vector2 islandPos = new Vector2(parent.X, parent.Y);
                // A rock counts only if the player threw it and it is within 100 pixels of the
                // island's position.
                if (Vector2.Distance(rockPos, islandPos) < 100 && tr.pickup.PlayerThrown)
                {
                    rockIsNear = true;
                    break;
                }
            }

            // The reaction starts only from animation 0, so a rock arriving mid-sequence is
            // ignored.
            if (rockExists && anims.CurrentAnimation == 0 & rockIsNear)
                anims.setAnimation(1, true, 0);
                    
            // Finished animations chain 1 to 2 and 2 back to 0; animation 0 is never advanced
            // here.
            if (anims.AnimationFinished)
            {
                switch (anims.CurrentAnimation)
                {
                    case 1:
                        anims.setAnimation(2, true, 0);
                        break;
                    case 2:
                        anims.setAnimation(0, true, 0);
                        break;
                }
            }

            // Faded islands are not solid, so the player passes through them.
            if (parent.Alpha > 0.25f ) {
                parent.ObstacleEnabled = true;
            }
            else
                parent.ObstacleEnabled = false;
        }
    }
}
