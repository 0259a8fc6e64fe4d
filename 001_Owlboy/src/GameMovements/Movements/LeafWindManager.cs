/*
 * Keeps a wind vector that leaf and petal movements read on every update. It is rerolled each time
 * windTimer runs out, with X set to 0.5 plus a random amount up to 1 and Y set to the negative of
 * 0.5 plus up to 0.5.
 */
using Microsoft.Xna.Framework;

using Owlboy;
using Owlboy.GameMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

using GamedevUtility;

namespace Owlboy.GameMovements.Movements
{
    public class LeafWindManager : SpriteAnimator
    {
        int windTimer;
        public Vector2 windVelocity;

        public LeafWindManager(Level level, TextureSprite self) : base(level, self)
        {
            windVelocity = new Vector2(0.5f + Utility.Randomize(1f), -(0.5f + Utility.Randomize(0.5f)));
            // The first gust lasts 30 plus up to 30 updates, and each later gust lasts 35 plus up
            // to 35.
            windTimer = 30 + Utility.Randomize(30);

        }

        public override void Update(Sprite parent)
        {
            windTimer--;
            if(windTimer <= 0)
            {
                windVelocity = new Vector2(0.5f + Utility.Randomize(1f), -(0.5f + Utility.Randomize(0.5f)));
                windTimer = 35 + Utility.Randomize(35);
            }
            base.Update(parent);
        }
    }
}
