/*
 * Shares one opening rule between two door sprites: on each update where the hero's animation is
 * 58, animation 0 of the door's animator is played once and the animator is switched on. The
 * inside door builds its own two-animation animator over two loaded textures. The outside door
 * reuses the sprite's own animator and joins the NPC list.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
namespace Owlboy.GameMovements.ItemMovements
{
    public abstract class OtusHouseDoor : SpriteAnimator
    {
        /// <summary>
        /// Must be assigned by each subclass constructor, since Update uses it without a null
        /// check.
        /// </summary>
        protected TextureSpriteAnimator anims;

        public OtusHouseDoor(Level level, TextureSprite self) : base(level, self)
        {
            self.zOrder = -10000000;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) return;

            // The check repeats on every update while the hero stays on animation 58, so
            // PlayAnimation is called again each time.
            if (level.heroMove.Animator.CurrentAnimation == 58)
            {
                anims.PlayAnimation(0, false);
                anims.active = true;
            }
        }
    }

    public class OtusHouseDoorInside : OtusHouseDoor
    {
        public OtusHouseDoorInside(Level level, TextureSprite self) : base(level, self)
        {
            self.SetNewTexture(57, 65, "Levels\\Vellie\\spr_OtusHouseDoor_57x65_strip6",
                "Levels\\Vellie\\sprOtusHouseDoorClose_57x65_strip6");

            anims = new TextureSpriteAnimator(level, self, 2);
            anims.setAnimationDetails(0, 6, 0, 0, 0.12f);
            anims.setAnimationDetails(1, 6, 0, 0, 0.12f);
            // Kept inactive until the hero's animation 58 starts the open.
            anims.active = false;
            self.AddAnimator(anims);
        }
    }

    public class OtusHouseDoorOutside : OtusHouseDoor
    {
        public OtusHouseDoorOutside(Level level, TextureSprite self) : base(level, self)
        {
            self.CreateAnimations(level, 2, true);
            self.DefineAnimation(5, 0, 0, 0.12f, -1, "open");
            self.DefineAnimation(5, 0, 0, 0.12f, -1, "close");
            self.Animator.setAnimation(1);

            anims = self.Animator;

            self.AddToNPCList(level);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) return;

            if (level.heroMove.Animator.CurrentAnimation == 58)
            {
                anims.PlayAnimation(0, false);
                anims.active = true;
            }
        }
    }
}
