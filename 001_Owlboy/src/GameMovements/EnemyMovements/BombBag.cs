/*
 * Hangs a bomb bag beside a parent sprite and keeps a bomb from its BombCreator resting on it
 * while SpawnsPickups is on. LoadAdditionalContent gives the creator every WallDestroyer found
 * among the level's NPCs. Update places a new bomb once the last one is gone.
 */
using System.Collections.Generic;
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class BombBag : SpriteAnimator
    {
        private BombCreator bombCreator;
        private Bomb lastBomb;

        public static BombBag CreateBombBag(Level level, TextureSprite parent)
        {

            // Moves the bag 20 px to the parent's side and then subtracts 28, half the 56 px
            // width. For example, an unflipped parent at X 300 gives 280 - 28 = 252.
            var xSpawnPointOffset = parent.IsFlipped ? parent.X + 20 : parent.X - 20;
            var self = TextureSprite.CreateSprite(
                level, "Levels\\DungeonPirate\\sprBombBag_56x35", 56, 35, xSpawnPointOffset - 28,
                parent.Y - 65, parent.Layer, true);
            var ps = parent;
            if (ps != null) {
                // Drawn just behind the parent.
                self.zOrder = ps.zOrder - 1;
            }
            // The object initializer runs after the constructor, so bags made here start with
            // SpawnsPickups off even though the constructor turns it on.
            var bombBag = new BombBag(level, self) { SpawnsPickups = false };
            self.AddAnimator(bombBag);
            return bombBag;
        }


        public BombBag(Level level, TextureSprite self)
            : base(level, self)
        {
            self.CreateAnimations(level, 1, false, null);
            self.DefineAnimation(2, -1, 0, 0.12f, -1, "", null);
            SpawnsPickups = true;
            this.bombCreator = BombCreator.GetOrNew(level);
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            List<WallDestroyer> ms = new List<WallDestroyer>();
            foreach (var s in level.npcList.Values)
            {
                Option<WallDestroyer> q = s.TryGetAnimator<WallDestroyer>();
                if (q.HasValue)
                {
                    ms.Add(q.Value);
                }
            }
            bombCreator.DestructibleWalls = ms;
        }

        public bool SpawnsPickups { get; set; }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // A bomb counts as gone once its sprite is flagged for deletion. If PutSpriteOnLayer
            // returns nothing, lastBomb keeps the old bomb and the check runs again on the next
            // update.
            var lastDeleted = lastBomb == null || lastBomb.self.ShouldDelete();
            if (SpawnsPickups && lastDeleted)
            {
                var k = bombCreator.PutSpriteOnLayer(self.X, self.Y - 32, level.spriteLayer);
                k.Try(p => lastBomb = p);
            }
        }
    }
}
