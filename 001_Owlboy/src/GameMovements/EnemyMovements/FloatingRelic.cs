/*
 * Shows a floating relic whose color comes from the "color" argument, defaulting to red. It does
 * this by creating a second sprite with the matching strip and attaching a Relic animator to it.
 * This sprite and the created one share zOrder -100. Show, Take and Hide switch the created
 * sprite's alpha and the Relic's visibility. While that alpha is above zero, Update spawns glow
 * particles from a pool of 20, every 20 frames plus a random extra from Utility.Randomize(20).
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class FloatingRelic : SpriteAnimator
    {
        private readonly Pool<ReuseSprite> glowParticles;
        private readonly Relic relic;
        private readonly TextureSprite spr;
        private int delay;

        public FloatingRelic(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            var color = args.GetMaybe<string>("color").OrElse("red");
            var resourceName = @"Items\Relics\";
            switch (color)
            {
                case "red":
                    resourceName += @"RedRelic_45x45_strip24";
                    break;
                case "blue":
                    resourceName += @"BlueRelic_45x45_strip24";
                    break;
                case "green":
                    resourceName += @"GreenRelic_45x45_strip24";
                    break;
                default:
                    // Any value other than red, blue or green throws, so level data must use one
                    // of these three.
                    throw new Exception("Unhandled Relic color.");
            }

            spr = TextureSprite.CreateSprite(level, resourceName, 45, 45, self.X, self.Y, self.Layer, true);

            self.zOrder = -100;
            spr.zOrder = self.zOrder;
            self.Layer.sortList = true;

            relic = new Relic(level, spr);
            relic.Glow = false;
            // The created sprite's ID is this sprite's ID plus "Real", so the two stay distinct.
            spr.spriteID = self.spriteID + @"Real";
            
            spr.AddAnimator(relic);
            glowParticles = new Pool<ReuseSprite>(20, level.effects.PremakeGlowParticle);
        }

        public void Show()
        {
            spr.Alpha = 1f;
            relic.ShowInstant();
            
            // There is no flash in the level's first ticks, so a relic shown at load appears
            // without one.
            if (level.ticks > 2)
            {
                level.MainGameFrame.SetScreenFlashEffect(Color.White, 1f, .08f);
            }
        }

        public void Take()
        {
            Hide();
            // Take flashes and plays its sound every time, unlike Show.
            level.MainGameFrame.SetScreenFlashEffect(Color.White, 1f, .08f);
            AudioManager.PlaySound("FloatingRelicTake", "knifeHit");
        }

        public void Hide()
        {
            spr.Alpha = 0;
            relic.Hide();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // A hidden relic spawns nothing, and delay holds its value until the relic is visible
            // again.
            if (spr.Alpha <= 0)
            {
                return;
            }
            
            delay--;
            if (delay <= 0)
            {
                var position = spr.Pos.WithInflate(15f, 15f);
                var created = glowParticles.PlaceParticle(position, self.Layer);
                if (created.HasValue)
                {
                    // zOrder 2000 sorts the particle far from the relic's -100.
                    created.Value.self.zOrder = 2000;
                }

                delay = 20 + Utility.Randomize(20);
            }
        }
    }
}
