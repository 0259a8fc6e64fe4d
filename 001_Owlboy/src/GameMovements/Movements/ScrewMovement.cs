/*
 * Drives a large screw whose top sprite the hero punches up or down in 32-pixel steps until it
 * seats at the base. The constructor computes a grid-aligned start height and builds three
 * sprites: a top that is both an NPC and an obstacle, a bottom background and, unless the event
 * flag already exists, a shaft stretched between top and base. Each accepted punch records
 * previousY and targetY and resets tweenFactor to 0. Over about 25 following updates the top eases
 * toward targetY, with frames, steam, clicks, jitter and optional rubble, and punches are ignored
 * until it finishes. When the top reaches self.Y + 14 the screw is seated, the shaft is destroyed
 * and the named event advances.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy;
using Owlboy.GameMovements;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using System;

namespace Owlboy.GameMovements.Movements
{
    public class ScrewMovement : SpriteAnimator
    {
        public ScrewMovement(SpriteHandler spriteHandler, TextureSprite self, string[] args) : base(spriteHandler)
        {
            this.self = self;
            self.UpdateOffscreen = true;
            self.TexRenderer.shader = new FullColorShader(this._spriteHandler, "solidColor", Color.White);
            self.TexRenderer.shader.LoadEffect();
            self.Layer.sortList = true;
            // Integer arithmetic: the distance from the top of definedRectangles[0] to Y + 14 is
            // divided and multiplied back by Utility.Round(32), truncating it to a whole multiple.
            // origY is Y + 14 minus that multiple.
            this.origY = self.Y + 14 - (self.Y + 14 - self.definedRectangles[0].Top) / Utility.Round(32) * 32;
            // previousY equals targetY, so nothing moves until the first punch.
            this.previousY = this.origY;
            this.targetY = this.origY;
            this.sprTop = TextureSprite.CreateSprite(this.level, "levels\\dungeon2\\sprScrewTop_139x58_strip6", 139, 58, self.X, this.origY, self.Layer, true);
            this.sprTop.TexRenderer.shader = new FullColorShader(this._spriteHandler, "solidColor", Color.White);
            this.sprTop.TexRenderer.shader.LoadEffect();
            this.shakeMove = new ShakerMovement(this.level, this.sprTop);
            this.sprTop.AddAnimator(this.shakeMove);
            if (args.Length != 0)
            {
                this._eventName = args[0];
                // An existing flag means the screw was already seated. The top starts at self.Y +
                // 14, and inPlace skips building the shaft and all punch handling; otherwise the
                // event is registered as a custom event.
                if (this.level.Flags.ContainsKey(this._eventName))
                {
                    this.inPlace = true;
                    this.sprTop.Y = self.Y + 14;
                }
                else
                {
                    this._spriteHandler.AddCustomEvent(this._eventName);
                }
            }
            this.sprTop.setOriginBottom();
            this.sprTop.spriteID = self.spriteID + "Top";
            this.sprTop.CreateAnimations(level, 2, false, null);
            this.sprTop.DefineAnimation(6, -1, 0, 0.08f, -1, "", null);
            this.sprTop.DefineAnimation(6, -1, 0, 0.08f, -1, "", null);
            self.zOrder = -1000;
            // Highest point (smallest Y) the top may be unscrewed back to. It is read after the
            // flag check, so a seated screw records self.Y + 14.
            this.maxHeight = this.sprTop.Y;
            // Relative to the bottom origin, the solid surface is 135x16 and starts 50 pixels
            // above it.
            this.sprTop.SetCollisionDefinition(new Rectangle(-67, -50, 135, 16));
            this.sprTop.ObstacleCollisionList = new Rectangle[1];
            this.sprTop.ObstacleCollisionList[0] = this.sprTop.collisionDefinition;
            this.sprTop.ObstacleEnabled = true;
            this.level.AddToNpcList(this.sprTop);
            this.level.AddToObstacleList(this.sprTop);
            this.sprBottomBackground = new TextureSprite(this._spriteHandler, "levels\\dungeon2\\sprScrewBottomBackground_130x18", 130, 18);
            this.sprBottomBackground.SpriteRenderer.loadTexture();
            this.sprBottomBackground.X = self.X;
            this.sprBottomBackground.Y = self.Y - 10;
            this.sprBottomBackground.setOriginBottom();
            this.sprBottomBackground.spriteID = self.spriteID + "Bottom";
            this.level.layerDictionary["screwBack"].AddSprite(this.sprBottomBackground);
            int middleHeight = self.Y - this.sprTop.Y;
            if (!this.inPlace)
            {
                // The shaft hangs 24 below the top and fills the gap down to self.Y. Its source
                // height is set to the destination height, so the 64x32 texture repeats instead of
                // stretching.
                this.sprMiddle = TextureSprite.CreateSprite("levels\\dungeon2\\sprScrewMid_64x32", 64, 32, self.X, this.sprTop.Y + 24, "screwLayer", this.level);
                this.sprMiddle.SetDestinationRectHeight(middleHeight);
                this.sprMiddle.setOriginBottom();
                this.sprMiddle.zOrder = self.zOrder - 2;
                this.sprMiddle.TexRenderer.Repeat = true;
                this.sprMiddle.TexRenderer.SetSourceRectHeight(this.sprMiddle.DestinationRect.Height);
            }
            this.sprTop.zOrder = self.zOrder - 1;
            this.sprBottomBackground.zOrder = -10;
            // A tweenFactor of 1 means idle; Update tweens only below 1.
            this.tweenFactor = 1f;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            parent.X += (int)this.goX;
            if (this.flashDelay > 0)
            {
                // Both flash counters step down by 1 toward 0, and each sprite's solid-colour
                // shader stays on while its counter is above zero.
                this.flashDelay = Utility.StepTowards(this.flashDelay, 1, 0);
                this.self.TexRenderer.SetUseEffect(this.flashDelay > 0);
            }
            if (this.topFlashDelay > 0)
            {
                this.topFlashDelay = Utility.StepTowards(this.topFlashDelay, 1, 0);
                this.sprTop.TexRenderer.SetUseEffect(this.topFlashDelay > 0);
            }
            if (!this.inPlace)
            {
                Rectangle actualCollisionRect = this.sprTop.collisionRect;
                // Inflate(0, 16) grows the rectangle 16 pixels at both top and bottom, making it
                // 32 taller for the punch check.
                actualCollisionRect.Inflate(0, 16);
                if (this.tweenFactor < 1f)
                {
                    // About 25 steps of 0.04 take the eased position from previousY to targetY.
                    this.tweenFactor += 0.04f;
                    if (this.targetY != this.previousY)
                    {
                        this.sprTop.Y = (int)Tween.ByFunction(this.previousY, this.targetY, this.tweenFactor, Tween.EaseOutSine);
                        // Moving up, frames climb from 1 toward 5 as tweenFactor grows (0.5 gives
                        // frame 3); moving down, they fall from 5 toward 1.
                        if (this.targetY < this.previousY)
                        {
                            this.sprTop.Animator.CurrentFrame = 1 + (int)(this.tweenFactor * 5f);
                        }
                        else
                        {
                            this.sprTop.Animator.CurrentFrame = 5 - (int)(this.tweenFactor * 5f);
                        }
                        // A punch sets effectTimer to 1, so the first tween update clicks and
                        // steams, and then again every 12 updates.
                        this.effectTimer--;
                        if (this.effectTimer <= 0)
                        {
                            AudioManager.PlaySound("ScrewClick", "click");
                            this.effectTimer = 12;
                            this.level.effects.CreateHitSteamEffect(this.sprTop.X - 8 + Utility.Randomize(16), this.sprTop.Y - 40, Utility.ToRadians(270f), 15f - Utility.Randomize(30), 1, 32, this.sprTop.Layer, this.sprTop.zOrder - 9999, 0.05f);
                        }
                        // While the top's rectangle raised by 32 overlaps definedRectangles[1],
                        // each tween update spawns one rubble piece. It appears 64 to the left or
                        // right and 32 to 48 above, has a random texture 1 to 4, and gets a
                        // horizontal angle chosen by the side it spawned on.
                        if (this.self.definedRectangles.Count > 1)
                        {
                            Rectangle raisedTopRect = this.sprTop.collisionRect;
                            raisedTopRect.Y -= 32;
                            if (raisedTopRect.Intersects(this.self.definedRectangles[1]))
                            {
                                Vector2 pos = this.sprTop.Pos;
                                if (Utility.Randomize(2) == 0)
                                {
                                    pos.X += 64f;
                                }
                                else
                                {
                                    pos.X -= 64f;
                                }
                                pos.Y -= 32f + Utility.Randomize(16);

                                int xx = (int)pos.X;
                                int yy = (int)pos.Y;
                                int type = 1 + Utility.Randomize(4);
                                TextureSprite spr = TextureSprite.CreateSprite(level, "Levels\\Dungeon2\\LavaRubble\\" + type.ToString(), 6, 5, xx, yy, self.Layer, true);
                                spr.AddAnimator(new FadeOutAndDestroy(level, spr, 0.025f, 0, false));
                                spr.setOriginMiddle();
                                spr.SetCollisionDefinition(-4, -4, 8, 8);
                                Vector2 v = Geometry.ToVector(Utility.Randomize(2.0f), (xx < this.sprTop.X) ? 0f : Utility.ToRadians(180f));

                                ParticleMovement pm = new ParticleMovement(level, spr, true, v.X, v.Y, Utility.Randomize(0.5f), 0.12f);
                                pm.bounceFromGround = true;
                                pm.grav.active = true;
                                pm.grav.PullDelay = pm.grav.MaxPull = 0.3f;
                                pm.grav.force = pm.vspeed;
                                pm.grav.FloatingPointPrecision = true;
                                pm.grav.Bounce = true;
                                pm.grav.RecalculateDetectors(spr, 0);
                                pm.IgnoreObstacles = true;
                                pm.rotateSpeed = -10.0f + Utility.Randomize(20.0f);
                                pm.frictionX = 0.02f;
                                pm.PlaySound = false;
                                spr.AddAnimator(pm);
                            }
                        }
                        // Every third tick offsetX alternates: 0 becomes 1, then 1 and -1 swap.
                        // This horizontal jitter is reset to 0 when the tween ends.
                        if (this.level.ticks % 3u == 0u)
                        {
                            if (this.sprTop.offsetX == 0)
                            {
                                this.sprTop.offsetX = 1;
                            }
                            else
                            {
                                if (this.sprTop.offsetX == -1)
                                {
                                    this.sprTop.offsetX = 1;
                                }
                                else
                                {
                                    this.sprTop.offsetX = -1;
                                }
                            }
                        }
                        // End of the step: snaps Y to targetY, returns to frame 0 and clears the
                        // effect timer.
                        if (this.tweenFactor >= 1f)
                        {
                            this.sprTop.offsetX = 0;
                            this.sprTop.Animator.CurrentFrame = 0;
                            this.tweenFactor = 1f;
                            this.sprTop.Y = this.targetY;
                            this.effectTimer = 0;
                            // Reaching self.Y + 14 seats the screw: it clamps the top, sets
                            // inPlace, destroys the shaft, advances the event if one was named,
                            // and shakes and flashes the screen and both sprites.
                            if (this.sprTop.Y >= self.Y + 14)
                            {
                                this.sprTop.Y = self.Y + 14;
                                this.inPlace = true;
                                this.sprMiddle.destroy();
                                if (!string.IsNullOrEmpty(this._eventName))
                                {
                                    this.level.availableEvents[this._eventName].AddNextEvent(null, null);
                                }
                                this.level.cam.SetShakeAmount(4f, 0.25f);
                                AudioManager.PlaySound("ScrewReachedBottom", "sndScrewInPlace2");
                                this.topFlashDelay = 7;
                                this.flashDelay = 7;
                                this.level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.75f, 0.1f);
                            }
                            else
                            {
                                // A step that stops short of the base ends with a shake, a thud
                                // and steam instead.
                                this.shakeMove.SetShakeAmount(0f, 2f, true);
                                AudioManager.PlaySound("ScrewTick", "crush2");
                                this.level.effects.CreateHitSteamEffect(this.sprTop.X, this.sprTop.Y - 40, Utility.ToRadians(270f), 25f - Utility.Randomize(50), 5, 32, this.sprTop.Layer, this.sprTop.zOrder - 9999, -1f);
                            }
                        }
                        // The shaft's top follows 24 below the top sprite. Its source Y shifts by
                        // the distance moved since the punch, so the thread appears to turn, and a
                        // shift of 32 or more (one full tile) resets to 0 and ends the update.
                        this.sprMiddle.SetDestinationRectY(this.sprTop.Y + 24);
                        this.sprMiddle.TexRenderer.SetSourceRectY(this.sprTop.Y - this.previousY);
                        if (this.sprMiddle.TexRenderer.SourceRect.Y >= 32)
                        {
                            this.sprMiddle.TexRenderer.SetSourceRectY(0);
                            return;
                        }
                    }
                }
                else
                {
                    TextureSprite hero = this.level.hero;
                    Gravity g = this.level.heroMove.PlayerGravity;
                    // A punch counts only when the hero stands on ground, overlaps the inflated
                    // rectangle and plays hero animation 25 or 26. This branch runs only when the
                    // top is idle, so punches during a step are ignored.
                    if (g.CheckBottom(hero) && hero.collisionRect.Intersects(actualCollisionRect) && (this.level.heroMove.animator.CurrentAnimation == 25 || this.level.heroMove.animator.CurrentAnimation == 26))
                    {
                        this.tweenFactor = 0f;
                        this.previousY = this.sprTop.Y;
                        this.effectTimer = 1;
                        // An extra sound and camera shake are added when the step starts inside
                        // the definedRectangles[1] zone.
                        if (this.self.definedRectangles.Count > 1)
                        {
                            Rectangle raisedTopRect = this.sprTop.collisionRect;
                            raisedTopRect.Y -= 32;
                            if (raisedTopRect.Intersects(this.self.definedRectangles[1]))
                            {
                                AudioManager.PlaySound("ScrewUnknownSound1", "guardianPullAway");
                                this.level.cam.SetShakeAmount(1f, 0.25f);
                            }
                        }
                        // An unflipped hero raises the target by 32 while the top is below
                        // maxHeight. At maxHeight the punch only flashes and shakes the top, but
                        // tweenFactor is already 0, so with targetY unchanged the next 25 or so
                        // updates just count up and block further punches. A flipped hero lowers
                        // the target by 32, and seating is checked when the step ends.
                        if (!hero.IsFlipped)
                        {
                            if (this.sprTop.Y > this.maxHeight)
                            {
                                this.targetY = this.sprTop.Y - 32;
                                return;
                            }
                            this.topFlashDelay = 7;
                            this.shakeMove.SetShakeAmount(0f, 2f, true);
                            AudioManager.PlaySound("ScrewUnknownSound2", "crush2");
                            return;
                        }
                        else
                        {
                            this.targetY = this.sprTop.Y + 32;
                            return;
                        }
                    }
                }
            }
            else
            {
                // Once seated, the top's animator is stopped on every update.
                this.sprTop.Animator.active = false;
            }
        }

        private TextureSprite sprTop;

        private TextureSprite sprBottomBackground;

        private TextureSprite sprMiddle;

        private bool inPlace;

        private int maxHeight;

        private string _eventName;

        private float goX;

        private int origY;

        private int previousY;

        private int targetY;

        private float tweenFactor;

        private ShakerMovement shakeMove;

        private int flashDelay;

        private int topFlashDelay;

        private int effectTimer;
    }
}
