/*
 * Turns a sprite into a boulder obstacle that can carry scripted movement and shatter into debris.
 * The constructor makes the collision box and the sole obstacle rectangle a square of the sprite's
 * height. It also turns a comma-separated command string into a ScriptedMovement. Update ticks the
 * script at currentScript only while that index is non-negative and the script is unfinished.
 * Smash runs once, guarded by smashed: it scatters twenty falling, fading debris sprites and
 * destroys the boulder.
 */
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement.Renderers;
using static GamedevUtility.Geometry;
using static GamedevUtility.Utility;
using Utility = GamedevUtility.Utility;

namespace Owlboy.GameMovements.Movements
{
    public class Guardian1Boulder : SpriteAnimator
    {
        private ScriptedMovement[] scripts;
        private int currentScript;
        private bool smashed;
        public Guardian1Boulder(Level level,TextureSprite self) : base(level,self)
        {
            this.scripts = new ScriptedMovement[3];
            // Square of side Height centred on the origin, e.g. Height 64 gives (-32, -32, 64,
            // 64); the obstacle rectangle copies it.
            self.SetCollisionDefinition(-self.Height / 2, -self.Height / 2, self.Height, self.Height);
            self.ObstacleEnabled = true;
            self.ObstacleCollisionList = new Rectangle[1];
            self.ObstacleCollisionList[0] = self.collisionDefinition;
            var scripts = new[]
            {
                "speed:5,y:2738,createDust:885;2763;40;8;true,shake:4,qBezier:889;2738;896;2697;918;2703;924;2732,wait:300",
            };
            // Each command string is split on commas and stored as one non-repeating, non-looping
            // ScriptedMovement.
            foreach (var s in scripts)
                AddScript(s); 
            currentScript = -1;
            
        }

        public void Smash()
        {
            if(!smashed)
            {
                smashed = true;
                // Twenty pieces, each launched at a random whole-degree angle converted to
                // radians.
                for(int i = 0;i < 20;i++)
                {
                    CreateDebris(MathHelper.ToRadians(Utility.Randomize(360)));
                }
                self.destroy();
            }
        }
        public void FallFurther()
        {

        }
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if(currentScript >= 0)
            {
                var s = scripts[currentScript];
                if(!s.ScriptFinished)
                    s.Tick();
            }
        }

        /// <summary>
        /// Stores at the current index and then advances it; the array has room for three scripts.
        /// </summary>
        private void AddScript(string script)
        {
            var splitted = script.Split(",".ToCharArray(),StringSplitOptions.RemoveEmptyEntries);
            scripts[currentScript] = new ScriptedMovement(level, self, splitted) { RepeatTimes = 1,Loop = false };
            currentScript++;
        }
        private void CreateDebris(float angle)
        {
            var debris = new TextureSprite(_spriteHandler, "levels\\dungeon2\\sprStalagmiteParticle_13x10_strip4", 13, 10);

            var renderer = (TextureSpriteRenderer)debris.SpriteRenderer;
            // Selects one of four 13-pixel-wide frames of the strip at random.
            renderer.SetSourceRectX(13 * GameInfo.random.Next(4));
            debris.SpriteRenderer.loadTexture();
            debris.setOriginMiddle();
            debris.zOrder = self.zOrder - 1;
            debris.angle = MathHelper.ToRadians(GameInfo.random.Next(360));
            level.spriteLayer.AddSprite(debris);
            debris.AddAnimator(new DeleteOffScreen(level, debris));
            // Each piece starts fading after an 80-step delay and is also removed once it leaves
            // the screen.
            FadeOutAndDestroy fade = new FadeOutAndDestroy(_spriteHandler, .05f, debris) { delaySteps = 80 };
            debris.AddAnimator(fade);
            Vector2 vec = ToVector(1 + Utility.Randomize(4), angle);
            // The start point lies Height/2 from the boulder's position along a random angle,
            // floored to whole pixels.
            Vector2 randPos = ToVector(self.Height / 2, Utility.Randomize(6.28f));
            var point = new Point(self.X + Utility.Floor(randPos.X), self.Y + Utility.Floor(randPos.Y));
            debris.SetPosition(point);
            var particle = new ParticleMovement(level, debris, true, 0f, 0f, 0f, 0.12f);
            particle.rotateSpeed = (float)(-2.0 + 4.0 * GameInfo.random.NextDouble());
            particle.hspeed = vec.X;
            particle.vspeed = vec.Y;
            particle.bounceFromGround = true;
            // Sets a low starting pull of 0.06 for the particle's gravity, and the particle
            // bounces off the ground.
            particle.grav.PullDelay = 0.06f;
            particle.grav.active = true;
            debris.AddAnimator(particle);
        }
    }
}
