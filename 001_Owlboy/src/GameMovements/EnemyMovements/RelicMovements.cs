/*
 * Holds two animators. Relic is a floating pickup with the largest zOrder; it fades in while
 * rising 16 units, bobs a few units, and owns 25 glow sprites that rotate as beams around it, each
 * following its position and reading its effectFactor. RelicTotem is an obstacle that stays
 * invisible and non-solid until Show. It finds the totem head, parts and ledge among the level's
 * interactors and attaches itself to the ledge. It then scripts a sequence that flickers the totem
 * white, drains the hero through the head, and fires a power shot that stuns the hero.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

using MathHelper = Microsoft.Xna.Framework.MathHelper;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Color = Microsoft.Xna.Framework.Color;
using DirectionPair = System.Collections.Generic.KeyValuePair<System.Func<System.Collections.Generic.IEnumerable<Owlboy.ScreenManagement.Animators.SpriteAnimator>, System.Collections.Generic.IEnumerable<Owlboy.ScreenManagement.Animators.SpriteAnimator>>, System.Func<System.Collections.Generic.IEnumerable<Owlboy.ScreenManagement.Animators.SpriteAnimator>, System.Collections.Generic.IEnumerable<Owlboy.ScreenManagement.Animators.SpriteAnimator>>>;
using System;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Renderers;
using System.Collections.Generic;
using Owlboy.GameMovements.EnvironmentMovements;
using Owlboy.Screens;
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class Relic : SpriteAnimator
    {
        /// <summary>
        /// One beam of the relic's glow. On a random timer it switches between shrinking to nothing
        /// and growing to full size, spinning at its own speed, with scale and alpha both
        /// multiplied by the relic's effectFactor.
        /// </summary>
        private class RelicGlowEffect : SpriteAnimator
        {
            private Relic relic;
            private bool fade;
            private int fadeDelay;
            private float scale;
            private float scaleFactor;
            private float rotateSpeed;
            private float alphaFactor;

            public RelicGlowEffect(Level level, TextureSprite self, Relic relic) : base(level, self)
            {
                this.relic = relic;
                // The origin lies outside the texture's left edge at about half its height, so
                // rotation sweeps the beam around a point beside it.
                self.SetOrigin(-12, 62);
                // The first toggle comes after a random delay, and about half the beams start out
                // fading, so the 25 beams are out of step from the start.
                fadeDelay = Utility.Randomize(120);
                fade = Utility.Randomize(100) < 50;

                scaleFactor = 1f;

                // Spin is 5 degrees plus a random amount, in a random direction; half of it is
                // applied per update.
                rotateSpeed = Geometry.Rad(5f + Utility.Randomize(5f));
                if (Utility.Randomize(100) < 50)
                    rotateSpeed = -rotateSpeed;

                self.angle = Geometry.Rad(Utility.Randomize(360));
                alphaFactor = 0.5f + Utility.Randomize(0.5f);
            }

            public override void Update(Sprite parent)
            {
                // Hidden or inactive beams return before base.Update, so Hide freezes them
                // entirely.
                if (!active || !self.Visible) return;
                // Nothing changes while effectFactor is 0, which holds until the relic's own
                // Update has ramped it up.
                if (relic.effectFactor > 0)
                {
                    if (fade)
                        scale = scale.StepTowards(0.025f, 0);
                    else
                        scale = scale.StepTowards(0.025f, 1);
                    // After each toggle, the next one waits 30 plus a random number of updates. A
                    // beam that is turning back on also gets a new spin, angle and brightness, so
                    // it reappears as a different beam.
                    fadeDelay--;
                    if (fadeDelay <= 0)
                    {
                        fade = !fade;
                        fadeDelay = 30 + Utility.Randomize(30);
                        if (!fade)
                        {
                            rotateSpeed = Geometry.Rad(3f + Utility.Randomize(3f));
                            if (Utility.Randomize(100) < 50)
                                rotateSpeed = -rotateSpeed;
                            self.angle = Geometry.Rad(Utility.Randomize(360));
                            scaleFactor = 1f;
                            alphaFactor = 0.5f + Utility.Randomize(0.5f);
                        }
                    }
                    // Example: scale 1, scaleFactor 1 and effectFactor 0.5 give a sprite scale of
                    // 0.25, and alpha is effectFactor times alphaFactor.
                    float effect = (scale * scaleFactor * relic.effectFactor);
                    self.SetScale((effect) * 0.5f);
                    self.Alpha = relic.effectFactor * alphaFactor;
                    self.angle += rotateSpeed * 0.5f;
                }
                base.Update(parent);
            }
        }

        private float appearFactor;
        private int flashDelay;
        private int bobTicks;
        private List<RelicGlowEffect> relicGlowList;
        /// <summary>
        /// Shared ramp read by every glow beam. Relic.Update raises it 0.05 per update, so the
        /// beams reach full strength about 20 visible updates in.
        /// </summary>
        public float effectFactor;

        private bool m_glow;
        /// <summary>
        /// Setting Glow shows or hides all beams at once. Show re-enables the beams only when Glow
        /// is true, while Hide hides them without changing Glow.
        /// </summary>
        public bool Glow
        {
            get { return m_glow; }
            set
            {
                m_glow = value;
                foreach (var glow in relicGlowList)
                {
                    glow.self.Visible = value;
                }
            }
        }

        public Relic(Level level, TextureSprite self) : base(level, self)
        {
            self.spriteID = "Relic";
            self.setOriginMiddle();
            self.zOrder = int.MaxValue;

            var anim = new LightweightAnimator(level, self, 12, 0.09f, false, true);
            self.AddAnimator(anim);

            // The full-color shader is loaded now but applied only while the SetFlashDelay
            // countdown runs.
            self.Shader = new FullColorShader(_spriteHandler);
            self.Shader.LoadEffect();

            const int numEffectSprites = 25;
            relicGlowList = new List<RelicGlowEffect>();
            // Each beam gets its own sprite on the relic's layer, with ID "RelicGlow" plus its
            // index, and a glow effect that keeps a reference back to this relic.
            for (int i = 0; i < numEffectSprites; i++)
            {
                string file = "smallerSearchLight_372x125";
                TextureSprite sprite = TextureSprite.CreateSprite(level, file, 372, 125, self.Layer, true);
                sprite.spriteID = self.spriteID + "Glow" + i;
                var glow = new RelicGlowEffect(level, sprite, this);
                glow.AddTo(sprite);
                relicGlowList.Add(glow);
            }
            // A random start for the bob counter keeps several relics from bobbing in sync.
            bobTicks = Utility.Randomize(10000);
            // Glow is set through the property so every beam starts visible.
            Glow = true;
        }

        public void ShowInstant()
        {
            // Show resets appearFactor to 0; setting it to 1 afterwards skips the fade-in and the
            // rise.
            Show();
            appearFactor = 1;
        }
        public void Show()
        {
            self.Visible = true;
            appearFactor = 0;
            if (Glow)
            {
                foreach (var glow in relicGlowList)
                {
                    glow.self.Visible = true;
                    glow.active = true;
                }
            }
        }

        public void Hide()
        {
            self.Visible = false;
            foreach (var glow in relicGlowList)
            {
                glow.self.Visible = false;
                glow.active = false;
            }
        }

        public void SetFlashDelay(int f)
        {
            flashDelay = f;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active || !self.Visible) return;

            // A delay of f keeps the flash on for f - 1 updates, because UseEffect is cleared on
            // the update the counter reaches 0. For example, 5 gives 4 flashing updates and 1
            // gives none.
            if (flashDelay > 0)
            {
                flashDelay--;
                self.UseEffect = (flashDelay > 0);
            }
            // appearFactor rises 0.01 per update, so the fade-in and the 16-unit rise each take
            // about 100 updates.
            appearFactor = appearFactor.StepTowards(0.01f);
            self.Alpha = appearFactor;
            bobTicks++;

            // Example: halfway, at appearFactor 0.5, EaseOutSine gives about 0.71 of -16, cast to
            // -11, so the rise slows toward its end.
            int appearOffset = (int)Tween.ByFunction(0, -16, appearFactor, Tween.EaseOutSine);
            // Using bobTicks / 20 as the angle gives a bob of 3 units either way, with a period of
            // about 126 updates.
            int sineOffset = (int)(Geometry.Sin(bobTicks / 20f) * 3);

            self.offsetY = appearOffset + sineOffset;
            effectFactor = effectFactor.StepTowards(0.05f);
            foreach (var glow in relicGlowList)
            {
                // Beams are placed at the relic's drawn position, offsetY included, so they rise
                // and bob with it.
                glow.self.SetPosition(self.X, self.Y + self.offsetY);
            }
        }
    }

    class RelicTotem : BaseEnemyMovement
    {
        /// <summary>
        /// A single white blend shader is assigned to the head and every part, so one Alpha value
        /// drives them all together.
        /// </summary>
        private readonly BlendColorShader blend;

        // trigger flicker to white effect
        private bool flickerToWhite;
        private float flickerAlpha;

        // get interactors once when gameplay starts
        private TotemHead head;
        private TotemPart[] parts;
        private TotemLedge ledge;

        public RelicTotem(Level level, TextureSprite self) : base(level, self)
        {
            blend = new BlendColorShader(_spriteHandler, Color.White, 0f);

            var powerRush = new TotemPowerRush(level, self);
            self.AddAnimator(powerRush);

            self.Alpha = 0;

            // The first defined rectangle is in level coordinates; subtracting the sprite position
            // makes it an obstacle rectangle relative to the sprite.
            Rectangle onlyPart = self.definedRectangles[0].WithOffset(-self.Pos);
            self.SetObstacleRect(onlyPart);
            // The totem is registered as an obstacle and an interactor now, but it stays
            // invisible, non-solid and inactive until Show.
            self.ObstacleEnabled = false;
            level.AddToObstacleList(self);
            level.AddToInteractors(this);
            active = false;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            GetInteractors();
        }

        private void GetInteractors()
        {
            // Each cached reference is looked up only while it is still null, so calls from both
            // LoadAdditionalContent and Show fetch it once.
            if (head == null)
                head = level.Interactors.Is<TotemHead>();

            if (parts == null)
                parts = level.Interactors.Are<TotemPart>().ToArray();

            if (ledge == null)
                ledge = level.Interactors.Is<TotemLedge>();

            var onlyLedge = level.Interactors.Is<TotemLedge>();
            // Checks this totem's own animators before linking, so it attaches to the ledge
            // only once.
            if (!self.HasAnimator<RelativePositioner>())
            {
                var positioner = new RelativePositioner(level, self, onlyLedge.self);
                self.AddAnimator(positioner);
                onlyLedge.self.addLinkedSprite(self);
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (flickerToWhite)
            {
                float step = 1/240f;
                // flickerAlpha climbs 1/240 per update toward 0.5, which takes 120 updates. The
                // applied alpha jitters around it by about 0.05 and is clamped to 0..1.
                flickerAlpha = flickerAlpha.StepTowards(step, 0.5f);

                // The blend shader is assigned to the head and every part again on each flickering
                // update.
                head.self.Shader = blend;
                head.self.UseEffect = true;
                foreach (var part in parts)
                {
                    part.self.Shader = blend;
                    part.self.UseEffect = true;
                }
                blend.Alpha = Utility.Clamp(flickerAlpha - 0.05f + Utility.Randomize(0.1f), 0, 1);
            }
        }

        public int NumSolved
        {
            // Counts the parts sitting on their final animation. parts must already be fetched by
            // GetInteractors, which LoadAdditionalContent and Show both call.
            get
            {
                int sum = 0;
                foreach (TotemPart part in parts)
                {
                    if (part.IsOnFinalAnim) sum++;
                }
                return sum;
            }
        }

        public void FlickerToWhite()
        {
            flickerToWhite = true;
        }

        public void KillOtus()
        {
            // Starts the drain animator on the head. It then stops the flicker by leaving the
            // blend shader in place with UseEffect off, so the head and parts draw normally.
            var sucking = new TotemSuckingLifeOutOfOtus(level, head.self);
            sucking.LoadAdditionalContent();
            sucking.Start();
            head.self.AddAnimator(sucking);

            flickerToWhite = false;
            head.self.Shader = blend;
            head.self.UseEffect = false;
            foreach (var part in parts)
            {
                part.self.Shader = blend;
                part.self.UseEffect = false;
            }
        }

        public void EndSuck()
        {
            // Relies on KillOtus having already added the drain animator to the head.
            var sucking = head.self.MustGetAnimator<TotemSuckingLifeOutOfOtus>();
            sucking.Fade();
        }

        public void ImbueOtus()
        {
            AudioManager.PlaySound("RelicImbueOtus", "chargedShotShort");
            // The shot starts at a fixed offset from the head and aims 10 units left of and 30
            // units above the hero's position at this moment.
            var start = head.self.Pos.WithOffset(65, 87);
            var textureSpr = TextureSprite.CreateSprite(level, "sprWhiteCircle_64x64", 64, 64, start, level.spriteLayer);
            textureSpr.setOriginMiddle();
            var power = new PowerForOtus(level, textureSpr, textureSpr.Pos, level.hero.Pos.WithOffset(-10, -30));
            textureSpr.AddAnimator(power);
            level.cam.SetWildShake(20, 0.2f, 3, Geometry.Rad(180));
        }

        public void Show()
        {
            GetInteractors();
            self.Alpha = 1;
            self.ObstacleEnabled = true;
            ledge.Show();
            head.Show();
            foreach (TotemPart part in parts)
            {
                part.Show();
            }
        }

        private class PowerForOtus : SpriteAnimator
        {
            private readonly Vector2 start;
            private readonly Vector2 target;
            private float approachRatio;

            public PowerForOtus(Level level, TextureSprite self, Vector2 start, Vector2 target) : base(level, self)
            {
                this.start = start;
                this.target = target;
                approachRatio = 0;
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);
                if (!active) return;

                // approachRatio grows 0.1 per update, so the straight-line flight takes about ten
                // updates toward a target fixed at creation.
                approachRatio += 0.1f;
                var pos = Tween.ByFunction(start, target, approachRatio, Tween.LinearTween);
                self.SetPosition(pos);

                // On arrival the shot is deactivated and destroyed, and the hit is applied once:
                // hit lines and shake at the target, a stun, a 10-unit push left, a flash
                // countdown of 7, and a StopTimeScreen created with 5.
                if (approachRatio >= 1)
                {
                    active = false;
                    self.destroy();
                    level.effects.CreateHitLines(target.X, target.Y, 4);
                    level.cam.SetWildShake(10, 0.2f, 3);

                    level.heroMove.StunHero(210f, 4f);
                    level.hero.X -= 10;
                    level.heroMove.flashingDelay = 7;
                    level.hero.UseEffect = true;

                    var screen = new StopTimeScreen(level, 5);
                    GameInfo.ScreenManager.AddScreen(screen, -1);
                }
            }
        }
    }
}
