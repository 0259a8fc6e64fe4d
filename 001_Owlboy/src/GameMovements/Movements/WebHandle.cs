/*
 * Acts as a point in the level that a TwigWebAnchor can be tangled onto. TangleInWeb switches the
 * handle to its webbed animation, links the anchor in both directions and moves the anchor onto
 * the handle's position. On each active Update the handle checks the linked anchor, and once that
 * anchor is marked for deletion it drops the link and returns to animation 0. Adding itself to the
 * level's interactive object list at construction is what lets other code find it.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class WebHandle : SpriteAnimator, IWebAttachable
    {
        private TwigWebAnchor _webAnchor;
        private int flashCooldown = 300;

        /// <summary>
        /// Animations are indexed in the order they are defined, so Update's reset uses index 0 and
        /// TangleInWeb uses index 2.
        /// </summary>
        public WebHandle(Level level, TextureSprite self) : base(level, self)
        {
            self.SetNewTexture("Levels\\DungeonPirate\\WebHandle\\", 31, 25, "spr_WebHandle_31x25", "sprShine_strip6", "sprWebbed");
            self.LoadTexture();
            self.CreateAnimations(level, 3);
            self.DefineAnimation(1, -1, 0, 0.12f, -1);
            self.DefineAnimation(6, 0, 0, 0.12f, 0);
            self.DefineAnimation(1, -1, 0, 0.12f, -1);
            self.SetCollisionDefinition(-20, -20, 40, 40);
            level.interactiveObjectList.Add(this);
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                flashCooldown--;
                if (flashCooldown <= 0)
                {
                    flashCooldown = 300;
                    var currentAnimation = self.Animator.CurrentAnimation;
                }

                if (_webAnchor != null && _webAnchor.self.ShouldDelete())
                {
                    _webAnchor = null;
                    self.Animator.setAnimation(0);
                }
            }
            base.Update(parent);
        }

        public void TangleInWeb(TwigWebAnchor _webAnchor)
        {
            self.Animator.setAnimation(2);
            this._webAnchor = _webAnchor;
            _webAnchor.attachedObject = this;
            _webAnchor.pos.X = self.X;
            _webAnchor.pos.Y = self.Y;
        }

        public bool Tangleable => true;
    }
}
