/*
 * Dry grass that the hero cuts by sliding through it and that can burn and spread fire. Cutting or
 * burning switches to animation 1, pauses the animator and starts a regrowth timer; when it runs
 * out the animator resumes and, once animation 1 finishes, the grass returns to animation 0. A
 * burning tuft counts down alarm and then calls CatchFire on intact grass within 48 pixels and on
 * vines and trees within 128, so fire passes from tuft to tuft.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.Movements
{
    public class GrassDryMovement : SpriteAnimator
    {
        public TextureSpriteAnimator anims;
        private int timerRegrowth = 0;
        private int alarm;
        private bool onFire;

        public GrassDryMovement(SpriteHandler spriteHandler, TextureSpriteAnimator animations, TextureSprite self) : base(spriteHandler, self)
        {

            active = true;
            this.anims = animations;
            this.self = self;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // Only intact grass in animation 0 reacts, and the hero must be strictly within 32
            // pixels on both axes while its "slide" animation plays, so cut grass cannot be cut
            // again until it is back in animation 0.
            if (anims.CurrentAnimation == 0 && level.hero.X > parent.X - 32 && level.hero.X < parent.X + 32 &&
                level.hero.Y > parent.Y - 32 && level.hero.Y < parent.Y + 32
                && level.heroMove.animator.AnimationPlaying == "slide")
            {
                CutGrass();
            }

            if (timerRegrowth > 0)
            {
                timerRegrowth--;
                if (timerRegrowth <= 0)
                {
                    anims.active = true;
                }
            }

            if (anims.active && anims.CurrentAnimation == 1 && anims.AnimationFinished)
                anims.setAnimation(0, false);


                // Counts down every frame whatever the animator does; onFire is cleared before
                // spreading so each CatchFire spreads only once.
                if (alarm > 0)
                {
                    alarm--;
                    if (alarm <= 0 && onFire)
                    {
                        onFire = false;
                        foreach (GrassDryMovement grassSpr in level.grassList)
                        {
                            // The burning tuft is itself in animation 1, so it never relights
                            // itself, and neighbours already cut or burning are skipped.
                            if(grassSpr.anims.CurrentAnimation == 0 && Vector2.Distance(new Vector2(self.X,self.Y), new Vector2(grassSpr.self.X, grassSpr.self.Y)) < 48)
                            {
                                grassSpr.CatchFire();
                            }
                        }

                        foreach (VineMovement vineSpr in level.vineList)
                        {
                            if (Vector2.Distance(new Vector2(self.X, self.Y), new Vector2(vineSpr.self.X, vineSpr.self.Y)) < 128)
                            {
                                vineSpr.CatchFire();
                            }
                        }

                        foreach (TreeMovement treeSpr in level.treeList)
                        {
                            if (Vector2.Distance(new Vector2(self.X, self.Y), new Vector2(treeSpr.self.X, treeSpr.self.Y)) < 128)
                            {
                                treeSpr.catchFire();
                            }

                        }
                    }
                }
            }

        public void CutGrass()
        {
            // Stops any "flap" sound before playing the cut sound with "flap" as its second
            // argument.
            if (AudioManager.isSoundPlaying("flap"))
                AudioManager.stopSound("flap");
            AudioManager.PlaySound("GrassDryCutGrass", "flap");

            for (int i = 0; i < 3; i++)
            {
                TextureSprite particle = new TextureSprite(_spriteHandler, "Levels/Dungeon2/particleGrassDryTuft01", 5, 12);
                particle.SpriteRenderer.loadTexture();
                particle.setOriginMiddle();
                particle.X = self.X;
                particle.Y = self.Y;
                particle.zOrder = int.MaxValue;

                FadeOutAndDestroy fdAnim = new FadeOutAndDestroy(_spriteHandler, 0.025f, particle);
                particle.AddAnimator(fdAnim);


                ParticleMovement particleMove = new ParticleMovement(level, particle);
                // Each of the three tufts gets hspeed in [-4, 4), vspeed in (-2, -1] and
                // rotateSpeed in [-5, 5), with 0.1 horizontal friction.
                particleMove.hspeed = (float)(-4 + (8 * GameInfo.random.NextDouble()));
                particleMove.vspeed = -1 - (float)(GameInfo.random.NextDouble() * 1);
                particleMove.rotateSpeed = (float)(-5 + (10 * GameInfo.random.NextDouble()));
                particleMove.frictionX = 0.1f;
                particle.AddAnimator(particleMove);

                level.spriteLayer.AddSprite(particle);
            }

            anims.setAnimation(1, false);
            anims.active = false;
            // Next(60) returns 0 to 59, so regrowth takes 240 to 299 frames.
            timerRegrowth = 240 + GameInfo.random.Next(60);
        }

        public void CatchFire()
        {
            TextureSprite fire = new TextureSprite(_spriteHandler, "levels\\dungeon2\\flame_37x29_strip12", 37, 29);
            fire.setOriginBottom();
            fire.SpriteRenderer.loadTexture();
            // Random scale between 0.8 and 1.5.
            fire.SetScale((float)(0.8f + GameInfo.random.NextDouble() * 0.7f));

            TextureSpriteAnimator spriteAnimator = new TextureSpriteAnimator(_spriteHandler, 1);
            spriteAnimator.active = true;
            spriteAnimator.setAnimationDetails(0, 12, 0, 0, 0.06f);
            fire.AddAnimator(spriteAnimator);

            DestroyAfterAnimation destrAnim = new DestroyAfterAnimation(_spriteHandler, spriteAnimator);
            fire.AddAnimator(destrAnim);

            level.spriteLayer.AddSprite(fire);

            fire.X = self.X;
            fire.Y = self.Y;

            anims.setAnimation(1, false);
            anims.active = false;
            timerRegrowth = 240 + GameInfo.random.Next(60);
            onFire = true;
            // Spreading happens 12 frames later through Update, while a hero touching this grass's
            // collision rectangle is hurt for 20 at once.
            alarm = 12;
            if (level.hero.collisionRect.Intersects(self.collisionRect))
            {
                level.heroMove.HurtPlayer(20, true, false, true, 30);
            }
        }

    }
}
