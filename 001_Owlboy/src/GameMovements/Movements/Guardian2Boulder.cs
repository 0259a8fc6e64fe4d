/*
 * Boulder enemy that stays idle until StartRolling. From then on, each frame it ticks its
 * ScriptedMovement and spins by the script's MoveSpeed. Bounce spawns a wave sprite under the
 * guardian head and drops it onto the floor. When the wave's animator reaches animation 6, the
 * boulder appears beside the wave and gets a second ScriptedMovement. A hop sequence then begins:
 * a big hop while the screen frame rate is cut to 30 and raised back toward 60, then a smaller
 * hop, each with landing dust.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.Screens;
using Owlboy.ScreenManagement.Animators;
using System;
using System.Linq;
using static GamedevUtility.Utility;

namespace Owlboy.GameMovements.Movements
{
    public class Guardian2Boulder : BaseEnemyMovement
    {
        private readonly ScriptedMovement script;
        private readonly FocusPointMovement focusPoint;
        private TextureSprite wave;
        private float ratio;
        private int offset;
        private bool flipped;
        private bool bounced;
        private bool impactStarted;
        private bool activated;
        private int fps;
        public Guardian2Boulder(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            // Optional leading "flipped" and "spat" arguments are removed in that order; the rest
            // become script commands, and an empty list yields a script from one empty command.
            if (args.Length > 0 && args[0] == "flipped")
            {
                flipped = true;
                args = args.Skip(1).ToArray();
            }
            if(args.Length > 0 && args[0] == "spat")
            {
                // A "spat" boulder stays hidden until the wave reveals it.
                self.Visible = false;
                args = args.Skip(1).ToArray();
            }

            if(args.Length != 0)
            {
                this.script = new ScriptedMovement(level, self, args);
            }
            else
            {
                this.script = new ScriptedMovement(level, self, new String[] { "" });
            }
            focusPoint = new FocusPointMovement(level.sprites, self, 300) { focusPointPriority = 100 };
            
            self.setOriginMiddle();
            self.SetCollisionDefinition(-20, -20, 40, 40);
            enemyDamage = 20;
            fps = 30;
            level.interactiveObjectList.Add(this);
            self.AddAnimator(focusPoint);
        }

        public bool Bouncing { get { return bounced; } }
        public void StartRolling()
        {
            activated = true;
        }
        public void Bounce(TextureSprite guardianHead)
        {
            if(!impactStarted)
            {
                wave = TextureSprite.CreateSprite("Levels\\Dungeon2\\sprBoink_899x186", 899, 186,guardianHead.X,guardianHead.Y - 60,"aboveLayer",level);
                // The origin at the top-right corner makes the wave extend left of the guardian
                // head.
                wave.origin = new Vector2(wave.Width, 0);
                var up = wave.Position;
                // Steps down 16 pixels until an obstacle tile, backs up one step, then moves 1
                // pixel at a time to the first obstacle row. Example: start at Y 100 with floor
                // from Y 170 reaches 180, backs up to 164, stops at 170, so wave.Y becomes 63.
                while (!level.col.IsObstacleTile(up.X, up.Y))
                {
                    up.Y += 16;
                }
                up.Y -= 16;
                while (!level.col.IsObstacleTile(up.X, up.Y))
                {
                    up.Y += 1;
                }
                wave.Y = up.Y - 107;
                wave.CreateAnimations(level, 7, true);
                wave.DefineAnimation(2, 0, 0, 0.06f, 1);
                wave.DefineAnimation(2, 0, 0, 0.06f, 2);
                wave.DefineAnimation(2, 0, 0, 0.06f, 3);
                wave.DefineAnimation(2, 0, 0, 0.06f, 4);
                wave.DefineAnimation(2, 0, 0, 0.06f, 5);
                wave.DefineAnimation(2, 0, 0, 0.06f, 6);
                wave.DefineAnimation(1, 0, 0, 0.06f, -1);
                wave.Animator.PlayAnimation(0);
                impactStarted = true;
            }
            
        }

        void CreateDust()
        {
            level.effects.CreateLandingDust(self.X, self.Y + 40,level.layerDictionary["aboveLayer"]);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) return;

            if(activated)
            {
                if(bounced)
                {
                    // Removes last frame's offset before applying the new one, so the hop never
                    // accumulates into the script's own Y.
                    self.Y += offset;

                    if(ratio <= 1f)
                    {
                        ratio += 0.015f;
                        // Progress slows away from the midpoint. At ratio 0.2 the adjustment
                        // clamps to 0.005, so ratio advances 0.01; at ratio 0.51 it is 0.002, so
                        // ratio advances 0.013.
                        var trueRatio = Math.Abs(ratio - 0.5f);
                        var mod = MathHelper.Clamp(trueRatio * 0.2f,0f,0.005f);
                        ratio -= mod;
                        offset = (int)Tween.ByFunction(0f, 200f, ratio, Tween.Hop);
                        // The frame rate stays at 30 for most of the big hop, then climbs by one
                        // per frame, capped at 60.
                        if(ratio < 0.7f)
                        {
                            GameInfo.ScreenManager.SetFrameRate(fps);
                        }
                        else
                        {
                            fps = Math.Min(fps + 1,60);
                            GameInfo.ScreenManager.SetFrameRate(fps);
                        }
                        
                    }
                    else if(ratio <= 2f)
                    {
                        // Dust is made on each frame while ratio is at most 1.2, at the start of
                        // the second hop.
                        if((ratio - 0.2f) <= 1f)
                        {
                            CreateDust();
                        }

                        ratio += 0.01f;
                        var trueRatio = Math.Abs(ratio % 1 - 0.5f);
                        var mod = MathHelper.Clamp(trueRatio * 0.2f, 0f,0.005f);
                        ratio -= mod;
                        // The smaller hop peaks at 40 pixels and uses only the fractional part of
                        // ratio.
                        offset = (int)Tween.ByFunction(0f, 40f, ratio % 1, Tween.Hop);
                    }
                    else
                    {
                        // Runs once: adding 0.6 pushes ratio past 2.6, so the boulder then simply
                        // stays at zero offset.
                        if((ratio - 0.6f) <= 2f)
                        {
                            CreateDust();
                            ratio += 0.6f;
                        }

                        offset = 0;
                    }
                    self.Y -= offset;
                }
                else if(wave != null && wave.Animator.CurrentAnimation == 6)
                {
                    // Sets the boulder 60 pixels inside the wave's left edge, since the wave's X
                    // is its right edge.
                    self.X = wave.X - wave.Width + 60;
                    self.Visible = true;
                    self.AddAnimator(new ScriptedMovement(level, self, new String[] { "speed: 0.5", "x:200000" }));
                    self.AddAnimator(new DeleteOffScreen(level,self));
                    CreateDust();
                    bounced = true;
                    level.cam.SetShakeAmount(3, 0.2f);
                    GameInfo.ScreenManager.AddScreen(new StopTimeScreen(level, 3));
                    wave.AddAnimator(new FadeOutAndDestroy(level, wave, 0.02f,0,false) { delaySteps = 60 });
                }

                script.Tick();
                // Spins by MoveSpeed/50 radians per frame, e.g. speed 5 gives 0.1, reversed when
                // flipped.
                if(!flipped)
                    self.angle += script.MoveSpeed / 50f;
                else
                    self.angle -= script.MoveSpeed / 50f;
            }
        }
    }
}
