/*
 * Draws a lightning sheen on the ceiling or floor of a boss room, whichever half the spark sprite
 * is in, and makes it brighter as the spark gets closer. The constructor points self at the new
 * sheen and keeps the original sprite in spark. Update follows spark until Asplode plays a final
 * animation and removes the sheen.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.EnvironmentMovements;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.GameMovements.ParticleMovements
{
    public class MinibossSparkSheen : SpriteAnimator
    {
        private TextureSprite sheen;
        private Rectangle bossRoom;
        private bool sploded = false;
        private TextureSprite spark;

        public MinibossSparkSheen(Level level, TextureSprite self, Rectangle bossRoom) : base(level, self)
        {
            this.bossRoom = bossRoom;
            sheen = TextureSprite.CreateSprite(level, "Levels\\Dungeon2\\Miniboss\\sprLightningSheen_36x55", 36, 55, 0, 0);
            sheen.origin = new Vector2(sheen.Width / 2, 0);
            sheen.CreateAnimations(level, 3, true);
            sheen.DefineAnimation(9, -1, 0, .09f, -1, "", null);
            sheen.DefineAnimation(9, -1, 0, .09f, -1, "", null);
            sheen.DefineAnimation(6, 0, 0, .06f, -1, "", null);
            // From here on, self refers to the sheen. The original sprite is kept in spark and
            // followed through it.
            spark = self;
            this.self = sheen;
        }


        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // After Asplode, the sheen is held fully opaque and stops following the spark.
            if (sploded)
            {
                sheen.Alpha = 1f;
                return;
            }

            sheen.X = spark.X;

            if (spark.Y < bossRoom.Y + (bossRoom.Height / 2))
            {
                float maxHeight = bossRoom.Height / 2;
                float yoff = spark.Y - bossRoom.Y;
                // Alpha is 30 percent of half the room height divided by the distance. With a room
                // height of 200 this is 30 / yoff, so 60 pixels away gives 0.5 and 30 or less is
                // clamped to 1.
                sheen.Alpha = Utility.Clamp(maxHeight * .3f / yoff, 0, 1);
                sheen.Y = bossRoom.Y;
                sheen.angle = 0;
                // Within 34 pixels of the edge the sheen plays its first animation; otherwise it
                // plays the second.
                if (yoff < 34)
                {
                    sheen.Animator.PlayAnimation(0);
                }
                else
                {
                    sheen.Animator.PlayAnimation(1);
                }
            }
            else
            {
                float maxHeight = bossRoom.Height / 2;
                float yoff = (bossRoom.Y + bossRoom.Height) - spark.Y;
                sheen.Alpha = Utility.Clamp(maxHeight * .3f / yoff, 0, 1);
                sheen.Y = bossRoom.Y + bossRoom.Height;
                // Rotated half a turn about its top-centre origin, so on the floor it faces
                // upward.
                sheen.angle = Geometry.Rad(180);
                if (yoff < 34)
                {
                    sheen.Animator.PlayAnimation(0);
                }
                else
                {
                    sheen.Animator.PlayAnimation(1);
                }
            }
        }


        public void Asplode()
        {
            sploded = true;
            sheen.Animator.PlayAnimation(2, true);
            // AlsoDelete holds self, which at this point is the sheen itself.
            sheen.AddAnimator(new DestroyAfterAnimation(this.level.sprites, sheen.Animator)
            {
                AlsoDelete = new List<TextureSprite>() { self }
            });
        }
    }
}
