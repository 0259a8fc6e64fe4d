/*
 * Moves one floating platform in the chase through several modes, chosen each Update. By default
 * it bobs up to 16 pixels either side of its starting Y, and StartUpwards makes it rise. Breaking
 * or SetPlatform makes it drift with a velocity that eases toward velocityTarget, and Fall makes
 * it drop. Attached platforms other than plat3 register with the D3ChasePlatformMaster found on
 * plat3 when content loads, and Break decouples them. Backdrops added through AddBackdrop are
 * revealed on Break and destroyed with the platform.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.NPCMovements
{
    public class D3ChasePlatform : SpriteAnimator
    {
        /// <summary>
        /// Set from the first argument when one is given; otherwise the platform counts as
        /// attached.
        /// </summary>
        private bool isAttached = true;
        protected bool isBroke;

        private Sprite sprPlatform;
        protected Vector2 pos;
        protected Vector2 relativePos;
        protected Vector2 velocity;
        protected Vector2 velocityTarget;
        protected List<TextureSprite> backdropList;
        protected List<TextureSprite> wasInvisibleList;
        private Vector2 origPos;
        private Vector2 relativeBackPos;
        private float step;
        private float yPos;
        /// <summary>
        /// First defined rectangle stored relative to the sprite; it becomes the obstacle shape
        /// once the platform breaks or is placed.
        /// </summary>
        protected Rectangle colRectOnBreak;

        private D3ChasePlatformMaster masterPlatform;

        private bool isUpwards;

        private bool isFalling;

        public D3ChasePlatform(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            if(args.Count > 0)
            {
                this.isAttached = GamedevUtility.Parse.AsBool(args[0]);
            }
            this.backdropList = new List<TextureSprite>();
            this.wasInvisibleList = new List<TextureSprite>();
            // Registered in npcList so that the master and scripts can look it up by sprite id.
            level.AddToNpcList(self);

            this.origPos = self.Pos;

            Rectangle rect = self.definedRectangles[0];
            // Example: a rectangle at (520, 300) on a sprite at (500, 280) is stored as (20, 20)
            // with the same size.
            this.colRectOnBreak = new Rectangle(rect.X - self.X, rect.Y - self.Y, rect.Width, rect.Height);

            self.UpdateOffscreen = true;

            // Default drift target: 0.5 downward.
            this.velocityTarget = new Vector2(0f, 0.5f);
        }

        /// <summary>
        /// Also marks the platform broken, so the next Update starts easing toward the new target.
        /// </summary>
        public void SetVelocityTarget(float speedX, float speedY)
        {
            this.velocityTarget = new Vector2(speedX, speedY);
            this.isBroke = true;
        }

        public override void LoadAdditionalContent()
        {
            // plat3 is the master itself, so it does not register with itself.
            if (this.isAttached == true && this.self.SpriteId != "plat3")
            {
                this.masterPlatform = this.level.npcList["plat3"].MustGetAnimator<D3ChasePlatformMaster>();
                this.masterPlatform.RegisterPlatform(this);
            }
            base.LoadAdditionalContent();
        }

        public void AddBackdrop(TextureSprite backdrop)
        {
            this.backdropList.Add(backdrop);
        }

        /// <summary>
        /// Places the platform and sets it drifting at the given velocity. Because the target
        /// equals the velocity, no easing happens until SetVelocityTarget changes it. Collision is
        /// set up the same way as in Break.
        /// </summary>
        public void SetPlatform(int x, int y, float speedX, float speedY)
        {
            this.self.SetPosition(x, y);
            this.pos = self.Pos;
            this.velocity = new Vector2(speedX, speedY);
            this.velocityTarget = this.velocity;

            this.isBroke = true;

            self.ObstacleCollisionList = new Rectangle[1];
            self.ObstacleCollisionList[0] = colRectOnBreak;
            self.ObstacleEnabled = true;
            self.SetCollisionDefinition(self.ObstacleCollisionList[0]);

            level.AddToObstacleList(self);
        }

        public virtual void Break(int angle)
        {
            // The master is fetched again here, for unattached platforms too, before decoupling.
            if(self.SpriteId != "plat3")
            {
                this.masterPlatform = this.level.npcList["plat3"].MustGetAnimator<D3ChasePlatformMaster>();
                this.masterPlatform.DecouplePlatform(this);
            }

            this.isBroke = true;

            // The sounds, 15 explosions at random points inside the sprite's bounds and the camera
            // shake happen only while the platform is in view.
            if (this.self.IsInsideView(this.level))
            {
                AudioManager.PlaySound("FloatyPlatfromBreak", "groundBreak");
                AudioManager.PlaySound("D3ChasePlatformBreak", "sndExplodeBig");

                int randX, randY;
                for (int i = 0; i < 15; i++)
                {
                    randX = self.X + Utility.Randomize(self.Width);
                    randY = self.Y + Utility.Randomize(self.Height);

                    Vector2 pos = new Vector2(randX, randY);
                    level.effects.CreateSmallExplosion(pos, self.Layer, 0f ,-1f);
                }

                this.level.cam.SetShakeAmount(6, 0.5f);
            }


            this.pos = this.self.Pos;
            // Starts a drift at speed 1 in the direction of angle; Update then eases this velocity
            // toward velocityTarget.
            this.velocity = Geometry.ToVector(1f, Geometry.Rad(angle));

            foreach (TextureSprite backdrop in this.backdropList)
            {
                // Backdrops that were hidden are recorded before all of them are made visible.
                if (backdrop.Visible == false)
                {
                    this.wasInvisibleList.Add(backdrop);
                }
                backdrop.Visible = true;
            }

            self.ObstacleCollisionList = new Rectangle[1];
            self.ObstacleCollisionList[0] = colRectOnBreak;
            self.ObstacleEnabled = true;
            self.SetCollisionDefinition(self.ObstacleCollisionList[0]);

            level.AddToObstacleList(self);

            // Attached platforms also make the master shrink its collision rectangle.
            if (this.isAttached)
            {
                this.masterPlatform.ReduceColRect();
            }
        }

        public override void Update(Sprite parent)
        {
            // Modes are checked in priority order: falling, then broken, then upwards, then the
            // sine bob.
            if (this.isFalling == true)
            {
                velocity.X = Utility.StepTowards(velocity.X, 0.01f, 0f);
                // Falling caps downward speed at 7, which takes 350 updates from rest at 0.02
                // each, while sideways speed dies out by 0.01 per update.
                velocity.Y = Utility.StepTowards(velocity.Y, 0.02f, 7f);
                
                this.pos += this.velocity;
                this.self.SetPosition(pos);
                
            }
            else if (this.isBroke == true)
            {
                velocity.X = Utility.StepTowards(velocity.X, 0.01f, this.velocityTarget.X);
                // Vertical velocity eases ten times more slowly than horizontal, at 0.001 against
                // 0.01 per update.
                velocity.Y = Utility.StepTowards(velocity.Y, 0.001f, this.velocityTarget.Y);
                this.pos += this.velocity;
                this.self.SetPosition(this.pos);
            }
            else if (sprPlatform != null)
            {
                this.self.SetPosition(this.sprPlatform.Pos + this.relativePos);
            }
            else if (isUpwards)
            {
                // Rising starts from the last bob height and reaches -0.5 after 500 updates from
                // rest; only PreciseY is written, not SetPosition.
                velocity.Y = Utility.StepTowards(velocity.Y, 0.001f, -0.5f);
                yPos += velocity.Y;
                pos.Y = yPos;

                self.PreciseY = yPos;
            }
            else
            {
                step += 0.01f;
                // step grows by 0.01 per update, so if Geometry.Sin takes radians one full bob
                // takes about 628 updates.
                yPos = origPos.Y + Geometry.Sin(step) * 16;
                pos.Y = yPos;

                self.PreciseY = yPos;
            }

            base.Update(parent);
        }

        public void StartUpwards()
        {
            isUpwards = true;
        }

        public virtual void Fall ()
        {
            isFalling = true;
            // Snapshots the current position so that falling integrates from where the platform is
            // now.
            pos = self.Pos;
        }

        public void Destroy()
        {
            AudioManager.PlaySound("FloatyPlatfromBreak", "groundBreak");
            AudioManager.PlaySound("D3ChasePlatformDestroy", "sndExplodeBig");

            // Explosions need a layer to draw on; the sound and shake happen either way.
            if (this.self.Layer != null)
            {
                int randX, randY;
                for (int i = 0; i < 15; i++)
                {
                    randX = self.X + Utility.Randomize(self.Width);
                    randY = self.Y + Utility.Randomize(self.Height);

                    Vector2 pos = new Vector2(randX, randY);
                    level.effects.CreateSmallExplosion(pos, self.Layer, 0f, -1f);
                }
            }
            this.level.cam.SetShakeAmount(6, 0.5f);

            foreach (TextureSprite backdrop in this.backdropList)
            {
                backdrop.destroy();
            }
            this.self.destroy();
        }
    }
}
