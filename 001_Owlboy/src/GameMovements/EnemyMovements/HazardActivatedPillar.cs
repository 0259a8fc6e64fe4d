/*
 * Runs a rotated hazard pillar that follows a scripted path once a bullet hit or Activate switches
 * it on. When the script finishes, it waits until the next activation. While inactive, MoveToX can
 * slide it one pixel per frame toward a target X. A web tangle freezes it for TangledTime active
 * frames, with a web sprite drawn over it. Each frame that isn't frozen restretches a tiled repeat
 * strip to match how far the pillar has moved from its original position.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class HazardActivatedPillar : BaseEnemyMovement
    {
        private enum Action
        {
            Moving,
            Waiting
        }

        /// <summary>
        /// Number of active frames a web keeps the pillar frozen; TangleInWeb loads tangledTimer
        /// with it.
        /// </summary>
        private const int TangledTime = 180;
        private int tangledTimer;
        private TextureSprite tangleSprite;
        private readonly ScriptedMovement script;
        /// <summary>
        /// int.MinValue means no MoveToX target; Update only slides the pillar while targetX is
        /// above -100000.
        /// </summary>
        private int targetX;
        private Action state;
        /// <summary>
        /// Spawn position; ScaleToBottom measures the pillar's travel from here.
        /// </summary>
        private Point origPos;
        private TextureSprite repeat;

        public HazardActivatedPillar(Level level, TextureSprite self, bool flipped, float angle, string[] scriptArgs) : base(level, self)
        {
            script = new ScriptedMovement(level, self,scriptArgs) { Directional = false };
            // The angle parameter arrives in degrees and is stored on the sprite in radians.
            angle = MathHelper.ToRadians(angle);
            self.angle = angle;
            self.flipped = flipped ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
            this.OffsetX = (int) Geometry.LengthDirY(this.self.Height, self.angle);
            this.OffsetY = -(int)Geometry.LengthDirY(this.self.Height, self.angle);
            // The box is the drawn size trimmed by 10 in width and 20 in height, rotated with the
            // sprite, shrunk by a fiftieth of the offsets, then shifted by the origin so it sits
            // relative to the sprite position; the same box is the obstacle shape.
            Rectangle collisionDef = new Rectangle(0, 0, this.self.DestinationRect.Width - 10, this.self.DestinationRect.Height-20);
            collisionDef = Geometry.RotateRectangle(collisionDef, self.origin, self.angle);
            collisionDef.Inflate(-OffsetX / 50, -OffsetY / 50);
            collisionDef = new Rectangle(collisionDef.X - (int) self.origin.X, collisionDef.Y - (int) self.origin.Y, collisionDef.Width, collisionDef.Height);
            self.SetCollisionDefinition(collisionDef);
            this.self.ObstacleCollisionList = new Rectangle[]{ collisionDef };
            this.targetX = int.MinValue;
            level.AddToEnemyList(self);
            this.origPos = new Point(self.X, self.Y);
            // The repeat strip shares the pillar's angle and is flipped opposite to it; its X
            // origin is 28, or 23 when the strip is flipped.
            repeat = TextureSprite.CreateSprite(level, @"Levels\Hazards\sprFirePillarRepeat_64x64", 64, 64, self.X, self.Y, this.self.Layer, true);
            repeat.setOriginBottom();
            repeat.SetOriginX(28);
            repeat.SetOriginY(0);
            repeat.angle = self.angle;
            repeat.TexRenderer.Repeat = true;
            repeat.IsFlipped = !(self.IsFlipped);
            if (repeat.IsFlipped)
            {
                repeat.SetOriginX(23);
            }
            // Sizing the strip here makes it correct before the first Update.
            ScaleToBottom();
            level.interactiveObjectList.Add(this);
        }

        private void ScaleToBottom()
        {
            float distance = GamedevUtility.Geometry.PointDistance(origPos, self.Position);
            float direction = GamedevUtility.Geometry.PointDirection(origPos, self.Position);
            // Only the sine part of the travelled distance counts: 40 pixels moved in a direction
            // whose sine is 1 gives a 40-pixel strip, and a pillar still at origPos gives a strip
            // of height 0.
            distance = (float) Math.Sin(direction) * distance;
            Vector2 whereToBe = GamedevUtility.Geometry.ToVector(self.Height, self.angle - Geometry.Rad(90));
            Point whereToBeAsPoint = GamedevUtility.Utility.AsPoint(GamedevUtility.Utility.AsVector2(self.Position) + whereToBe);
            Rectangle scale = repeat.TexRenderer.SourceRect;
            // Source and destination both take the floored distance as their height, so the
            // strip's length tracks the pillar's travel.
            repeat.SetSourceRect(0, 0,64,Utility.Floor(distance));
            repeat.DestinationRect = new Rectangle(whereToBeAsPoint.X, whereToBeAsPoint.Y, repeat.Width,
                Utility.Floor(distance));
            repeat.angle = self.angle;
            repeat.SetOriginY(0);
            repeat.SetPosition(whereToBeAsPoint);

        }

        public int OffsetX { get; set; }

        public int OffsetY { get; set; }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectile);
            // A hit resumes a pillar that finished its script; a pillar already moving keeps its
            // place in the script.
            if (state == Action.Waiting)
            {
                this.state = Action.Moving;
            }

            this.active = true;
        }

        public override void Update(Sprite parent)
        {
            if (this.active)
            {
                // Tangling is checked first and returns early, so a tangled pillar neither
                // advances its script nor resizes its strip that frame.
                bool wasTangled = AdministerTangling();
                if (wasTangled)
                {
                    return;
                }

                switch (state)
                {
                    case Action.Moving:
                        script.Tick();
                        // Once the script ends the pillar waits; only a bullet hit or Activate
                        // sets it moving again.
                        if (script.ScriptFinished)
                        {
                            state = Action.Waiting;
                        }

                        break;
                    case Action.Waiting:

                        break;
                    default:
                        break;
                }
            }
            else if (this.targetX > -100000)
            {
                // This branch runs only while the pillar is inactive and has a target; X moves one
                // pixel per frame, so from 97 toward 100 it reads 98, 99, 100, and then the target
                // is cleared.
                if (this.targetX > self.X)
                {
                    self.X++;
                }
                else
                {
                    self.X--;
                }

                if (self.X == this.targetX)
                {
                    this.targetX = int.MinValue;
                }
            }

            // Runs on every frame that isn't tangled, active or not, so the strip follows both
            // scripted and MoveToX movement.
            ScaleToBottom();
        }

        private bool AdministerTangling()
        {
            // tangledTimer counts down one per frame, so the pillar stays tangled until it runs out.
            if (this.tangledTimer > 0)
            {
                this.tangledTimer--;
                // The web sprite is created on the first tangled frame, at the pillar position
                // plus the offsets, and is kept until the timer runs out.
                if (this.tangleSprite == null)
                {
                    this.tangleSprite = new TextureSprite(this._spriteHandler, "web3", 41, 32);
                    this.tangleSprite.SpriteRenderer.loadTexture();
                    this.tangleSprite.X = this.self.X + this.OffsetX;
                    this.tangleSprite.Y = this.self.Y + this.OffsetY;
                    this.level.spriteLayer.AddSprite(this.tangleSprite);
                }
                return true;
            }
            
            // On the first frame after the timer reaches zero, the web sprite is removed and
            // Update carries on normally.
            if (this.tangleSprite != null)
            {
                this.tangleSprite.destroy();
                this.tangleSprite = null;
            }
            return false;
        }



        //--TANGLING--

        public override void TangleInWeb(TwigWebController webController, TextureSprite parent, out bool endSearch, ref Vector2 pos, out bool searchForEnemy)
        {
            // Ends the web search on this pillar and uses up the web; AdministerTangling does the
            // freezing, and Update only calls it while the pillar is active, so the timer only
            // counts down then.
            this.tangledTimer = TangledTime;
            searchForEnemy = false;
            endSearch = true;
            AudioManager.PlaySound("HazardActivatedPillarTangle", "sndWebWiggle");
            webController.DestroyThisWeb();
        }

        public void Activate()
        {
            // Has the same effect as a bullet hit: switch on and resume from Waiting.
            this.active = true;
            if (state == Action.Waiting)
            {
                state = Action.Moving;
            }
        }

        public void MoveToX(int targetX)
        {
            // The target is only followed while the pillar is inactive; passing int.MinValue
            // cancels any target.
            this.targetX = targetX;
        }
    }
}
