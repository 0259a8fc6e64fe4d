/*
 * An eye lid animation with a matching light sprite. The constructor sets the lid to a 13-frame
 * animation on its last frame. It builds a 74 by 74 light sprite with the same animation, drives
 * it through a LightAnimated animator, and adds a shaker. Each Update copies the lid's frame to
 * the light before the base update. OnDestroy turns the light off and destroys its sprite.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.EnemyMovements;

namespace Owlboy.GameMovements.ItemMovements
{
    public class ClockEyeLidMovement: Owlboy.ScreenManagement.Animators.SpriteAnimator
    {
        public TextureSprite sprLidLight;
        Owlboy.LightSystem.LightSources.LightSource lidLight;
        public ShakerMovement shaker;

        public ClockEyeLidMovement(Level level, TextureSprite self) : base(level, self)
        {
            self.CreateAnimations(level, 1, true);
            self.DefineAnimation(13, 0, 0, 0.12f, -1);
            self.Animator.CurrentFrame = 12;

            sprLidLight = new TextureSprite(_spriteHandler, "Misc\\OwlClock\\Eye\\lightSourceLid_74x74_strip13", 74, 74);
            sprLidLight.LoadTexture();
            sprLidLight.SetPosition(self.Pos);
            sprLidLight.origin = self.origin;
            sprLidLight.IsFlipped = self.IsFlipped;
            sprLidLight.CreateAnimations(level, 1, false);
            sprLidLight.DefineAnimation(13, 0, 0, 0.12f, -1);
            sprLidLight.Animator.CurrentFrame = 12;

            // When flipped, the light is moved one frame width, 74 pixels, left to line up with
            // the mirrored lid.
            if (self.IsFlipped)
                sprLidLight.X -= 74;
            

            lidLight = new Owlboy.LightSystem.LightSources.LightAnimated(level, sprLidLight);
            self.AddAnimator(lidLight);

            shaker = new ShakerMovement(level, self);
            self.AddAnimator(shaker);
        }

        public override void OnDestroy(Sprite parent) {
            this.lidLight.Deactivate();
            this.sprLidLight.destroy();

            base.OnDestroy(parent);
        }

        public override void Update(Sprite parent)
        {
            // The light frame is copied before the base update, so on every frame the light shows
            // the same lid frame.
            this.sprLidLight.Animator.CurrentFrame = this.self.Animator.CurrentFrame;

            base.Update(parent);
        }
    }
}
