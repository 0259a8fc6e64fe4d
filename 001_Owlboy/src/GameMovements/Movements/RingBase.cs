/*
 * Shared logic for a collectible ring worth three copper coins. The ring is drawn through a
 * solid-color flash shader and has an overlay sprite that follows it, plus a shrunken hit box that
 * tracks it. A frame-stepped gather effect shrinks and recolors the ring, bursts it into
 * particles, then pays coins and records the ring's id in the player's collected rings. The
 * constructor builds the ring and shader, and LoadAdditionalContent adds the overlay and watches
 * the ring's own sprite. Update runs the flash countdown and the scale easing, which subclasses
 * drive by setting flashDelay and targetScale.
 */
using System;
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Shaders;

using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.Movements
{
    public class RingBase : SpriteAnimator, ICoinSpawner, ISpriteWatcher
    {
        protected TextureSprite sprOverlay;

        protected Rectangle colRect;
        protected int flashDelay;
        protected float currentScale;
        protected float targetScale;

        protected float angle;

        protected FullColorShader shader;
        protected Status status;
        protected int oldEffectFrame;
        protected float currentEffectFrame;

        public RingBase(Level level, TextureSprite self) : base(level, self) 
        {
            // A ring without an id gets one from the level's file name and ring number. That id is
            // what marks the ring as collected in the player info.
            if(Utility.IsNull(self.spriteID))
                self.spriteID = level.fileName + "Ring" + Level.GetRingNumber;

            // An already collected ring is destroyed before its shader or overlay exist, which is
            // why LoadAdditionalContent checks ShouldDelete first.
            if(level.CurrentPlayerInfo.currentRings.Contains(this.self.spriteID)) 
            {
                self.destroy();
                return;
            }

            self.CreateAnimations(level, 1, false, null);
            self.DefineAnimation(2, -1, 0, 0.12f, -1);

            // The hit box is the sprite size shrunk by 8 pixels on every side and centered on the
            // ring position. For example, a 64x48 ring gets a 48x32 box starting at X-24, Y-16.
            colRect = new Rectangle(-self.Width/2, -self.Height/2, self.Width, self.Height);
            colRect.Inflate(-8, -8);
            colRect.X = self.X - colRect.Width/2;
            colRect.Y = self.Y - colRect.Height/2;

            // One shader instance is shared by the ring and its overlay, so a color or Active
            // change flashes both.
            shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);

            self.TexRenderer.shader = shader;            
            self.TexRenderer.shader.LoadEffect();

            currentScale = 1.0f;
            targetScale = 1.0f;

            // -1 means no effect is running; the effect helpers only advance the counter while it
            // differs from -1.
            currentEffectFrame = -1;
            oldEffectFrame = -1;

            status = Status.None;
        }

        public override void LoadAdditionalContent()
        {
            if(!self.ShouldDelete()) 
            {
                string spriteName = self.TexRenderer.textureName[0];

                // The overlay uses the ring's texture name with Overlay appended and matches its
                // size, flip, angle and origin. The maximum zOrder draws it above everything else
                // on the layer.
                sprOverlay = TextureSprite.CreateSprite(level, spriteName+"Overlay", self.Width, self.Height, self.X, self.Y, level.spriteLayer, true);
                sprOverlay.CreateAnimations(level, 1);
                sprOverlay.DefineAnimation(2, -1, 0, 0.12f, -1);
                sprOverlay.zOrder = int.MaxValue;
                sprOverlay.TexRenderer.shader = shader;
                sprOverlay.TexRenderer.shader.LoadEffect();
                sprOverlay.flipped = self.flipped;
                sprOverlay.angle = self.angle;
                sprOverlay.origin = self.origin;

                // Watching its own sprite lets RegisterMovement and DeleteSprite move and destroy
                // the overlay together with the ring.
                self.AddWatcher(this);

                // This angle tilts the particle burst. Sloped rings use 225 degrees plus their own
                // rotation, horizontal ones use 0, and all others use 90 degrees.
                if(spriteName.Contains("sloped"))
                    angle = Utility.ToRadians(225) + self.angle;
                else
                    angle = spriteName.Contains("horizontal") ? 0 : Utility.ToRadians(90);
            }
            base.LoadAdditionalContent();
        }

        /// <summary>
        /// Starts the gather effect. A ring outside the view is destroyed and paid out at once;
        /// otherwise UpdateGatherEffect pays at its fifth step.
        /// </summary>
        public virtual void GatherRing()
        {
            status = Status.Gathered;
            currentEffectFrame = 0;

            if(!self.IsInsideView(level)) 
            {
                self.destroy();
                sprOverlay.destroy();
                level.CoinMaker.GetCoin(3);
                level.CoinMaker.SaveCoinValue(3);
                level.CurrentPlayerInfo.currentRings.Add(self.spriteID);
            }
        }

        protected virtual void UpdateGatherEffect()
        {
            // The counter grows by 0.2 per update, so each whole step lasts five updates and step
            // 5 arrives after 25 updates. A step's case runs only once, when its floor first
            // differs from oldEffectFrame.
            if(currentEffectFrame != -1) 
            {
                currentEffectFrame += 0.2f;

                int floatVal = Utility.Floor(currentEffectFrame);
                if(floatVal != oldEffectFrame) 
                {
                    switch(floatVal) 
                    {
                        case 1:
                        {
                            // Scale eases 0.01 per update in Update, so in the roughly 20 updates
                            // left before step 5 the ring only shrinks to about 0.8.
                            targetScale = 0.5f;
                            shader.color = new Color(230, 222, 0);
                        }
                        break;
                        case 2:
                        {
                            shader.color = new Color(25, 178, 0);
                        }
                        break;
                        case 3:
                        {
                            shader.color = new Color(0, 123, 75);
                        }
                        break;
                        case 5:
                        {
                            if(self.IsInsideView(level)) 
                            {
                                var particles = level.GetRingParticles();

                                // Particle starts lie on an ellipse with radii 43 and 12 around
                                // the sprite center, stepping by π/11.5 over a full turn. Each
                                // point is rotated by angle about the center, and its particle is
                                // launched in direction angle plus the step angle.
                                for(float spikeAngle = 0; spikeAngle <= MathHelper.TwoPi; spikeAngle += MathHelper.Pi / 11.5f) 
                                {
                                    // World-space center of the sprite: position plus half size
                                    // minus origin.
                                    float cx = self.X + (self.Width  / 2) - self.origin.X;
                                    float cy = self.Y + (self.Height / 2) - self.origin.Y;

                                    float dx = cx + Geometry.Cos(spikeAngle) * 43;
                                    float dy = cy + Geometry.Sin(spikeAngle) * 12;

                                    float sin = Geometry.Sin(angle);
                                    float cos = Geometry.Cos(angle);

                                    float rx = cx + cos * (dx - cx) - sin * (dy - cy);
                                    float ry = cy + sin * (dx - cx) + cos * (dy - cy);

                                    particles.CreateNewParticle((int)rx, (int)ry, angle + spikeAngle, 1, 0.04f + Utility.Randomize(0.05f));
                                }
                            }

                            // Destroying and paying out happen even when the ring is out of view;
                            // only the burst is skipped.
                            self.destroy();
                            sprOverlay.destroy();
                            level.CoinMaker.GetCoin(3);
                            level.CoinMaker.SaveCoinValue(3);
                            level.CurrentPlayerInfo.currentRings.Add(self.spriteID);
                        }
                        break;
                    }
                    oldEffectFrame = floatVal;
                }
            }
        }

        public override void Update(Sprite parent)
        {
            if(!active)
                return;

            // Counts a flash down and turns the shader off on the update the counter reaches zero.
            // With flashDelay 7 the flash stays on for six updates and ends on the seventh.
            if(flashDelay > 0) 
            {
                flashDelay--;
                shader.Active = (flashDelay > 0);
            }

            // Other animators may move the ring, so the hit box is re-centered on it every update.
            colRect.X = self.X - colRect.Width/2;
            colRect.Y = self.Y - colRect.Height/2;

            base.Update(parent);

            // Scale eases by 0.01 per update and is applied to the ring and overlay together;
            // going from 1.0 to 0.5 takes 50 updates.
            if(currentScale != targetScale) 
            {
                currentScale = Utility.StepTowards(currentScale, 0.01f, targetScale);
                self.SetScale(currentScale);
                sprOverlay.SetScale(currentScale);
            }
        }

        /// <summary>
        /// These coin counts, reported through ICoinSpawner, match the three coins that gathering
        /// pays.
        /// </summary>
        public int NumCopper { get { return 3; } }
        public int NumSilver { get { return 0; } }  
        public int NumBlue { get { return 0; } }

        public string FlagId { get { return self.spriteID; } }

        /// <summary>
        /// Called when the watched ring sprite moves; it copies the ring's precise position onto
        /// the overlay.
        /// </summary>
        public void RegisterMovement(Sprite spr)
        {
            sprOverlay.SetPosition(spr.PrecisePos);
        }

        /// <summary>
        /// Called when the watched ring sprite is deleted, so the overlay is removed with it.
        /// </summary>
        public void DeleteSprite(Sprite spr)
        {
            sprOverlay.destroy();
        }

        /// <summary>
        /// RingBase itself only sets None and Gathered; Highlighted and Fail come from subclasses.
        /// </summary>
        protected enum Status
        {
            None,
            Highlighted,
            Fail,
            Gathered
        }
    }
}
