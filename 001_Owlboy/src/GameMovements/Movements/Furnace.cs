/*
 * A one-hit destructible enemy that, when hurt with the "explode" action, starts a level event
 * named after its spriteID, at most once and only if level.Flags has no entry for that id. While
 * the public Exploding field is true, which nothing here sets, Update spawns small explosions at
 * an accelerating rate and flashes the sprite solid white after each one.
 */
using System;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using static Owlboy.GameMovements.EnemyMovements.BulletCollisionType;

namespace Owlboy.GameMovements.Movements
{
    public class Furnace : BaseEnemyMovement
    {
        private string deathEvent;
        private int nextExplosionDelay;
        private int maxExplosionFrequency;
        private int minExplosionFrequency;
        public bool Exploding;
        private float ratio;
        private TweenFunction tween;
        private bool eventBegun = false;

        public Furnace(Level level, TextureSprite self)
            : base(level, self)
        {
            bulletCollision = Destroy;

            self.TexRenderer.shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            self.TexRenderer.shader.LoadEffect();

            health = 1;
            deathEvent = self.spriteID;
            tween = Tween.EaseInOutSine;
            maxExplosionFrequency = 50;
            minExplosionFrequency = 9;
            nextExplosionDelay = maxExplosionFrequency;

            LevelCreator.AddEvent(level, deathEvent);

            level.AddToNpcList(self);
            level.AddToNpcList(self);
            level.interactiveObjectList.Add(this);

            // For a 100-pixel-wide sprite the box is x -70 with width 40, so it sits left of the
            // origin, as the explosion positions do.
            self.SetCollisionDefinition(-self.Width + 30, 50, self.Width - 60, self.Height - 50);
            self.CreateAnimations(level);
            self.DefineAnimation(8, -1, 0, 0.12f, -1, "");
        }

        private void StartExplosionEvent()
        {
            if (eventBegun == false && !level.Flags.ContainsKey(self.spriteID))
            {
                StartEvent(deathEvent);
                eventBegun = true;
            }
        }

        public override void Update(Sprite parent)
        {
            if (!active)
                return;

            // The solid color shader is on only while flashDelay is positive; stepping it by 1
            // toward 0 means the 2 set after an explosion lights two frames.
            self.TexRenderer.SetUseEffect(flashDelay > 0);
            flashDelay = flashDelay.StepTowards(1, 0);

            if (!Exploding)
                return;

            // Moves ratio toward 1 by 0.002 per frame, 500 frames from 0.
            ratio = ratio.StepTowards(0.002f, 1);

            if (nextExplosionDelay > 0)
            {
                nextExplosionDelay -= 1;
                if (nextExplosionDelay == 0)
                {
                    // The next delay is tweened between maxExplosionFrequency (50) and
                    // minExplosionFrequency (9) by ratio with EaseInOutSine and truncated; the
                    // first explosion comes 50 frames after Exploding turns on.
                    int delay = (int)Tween.ByFunction(maxExplosionFrequency, minExplosionFrequency, ratio, tween);

                    nextExplosionDelay = delay;
                    CreateExplosion();
                    flashDelay = 2;
                }
            }
        }

        void CreateExplosion()
        {
            // A full width is subtracted from the random x, placing explosions left of X to match
            // the collision box.
            int xPos = self.X + Utility.Randomize(self.Width) - self.Width;
            int yPos = self.Y + (Utility.Randomize(self.Height));

            level.effects.CreateExplosionEffect(xPos, yPos, self.Layer);
            AudioManager.PlayRandomSound("sndExplosionSmall2", "sndExplosionSmall");
        }

        public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
        {
            if (action == "explode")
            {
                StartExplosionEvent();
            }
            return base.HurtEnemy(damage, action, otherMovement);
        }
    }
}
