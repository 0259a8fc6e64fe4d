/*
 * Makes the given spray effect at this sprite's position when the sprite touches a target. Each
 * Update tests up to three sources in this order: the CustomTargets with no filter, the sprites
 * the level's enemy searcher returns near the parent's collision box, and the level's NPCs. The
 * filter applies to the last two. Each source fires the spray at most once per frame, so a frame
 * that hits in several sources makes several sprays. When DestroyOnCollision is set, a hit also
 * destroys the sprite.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using Owlboy.GameMovements.EffectCreators;

using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.ParticleMovements
{
    public class SpawnParticleOnCollisionWith : SpriteAnimator
    {
        private SpriteSprayEffect spray;
        private System.Predicate<Sprite> filter;
        private SpriteSearcher sorter;

        public SpawnParticleOnCollisionWith(Level level, TextureSprite self, SpriteSprayEffect sprayEffect, System.Predicate<Sprite> filter, SpriteSearcher sorter = null) : base(level, self)
        {
            // The default is the level's enemy searcher when no searcher is passed in.
            this.sorter = sorter ?? level.enemySearcher;
            this.filter = filter;
            spray = sprayEffect;
            // Enemy and NPC searches are on by default, and DestroyOnCollision is off.
            SearchEnemyList = true;
            SearchNpcList = true;
        }

        /// <summary>
        /// Extra targets that are tested without the filter. The search is skipped when this is
        /// null.
        /// </summary>
        public IEnumerable<Sprite> CustomTargets { get; set; }

        public bool SearchEnemyList { get; set; }

        public bool SearchNpcList { get; set; }

        public bool DestroyOnCollision { get; set; }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (active)
            {
                if (CustomTargets != null)
                {
                    SearchThroughCustomList(CustomTargets);
                }
                // Reassigned to the level's enemy searcher on every frame, so this is the searcher
                // the enemy search below uses.
                sorter = level.enemySearcher;
                if (SearchEnemyList)
                {
                    var list = sorter.GetCloseSprites(parent.collisionRect);
                    SearchThroughList(list);
                }
                if (SearchNpcList)
                {
                    SearchThroughList(level.npcList.Values);
                }
            }
        }

        private void SearchThroughCustomList(IEnumerable<Sprite> list)
        {
            foreach (var sprite in list)
            {
                if (self.CollidesWith(sprite))
                {
                    spray.X = self.X;
                    spray.Y = self.Y;
                    spray.Create();
                    if (DestroyOnCollision)
                    {
                        self.destroy();
                    }
                    // Stops at the first touching sprite, so one list makes at most one spray per
                    // frame.
                    break;
                }
            }
        }

        private void SearchThroughList(IEnumerable<Sprite> list)
        {
            foreach (var sprite in list)
            {
                // The filter runs before the collision test, so sprites it rejects are never
                // tested for contact.
                if (filter(sprite) && self.CollidesWith(sprite))
                {
                    spray.X = self.X;
                    spray.Y = self.Y;
                    spray.Create();
                    if (DestroyOnCollision)
                    {
                        self.destroy();
                    }
                    break;
                }
            }
        }
    }
}
