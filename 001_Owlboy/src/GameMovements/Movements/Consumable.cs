/*
 * Makes a carried pickup edible. When the hero triggers its special action while holding it, the
 * item leaves the hero's hands, an eating animator is attached to the hero, and the item is
 * recorded as eaten. Subclasses set the health values. They can also register extra sprites to be
 * destroyed along with this one, and animators that are kept when the others are cleared.
 */
using Microsoft.Xna.Framework;
using Owlboy;
using Owlboy.GameMovements;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.Movements {
    public class Consumable : PickUpItem {
        public int HpToRecover { get; protected set; }
        public int HpToAdd { get; protected set; }

        public bool AddLight { get; protected set; }

        private List<TextureSprite> spritesToDestroy;
        private List<SpriteAnimator> animatorsToLeave;

        /// <summary>
        /// When true, SpecialAction returns straight away, so nothing is removed, played or
        /// recorded.
        /// </summary>
        public bool disabled = false;

        public Consumable(Level level, TextureSprite self) : base(level, self, null, 0, -24, -8) { }

        public override bool SpecialAction() {
            if (disabled) {
                return false;
            }
            level.heroMove.RemoveCarriedItem();

            HeroEatMove eatAnim = new HeroEatMove(level, level.heroMove, this);

            level.hero.AddAnimator(eatAnim);
            // The record key joins the level file name and the sprite id, so the same sprite id in
            // two levels counts as two separate entries.
            level.CurrentPlayerInfo.CurrentFruits.Add(level.fileName + self.spriteID);
            level.TooltipCheck("consume");
            return false;
        }

        public virtual void OnConsume() { 
        }

        public void AddDestroySprite(TextureSprite sprite) {
            if (spritesToDestroy == null) spritesToDestroy = new List<TextureSprite>();
            spritesToDestroy.Add(sprite);
        }

        public void AddLeaveAnimator(SpriteAnimator animator) {
            if (animatorsToLeave == null) animatorsToLeave = new List<SpriteAnimator>();
            animatorsToLeave.Add(animator);
        }

        /// <summary>
        /// Every animator on the sprite is removed first, then only those registered through
        /// AddLeaveAnimator are added back. With none registered, the sprite ends up with no
        /// animators at all.
        /// </summary>
        public void RemoveAnimators() {
            self.SpriteAnimators.Clear();
            if (animatorsToLeave != null) {
                foreach (var anim in animatorsToLeave) {
                    self.AddAnimator(anim);
                }
            }
        }

        public override void OnDestroy(Sprite parent) {
            // Registered sprites die together with this one. The list is then emptied, so a later
            // call does not destroy them a second time.
            if (spritesToDestroy != null) {
                foreach (var sprite in spritesToDestroy) {
                    sprite.destroy();
                }
                spritesToDestroy.Clear();
            }

            base.OnDestroy(parent);
        }
    }
}
