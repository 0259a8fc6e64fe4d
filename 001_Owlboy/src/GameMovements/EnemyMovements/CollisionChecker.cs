/*
 * Runs a callback whenever the owning sprite overlaps any sprite in a collected list. The
 * constructors and the two adder methods only build that list, flattening single sprites and whole
 * collections into one. Update runs the test each frame while the animator is active, and Tick
 * forces one test on demand.
 */
using System.Collections.Generic;
using Owlboy.ScreenManagement.Animators;
using System.Linq;
using Owlboy.GameMovements.Movements;
using System;
using GamedevUtility;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class CollisionChecker : SpriteAnimator, ITickable
    {
        /// <summary>
        /// Every sprite here is tested against self. Duplicates are kept, and an empty list means
        /// the action never fires.
        /// </summary>
        private List<Sprite> check;

        private Action action;

        public CollisionChecker(Level level, TextureSprite self, Action action, params Sprite[] sprites)
            : base(level, self)
        {
            this.action = action;

            check = new List<Sprite>();
            foreach (var c in sprites)
                check.Add(c);
        }

        public CollisionChecker(Level level, TextureSprite self, Action action, IEnumerable<Sprite> list, params Sprite[] extraSprites)
            : base(level, self)
        {
            this.action = action;

            check = new List<Sprite>();
            foreach (var c in list)
                check.Add(c);
            foreach (var e in extraSprites)
                check.Add(e);
        }

        public CollisionChecker(Level level, TextureSprite self, Action action, params IEnumerable<Sprite>[] collideWith)
            : base(level, self)
        {
            this.action = action;

            check = new List<Sprite>();
            foreach(var list in collideWith)
                foreach(var sprite in list)
                    check.Add(sprite);
        }

        public void AddColliders(params IEnumerable<Sprite>[] colliders)
        {
            foreach(var collider in colliders)
                check.AddRange(collider);      
        }

        public void AddColiders(params Sprite[] colliders)
        {
            check.AddRange(colliders);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) return;
            // Any stops at the first hit, so the action runs at most once per Update however many
            // sprites overlap.
            var hasCollision = check.Any(val => val.CollidesWith(self));
            if(hasCollision)
                action();
        }

        /// <summary>
        /// Turns the animator on only for this one check and leaves it inactive afterwards, so
        /// after a Tick the per-frame Update returns early until active is set again.
        /// </summary>
        public void Tick()
        {
            active = true;
            this.Update(self);
            active = false;
        }
    }
}
