/*
 * Makes the lava relic a pull object the hero can grab, with an overlay and three glow sprites
 * that pulse around it. The constructor registers it as an NPC, which is where RastaLavaRelic
 * finds it. LoadAdditionalContent either destroys it once the guardian flag is set or builds the
 * overlays. Each Update advances two triangle-wave factors that set the overlays' alpha, and keeps
 * the overlay, orb and beam at the relic's vertical offset so they follow when another movement
 * lifts the relic. Interact moves the relic onto the hero's layer and ReleaseGrab moves it back.
 */
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class RelicLava : PulleyObject
    {
        // Own
        private TextureSprite sprOverlay;
        private TextureSprite sprGlowOrb;
        private TextureSprite sprGlowBeam;
        private TextureSprite sprGlowStatue;
        /// <summary>
        /// Both factors run from 0 to 2 and wrap; the different start values keep the two pulses
        /// 0.3 out of step.
        /// </summary>
        private float glowFactor;
        private float beamFactor;

        private ShakerMovement shakeMove;
        private SpriteList origLayer;

        public RelicLava(Level level, TextureSprite self)
            : base(level, self)
        {
            this.glowFactor = 0.3f;
            this.beamFactor = 0f;

            level.AddToNpcList(this.self);
            self.SetCollisionDefinition(0, 0, self.Width, self.Height);

            this.IsFlyingInteraction = true;
            this.MaxPullHp = -1;

            this.shakeMove = new ShakerMovement(level, self);
            self.AddAnimator(shakeMove);

            this.HeroOffsetX = self.Width / 2;
            this.HeroOffsetY = 34;
        }

        public override void LoadAdditionalContent()
        {
            bool guardianStarted = level.Flags.ContainsKey("dungeon2/guardianStart");
            if (guardianStarted)
            {
                // With the flag set, the relic is removed, none of the overlays are made, and base
                // loading is skipped too.
                self.destroy();
                return;
            }
            else
            {
                sprOverlay = TextureSprite.CreateSprite(level, "Levels\\Dungeon2\\_Relic\\relicOverlay", 32, 24, self.X,
                    self.Y, self.Layer, true);

                SpriteList screwFront = this.level.layerDictionary["screwFront"];
                SpriteList bg = this.level.layerDictionary["background"];

                this.sprGlowOrb = TextureSprite.CreateSprite(level, "Levels\\Dungeon2\\_Relic\\glowOrb", 31, 26,
                    this.self.X, this.self.Y, bg, true);
                this.sprGlowBeam =
                    TextureSprite.CreateSprite(this.level, "Levels\\Dungeon2\\_Relic\\glowBeam", 15, 64, this.self.X + 8,
                        this.self.Y - 24, bg, true);
                this.sprGlowStatue = TextureSprite.CreateSprite(level, "Levels\\Dungeon2\\_Relic\\statueOverlay",
                    147, 58, this.self.X - 58, this.self.Y + 2, screwFront, true);

                // Saved so ReleaseGrab can put the relic back after Interact moves it onto the
                // hero's layer.
                this.origLayer = self.Layer;
            }

            base.LoadAdditionalContent();
        }

        public override void Interact()
        {
            this.self.Layer = level.hero.Layer;
            // One above the hero, so the carried relic draws in front of it.
            this.self.zOrder = level.hero.zOrder + 1;

            this.grabbed = true;
            HeroPullMove heroPullMove = new HeroPullMove(this.level, this.level.heroMove, this);
            heroPullMove.checkReleaseBtn = false;
            this.level.hero.AddAnimator(heroPullMove);

            AudioManager.PlaySound("RelicLavaInteract", "sndHit");
            TextureSprite spriteAnimationEffect = EffectCreator.CreateSpriteAnimationEffect(this.level,
                "Effects\\sprPickupEffect_67x26_strip7", this.level.hero.X,
                this.level.hero.Y - 32, 0.08f, this.level.spriteLayer, 0f, false, 0f);
            // A very large zOrder so the pickup effect draws over the sprites around it.
            spriteAnimationEffect.zOrder = 100000000;
            spriteAnimationEffect.setOriginMiddle();
            this.level.heroMove.CarryingSprite = this.self;
            this.level.TooltipCheck("release");
        }

        public override void ReleaseGrab()
        {
            // Clears any offset still set on the sprite before it returns to its original layer.
            self.offsetX = 0;
            self.offsetY = 0;
            self.Layer = this.origLayer;
            base.ReleaseGrab();
        }

        public override void CreatePullEffect()
        {
            AudioManager.PlaySound("RelicLavaCreatePullEffect", "break");
            this.shakeMove.SetShakeAmount(0f, 2f);
            base.CreatePullEffect();
        }

        public override void Update(Sprite parent)
        {
            // Each factor gains 0.008 per update, so a full 0-to-2 cycle takes 250 updates.
            this.glowFactor += 0.008f;
            this.beamFactor += 0.008f;
            // The statue overlay is left out here, so it stays put while the others follow the
            // relic's lift.
            this.sprOverlay.offsetY = self.offsetY;
            this.sprGlowOrb.offsetY = self.offsetY;
            this.sprGlowBeam.offsetY = self.offsetY;

            if (this.grabbed)
            {
                if (Input.mouseControl)
                {
                    this.level.guiUpdater.SetTooltipRight("release", "mouseRight", "", false, false, false);
                }
                else
                {
                    this.level.guiUpdater.SetTooltipLeft("release", "LT", "", false, false, false);
                }
            }

            this.UpdateGlow();
            this.UpdateBeamGlow();

            base.Update(parent);
        }

        public void UpdateGlow()
        {
            if (this.glowFactor >= 2f)
            {
                this.glowFactor = 0f;
            }

            float glowAlpha;
            // Triangle wave: from 0 to 1 the alpha eases up, and from 1 to 2 it eases back down on
            // the mirrored value. Example: 1.5 gives 2 - 1.5 = 0.5 through EaseInSine.
            if (this.glowFactor > 1f)
            {
                glowAlpha = Tween.ByFunction(0f, 1f, 2f - this.glowFactor, Tween.EaseInSine);
            }
            else
            {
                glowAlpha = Tween.ByFunction(0f, 1f, this.glowFactor, Tween.EaseOutSine);
            }

            this.sprOverlay.Alpha = glowAlpha;
            // The orb and the statue share half of the overlay's alpha.
            this.sprGlowOrb.Alpha = glowAlpha * 0.5f;
            this.sprGlowStatue.Alpha = this.sprGlowOrb.Alpha;
        }

        public void UpdateBeamGlow()
        {
            if (this.beamFactor >= 2f)
            {
                this.beamFactor = 0f;
            }

            float beamAlpha;
            if (this.beamFactor > 1f)
            {
                beamAlpha = Tween.ByFunction(0f, 1f, 2f - this.beamFactor, Tween.EaseInSine);
            }
            else
            {
                beamAlpha = Tween.ByFunction(0f, 1f, this.beamFactor, Tween.EaseOutSine);
            }

            // The beam peaks at 0.4 alpha, the top of its wave.
            this.sprGlowBeam.Alpha = beamAlpha * 0.4f;
            if (this.beamFactor >= 2f)
            {
                this.beamFactor = 0f;
            }
        }
    }
}
