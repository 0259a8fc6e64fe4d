/*
 * Drives a fireball that stays idle until Activate, then follows a scripted path while spinning
 * and leaving a smoke trail. Every fifth active frame it spawns a smoke sprite and tracks it in
 * holySmokes, dropping entries once they are flagged for deletion. When the script ends, it
 * destroys itself and gives each tracked smoke a quick fade-out.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnvironmentMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.ParticleMovements
{
    public class BomboFireball : SpriteAnimator
    {
        private readonly List<TextureSprite> holySmokes;
        private readonly ScriptedMovement script;
        private int timer;

        public BomboFireball(Level level, TextureSprite self, String[] scriptArgs) : base(level, self)
        {
            holySmokes = new List<TextureSprite>();
            script = new ScriptedMovement(level, self, scriptArgs);
            // Starts inactive; Activate turns on both this animator and the sprite's frame
            // animation.
            this.active = false;
            self.setOriginMiddle();
            self.CreateAnimations(level, 1, false);
            self.DefineAnimation(4, -1, 0, 0.05f, -1, "", null);
            self.UpdateOffscreen = true;
        }

        public void Activate()
        {
            this.active = true;
            this.self.Animator.active = true;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if(!active) return;
            
            script.Tick();

            this.self.angle += 0.02f;

            // timer starts at 0, so smoke spawns on the first active frame and then on frames 5,
            // 10 and so on.
            if (timer % 5 == 0)
            {
                TextureSprite holySmoke = SpawnSmoke();
                holySmokes.Add(holySmoke);
            }

            for (int i = 0; i < holySmokes.Count; i++)
            {
                TextureSprite sprite = holySmokes[i];
                if (sprite == null || sprite.ShouldDelete())
                {
                    holySmokes.RemoveAt(i);
                }
            }

            // Remaining smokes fade at 0.1 per step instead of their own slower fade.
            if (script.ScriptFinished)
            {
                this.self.destroy();
                foreach (TextureSprite smoke in holySmokes)
                {
                    smoke.AddAnimator(new FadeOutAndDestroy(this.level.sprites, 0.1f, smoke));
                }
            }

            timer++;
        }

        /// <summary>
        /// Each smoke plays nine frames and is destroyed when the animation ends. It also carries a
        /// 0.02 fade that begins after 50 steps, and either one can destroy it. It drifts with a
        /// negative horizontal speed of about 1.7 to 1.9 and a small positive vertical speed, both
        /// slowed by friction.
        /// </summary>
        private TextureSprite SpawnSmoke()
        {
            TextureSprite tSprite = new TextureSprite(_spriteHandler, "levels\\level2\\molt-fire", 55, 55);
            tSprite.LoadTexture();
            tSprite.X = self.X;
            // Sits 11 pixels above the fireball, anchored at its bottom edge.
            tSprite.Y = self.Y - 11;
            tSprite.setOriginBottom();
            tSprite.CreateAnimations(level, 1, true);
            tSprite.DefineAnimation(9, 0, 0, 0.12f, -1, "", null);
            DestroyAfterAnimation animator = new DestroyAfterAnimation(this.level.sprites, tSprite.Animator);
            tSprite.AddAnimator(animator);
            FadeOutAndDestroy fade = new FadeOutAndDestroy(this.level.sprites, 0.02f, tSprite);
            fade.delaySteps = 50;
            tSprite.AddAnimator(fade);
            ParticleMovement particle = new ParticleMovement(this.level, tSprite)
            {
                gravity = 0,
                active = true,
                frictionX = 0.02f,
                frictionY = 0.01f,
                hspeed = -(1.7f + Utility.Randomize(0.2f)),
                vspeed = 0.3f + Utility.Randomize(0.2f)
            };
            tSprite.AddAnimator(particle);

            tSprite.AddToLayer(this.level);


            return tSprite;
        }

    }
}
