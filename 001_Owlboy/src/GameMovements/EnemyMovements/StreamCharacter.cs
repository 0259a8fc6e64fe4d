/*
 * Drives three podcast characters built on one shared base, plus two small effects.
 * StreamCharacter swaps the sprite's textures for a character's set and defines eight animations
 * in the same order as those textures. It also adds gravity and creates a podcastMobile sprite
 * with a separate back piece, both of which follow the character in Update. Each subclass supplies
 * its texture names, frame counts and pad number. Exhaust is a short-lived smoke puff that rises
 * and zooms out, and StretchTweenEffect squashes a sprite's drawn size once per PerformStretch
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements {
    public class StreamCharacter : SpriteAnimator {

        public static void ReplaceTextures(TextureSprite self, Dictionary<string, string> textures) {
            // Each lookup throws if its key is missing, so every character dictionary needs
            // baseDir, idle, contemplateAnim, laughAnim, talkAnim and worriedAnim.
            var pre = textures["baseDir"];
            var idle = pre + textures["idle"];
            var contemplateAnim = pre + textures["contemplateAnim"];
            var laughAnim = pre + textures["laughAnim"];
            var talkAnim = pre + textures["talkAnim"];
            var worriedAnim = pre + textures["worriedAnim"];
            // The single-frame poses use fixed names under baseDir, not the dictionary's
            // contemplate, laugh and worried entries.
            var contemplate = pre + "contemplate";
            var laugh = pre + "laugh";
            var worried = pre + "worried";
            // This order must match the DefineAnimation calls in the constructor, which name the
            // same eight animations in the same sequence; every frame is 100x120.
            var names = new[] {idle, contemplate, contemplateAnim, laugh, laughAnim,
                talkAnim, worried, worriedAnim };
            self.SetNewTexture(100, 120, names.ToList());
        }


        public StreamCharacter(Level level, TextureSprite self,
            Dictionary<string, string> textures, int padId, int contemplateFrames, int laughFrames, int talkFrames, int worriedFrames, int baseOffset = 0) : base(level, self) {
            // Numbers outside 1 to 4 leave padId at its default value, PlayerIndex.One.
            switch (padId) {
                case 1:
                    this.padId = PlayerIndex.One;
                    break;
                case 2:
                    this.padId = PlayerIndex.Two;
                    break;
                case 3:
                    this.padId = PlayerIndex.Three;
                    break;
                case 4:
                    this.padId = PlayerIndex.Four;
                    break;
            }

            ReplaceTextures(self, textures);

            anim = self.CreateAnimations(level);
            // The frame counts come from the subclass and must match the strip lengths in its
            // texture names.
            self.DefineAnimation(1, "idle");
            self.DefineAnimation(1, "contemplate");
            self.DefineAnimation(contemplateFrames, "contemplateAnim");
            self.DefineAnimation(1, "laugh");
            self.DefineAnimation(laughFrames, "laughAnim");
            self.DefineAnimation(talkFrames, "talk");
            self.DefineAnimation(1, "worried");
            self.DefineAnimation(worriedFrames, "worriedAnim");

            self.UpdateOffscreen = true;
            self.zOrder = BaseZOrder;
            self.setOriginBottom();
            // baseOffset shifts the 20x19 collision box vertically; DorlavikMovement passes -4,
            // which puts the top of the box at -60.
            self.SetCollisionDefinition(-8, -56 + baseOffset, 20, 19);

            grav = MovementCreator.CreateGravityMovement(self, level);
            grav.ShadowRender = level.shadowRender;
            self.AddAnimator(grav);

            podcastMobile = TextureSprite.CreateSprite(level, "Podcast\\podcastMobile_69x42", 69, 42,
                self.X, self.Y, self.Layer);
            // The mobile draws 1000 above the character's base order, and its back piece draws
            // 1000 below it.
            podcastMobile.zOrder = BaseZOrder + 1000;
            podcastMobile.setOriginBottom();
            podcastMobile.AddOriginY(10);
            podcastMobile.AddAnimator(new LightweightAnimator(level, podcastMobile, 8, 0.06f, false, true));

            mobileBack = TextureSprite.CreateSprite(level, "Podcast\\podcastMobileBack_39x4", 39, 4,
                self.X, self.Y, self.Layer);
            mobileBack.zOrder = BaseZOrder - 1000;
            mobileBack.SetOrigin(mobileBack.Width / 2, podcastMobile.Height + 10);

            // Both pieces start hidden; MobileActivated shows or hides them.
            mobileBack.Visible = podcastMobile.Visible = false;

            // This static counter is shared by every StreamCharacter and gives each new one a base
            // order 1000 higher than the last.
            BaseZOrder += 1000;
        }

        /// <summary>
        /// The mobile's visibility is the state itself. The setter does nothing when the value is
        /// unchanged. Otherwise it plays a smoke effect from frame 2, shows or hides both pieces
        /// and turns gravity off while the mobile is shown.
        /// </summary>
        private bool MobileActivated {
            get => podcastMobile.Visible;
            set {
                if (value != podcastMobile.Visible) {
                    var smokeEffect = TextureSprite.CreateSprite(level, "teleporteffect",
                        139, 116, self.X, self.Y, self.Layer);
                    smokeEffect.setOriginBottom();
                    smokeEffect.zOrder = int.MaxValue;
                    var anim = new LightweightAnimator(level, smokeEffect, 13, 0.06f, true, false);
                    anim.CurrentFrame = 2;
                    smokeEffect.AddAnimator(anim);
                    podcastMobile.Visible = mobileBack.Visible = value;
                    grav.active = !value;
                    pos = self.Pos;
                    offset = Vector2.Zero;
                }
            }
        }

        protected void CheckGamePad(GameButtons buttons) {
        }

        public override void Update(Sprite parent) {
            base.Update(parent);
            // Both mobile pieces copy the character's position, angle and flip every frame, so
            // they stay in place even while hidden.
            podcastMobile.SetPosition(self.Position);
            mobileBack.SetPosition(self.Position);
            podcastMobile.angle = self.angle;
            mobileBack.angle = self.angle;
            podcastMobile.flipped = self.flipped;
            mobileBack.flipped = self.flipped;
        }

        private Gravity grav;
        private TextureSprite podcastMobile, mobileBack;
        private PlayerIndex padId;
        private TextureSpriteAnimator anim;
        private static int BaseZOrder = 0;

        //Podcast Mobile stuff
        private Vector2 pos;
        private Vector2 offset;
        private int speed;
        private int timeFlying;
        private float sinStep;
    }

    public class DorlavikMovement : StreamCharacter {

        /// <summary>
        /// Uses pad 1, frame counts 13, 6, 14 and 14 for contemplate, laugh, talk and worried, and
        /// a -4 collision offset.
        /// </summary>
        public DorlavikMovement(Level level, TextureSprite self) : base(level,
            self, Textures, 1, 13, 6, 14, 14, -4) {
            self.spriteID = "Dorlavik";
        }

        public override void Update(Sprite parent) {
            base.Update(parent);
            CheckGamePad(Input.buttonsP1);
        }

        private static readonly Dictionary<string, string> Textures = new Dictionary<string, string>(){
            {"baseDir", @"Podcast\Dorlavik\"},
            {"idle","spr_PodDorlavik_100x120"},
            {"contemplateAnim", "contemplate_strip13"},
            {"laughAnim", "laugh_strip6"},
            {"worriedAnim", "worried_strip14"},
            {"talkAnim", "talk_strip14"},
            {"contemplate", "contemplate"},
            {"laugh", "laugh"},
            {"worried", "worried"}
        };
    }

    public class PrinomexMovement : StreamCharacter {

        /// <summary>
        /// Uses pad 2, with 12-frame contemplate, talk and worried strips.
        /// </summary>
        public PrinomexMovement(Level level, TextureSprite self) : base(level,
            self, Textures, 2, 12, 6, 12, 12) {
            self.spriteID = "Prinomex";
        }

        public override void Update(Sprite parent) {
            base.Update(parent);
            CheckGamePad(Input.buttonsP2);
        }
        
        private static readonly Dictionary<string, string> Textures = new Dictionary<string, string>(){
            {"baseDir", @"Podcast\Prinomex\"},
            {"idle","spr_PodPrinomex_100x120"},
            {"contemplateAnim", "contemplate_strip12"},
            {"laughAnim", "laugh_strip6"},
            {"worriedAnim", "worried_strip12"},
            {"talkAnim", "talk_strip12"},
            {"contemplate", "contemplate"},
            {"laugh", "laugh"},
            {"worried", "worried"}
        };

    }

    public class GarnevikMovement : StreamCharacter {
        
        /// <summary>
        /// Uses pad 3, with 14-frame contemplate, talk and worried strips.
        /// </summary>
        public GarnevikMovement(Level level, TextureSprite self) : base(level,
            self, Textures, 3, 14, 6, 14, 14) {
            self.spriteID = "Garnevik";
        }

        public override void Update(Sprite parent) {
            base.Update(parent);
            CheckGamePad(Input.buttonsP3);
        }

        private static readonly Dictionary<string, string> Textures = new Dictionary<string, string>(){
            {"baseDir", @"Podcast\Garnevik\"},
            {"idle","spr_PodGarnevik_100x120"},
            {"contemplateAnim", "contemplate_strip14"},
            {"laughAnim", "laugh_strip6"},
            {"worriedAnim", "worried_strip14"},
            {"talkAnim", "talk_strip14"},
            {"contemplate", "contemplate"},
            {"laugh", "laugh"},
            {"worried", "worried"}
        };

    }

    public class Exhaust : SpriteAnimator {
        public Exhaust(Level level, TextureSprite self) : base(level, self) {
            // Each puff gets a random angle and a scale of 0.8 plus Utility.Randomize(0.4).
            self.angle = Rad.Random;
            self.SetScale(0.8f + Utility.Randomize(0.4f));
            var smokeanim = new LightweightAnimator(level, self, 6, 0.06f + Utility.Randomize(0.02f), false, false);
            // After a 10-frame delay the puff zooms out by 0.02 per step, and the sprite is then
            // destroyed.
            var destroy = new OldZoomOutAndDestroy(level, self, 0.02f) { ZoomOutDelay = 10 };
            self.AddAnimators(destroy, smokeanim);
            pos = self.Pos;
        }

        public override void Update(Sprite parent) {
            base.Update(parent);
            if (!active) return;
            velocity.Y += grav;
            // Vertical speed is held at -1 or less, so the puff rises at least one pixel per
            // frame.
            velocity.Y = Utility.Min(velocity.Y, -1);

            pos += velocity;
            self.SetPosition(pos);
        }

        private float grav;
        private Vector2 velocity;
        private Vector2 pos;
    }

    public class StretchTweenEffect : SpriteAnimator {
        public StretchTweenEffect(Level level, TextureSprite self) : base(level, self) {
            // Starts inactive; only PerformStretch turns it on.
            active = false;
        }

        public override void Update(Sprite parent) {
            if(active){
                // With the default step of 0.05, a stretch takes 20 updates.
                if (stretchFactor < 1) {
                    stretchFactor += stretchFactorPerStep;
                    stretchFactor = Utility.Clamp(stretchFactor, 0, 1);
                
                    // Width moves toward 8 pixels narrower and height toward 8 pixels taller, both
                    // through Tween.Hop. Width uses the factor times 1.2, so it finishes when the
                    // factor reaches about 0.83, ahead of the height.
                    var newWidth = (int)Tween.ByFunction(self.Width, self.Width - 8, Utility.Clamp(stretchFactor * 1.2f, 0, 1), Tween.Hop);
                    var newHeight = (int)Tween.ByFunction(self.Height, self.Height + 8, stretchFactor, Tween.Hop);
                    self.SetDestinationRectBounds(newWidth, newHeight);
                    // On the last step the drawn size is reset to the sprite's own size and the
                    // effect turns itself off.
                    if (stretchFactor >= 1) {
                        self.SetDestinationRectBounds(self.Width, self.Height);
                        active = false;
                        stretchFactor = 0;
                    }
                }
                // The base update runs only while the effect is active.
                base.Update(parent);
            }
        }

        public void PerformStretch(float factorPerStep = 0.05f){
            // Restarts from 0 even if a stretch is already under way.
            stretchFactor = 0;
            stretchFactorPerStep = factorPerStep;
            active = true;
        }

        private float stretchFactor = 0;
        private float stretchFactorPerStep = 0.05f;
    }
}
