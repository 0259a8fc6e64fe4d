/*
 * A hazard that, while active, loops through four steps: it shakes through a stir movement for 50
 * updates, runs the down script, blows 20 fire particles, runs the up script, and starts again. A
 * web hit freezes it for 180 active updates. While inactive it can instead slide toward an X set
 * by MoveToX, one pixel per update. Each update a repeating texture is stretched from the spawn
 * point to the current position. The hero is hurt when a thin kill rectangle at the offset point
 * touches them while the pillar is moving.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;


namespace Owlboy.GameMovements.EnemyMovements
{
    public class HazardFirePillar : BaseEnemyMovement
    {

        public int OffsetX { get; set; }
        public int OffsetY { get; set; }
        public float FireHSpeed { get; set; }
        public float FireVSpeed { get; set; }
        public bool ScriptUpFinished { get { return scriptDown.ScriptFinished; } }

        /// <summary>
        /// ShakeTime is the number of stir updates in step 0, and it also divides the offsets when
        /// the hitbox is shrunk; TangledTime is the freeze length in active updates.
        /// </summary>
        const int ShakeTime = 50;
        const int TangledTime = 180;



        int fireTimer;
        int fireParticles = 20;
        int step;
        int timer;
        float alphaComponent;
        private bool noFire;

        ScriptedMovement scriptDown, scriptUp;
        StirMovement stir;

        private TextureSprite flash;
        private TextureSprite repeat;

        Rectangle killRect;

        public HazardFirePillar(Level level, TextureSprite self, bool flipped, float angle, string[] argsDown, string[] argsUp, int spriteLayer) : base(level, self)
        {

            this.scriptDown = new ScriptedMovement(level, self, argsDown) { Directional = false };
            // Without an up script noFire is set, and step 1 then never advances, so steps 2 and
            // 3, the only users of scriptUp, are never reached.
            if (argsUp != null) this.scriptUp = new ScriptedMovement(level, self, argsUp) { Directional = false };
            else noFire = true;
            this.stir = new StirMovement(level, self, 1);
            this.step = 0;

            // The angle arrives in degrees; everything below uses the radian value.
            angle = MathHelper.ToRadians(angle);

            self.angle = angle;
            self.flipped = flipped ? SpriteEffects.FlipHorizontally : SpriteEffects.None;

            // The fire velocity is a length-3 vector perpendicular to the sprite's rotation (angle
            // plus 90°); each particle adds random jitter to it.
            Vector2 fireDirection = Geometry.ToVector(3.0f, angle + Geometry.Rad(90));
            this.FireHSpeed = fireDirection.X;
            this.FireVSpeed = fireDirection.Y;

            // A length of 0 yields (0,0), so the flash, web and particles sit at the pillar's own
            // position unless OffsetX and OffsetY are changed through their setters afterwards.
            Point offset = Geometry.ToVector(0, angle + Geometry.Rad(90)).AsPoint();
            this.OffsetX = offset.X;
            this.OffsetY = offset.Y;

            killRect = new Rectangle(self.X + OffsetX, self.Y + OffsetY, 10, 1);
            // A 10x1 strip, rotated about (5,1) to follow the pillar's angle, is the only area
            // that hurts the hero.
            killRect = Geometry.RotateRectangle(killRect, new Vector2(5, 1), self.angle);

            // The hitbox is the drawn size minus 10 in width and 20 in height, rotated with the
            // sprite and then shifted by the origin so it is relative to it. Inflate divides the
            // offsets by 50 using integer division, so any offset under 50 in magnitude shrinks
            // nothing (offset 0 → Inflate(0, 0)).
            Rectangle cRect = new Rectangle(0, 0, self.DestinationRect.Width - 10, self.DestinationRect.Height - 20);
            cRect = Geometry.RotateRectangle(cRect, self.origin, self.angle);
            cRect.Inflate(-OffsetX / ShakeTime, -OffsetY / ShakeTime);
            cRect = new Rectangle(cRect.X - (int)self.origin.X, cRect.Y - (int)self.origin.Y, cRect.Width, cRect.Height);

            self.collisionDefinition = cRect;
            self.ObstacleCollisionList = new Rectangle[] { cRect };

            this.flash = new TextureSprite(_spriteHandler, "Levels\\Hazards\\sprFirePillarFlash_54x57", 54, 57);
            this.flash.SpriteRenderer.loadTexture();
            this.flash.X = self.X + OffsetX;
            this.flash.Y = self.Y + OffsetY;
            this.flash.angle = self.angle;
            this.flash.Alpha = 0;
            this.flash.setOriginBottom();
            this.flash.flipped = self.flipped;
            level.listOfLayers[spriteLayer].AddSprite(this.flash);

            // ScaleToBottom measures from origPos, so origPos must be set before the first call
            // below.
            this.origPos = new Point(self.X, self.Y);
            this.repeat = TextureSprite.CreateSprite(level, "Levels\\Hazards\\sprFirePillarRepeat_64x64", 64, 64, self.X, self.Y, self.Layer, true);
            this.repeat.origin = new Vector2(27, 0);
            this.repeat.angle = self.angle;
            this.repeat.TexRenderer.Repeat = true;
            ScaleToBottom();

            // int.MinValue marks that no MoveToX is pending; Update only moves toward targetX
            // while it is above -100000.
            this.targetX = int.MinValue;
        }

        /// <summary>
        /// Stretches repeat over the gap between origPos and the current position. For example, if
        /// the pillar is 40 pixels from its spawn, the source and destination both become 64x40
        /// (the height is floored). The strip is turned half a turn from the pillar and placed
        /// self.Height away along that angle plus 90°.
        /// </summary>
        private void ScaleToBottom()
        {
            float direction = Geometry.PointDirection(origPos.X, origPos.Y, self.X, self.Y);
            float height = Geometry.PointDistance(origPos, self.Position);
            this.repeat.SetSourceRect(0, 0, 64, Utility.Floor(height));
            this.repeat.DestinationRect = new Rectangle(repeat.X, repeat.Y, 64, Utility.Floor(height));
            this.repeat.angle = self.angle + MathHelper.Pi;


            Vector2 spritePos = new Vector2(self.X, self.Y);
            Geometry.MoveInDirection(ref spritePos, self.Height, repeat.angle + GamedevUtility.Geometry.Rad(90));
            this.repeat.SetPosition(spritePos);
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                bool isTangled = AdministerTangling();
                // While tangled the whole active branch returns early, so the pillar skips its
                // steps, the collision check and ScaleToBottom.
                if (isTangled) return;

                // The position is saved before the step runs; afterwards these hold old minus new,
                // which is this update's displacement.
                int yoffset = self.Y;
                int xoffset = self.X;
                bool shouldNotCheckPlayerCollision = false;
                switch (step)
                {
                    // In step 0 the hero cannot be hurt and the flash fades by 0.1 per update.
                    // After 50 stir ticks, the 51st update resets the timer and moves on to step
                    // 1.
                    case 0:
                        alphaComponent = 0;
                        shouldNotCheckPlayerCollision = true;
                        if (flash.Alpha > 0) flash.Alpha -= 0.1f;
                        // This is a shake time for the player to notice mesh movement
                        if (timer < ShakeTime)
                        {
                            stir.Tick();
                            timer++;
                        }
                        else
                        {
                            timer = 0;
                            step = 1;
                        }
                        break;
                    case 1:
                        alphaComponent = 0;
                        if (flash.Alpha > 0) flash.Alpha -= 0.1f;
                        scriptDown.Tick();
                        if (scriptDown.ScriptFinished)
                        {
                            if (!noFire) step = 2;
                            else step = 1;
                        }
                        break;
                    case 2:
                        if (alphaComponent < 0.8f) alphaComponent += 0.04f;
                        if (flash.Alpha < 1) flash.Alpha += 0.1f;
                        // fireTimer starts at 0, so the first particle comes at once and later
                        // ones come every second update (2 → 1 → 0), 20 in all. The counter is
                        // then reset to 20 and fireTimer is left at or below 0, so the next round
                        // also starts at once.
                        fireTimer--;
                        if (fireTimer <= 0)
                        {
                            fireParticles--;
                            CreateFireParticle(parent);
                            if (fireParticles <= 0)
                            {
                                fireParticles = 20;
                                step = 3;
                            }
                            else fireTimer = 2;
                        }
                        break;
                    case 3:
                        alphaComponent = 0;
                        if (flash.Alpha > 0) flash.Alpha -= 0.1f;
                        scriptUp.Tick();
                        if (scriptUp.ScriptFinished) step = 0;
                        break;
                }
                yoffset -= self.Y;
                xoffset -= self.X;

                this.flash.X = this.self.X + OffsetX;
                this.flash.Y = this.self.Y + OffsetY;

                Geometry.SetRectangleCenter(self.X + OffsetX, self.Y + OffsetY, ref killRect);
                // These are the integer parts of a unit step along self.angle; a component below
                // one in magnitude truncates to 0, and that axis can never trigger the check.
                // Otherwise the displacement must pass the ±1 bracket with the same sign: bracketX
                // 1 needs an xoffset of 2 or more, meaning X dropped by at least 2 this update.
                int bracketX = (int)Geometry.LengthDirX(1, self.angle);
                int bracketY = -(int)Geometry.LengthDirY(1, self.angle);

                if (!shouldNotCheckPlayerCollision && (
                    (bracketX < 0 && bracketX > xoffset) ||
                    (bracketX > 0 && bracketX < xoffset) ||
                    (bracketY < 0 && bracketY > yoffset) ||
                    (bracketY > 0 && bracketY < yoffset)))
                {
                    Rectangle heroCollisionRect = level.hero.collisionRect;
                    if (killRect.Intersects(heroCollisionRect))
                    {
                        this.level.heroMove.HurtPlayer(30, true, false, true, 30, null, 30, 0, 0, 0, false, "sndHit", false);
                    }
                }
            }
            else if (targetX > -100000)
            {
                // This only runs while inactive. The pillar moves one pixel per update until X
                // equals targetX, and then the target is cleared.
                if (targetX > self.X)
                    self.X++;
                else self.X--;
                if (self.X == targetX) targetX = int.MinValue;
            }

            // Runs whether or not the pillar is active, so the repeat strip also follows slides
            // made by MoveToX.
            ScaleToBottom();
        }

        /// <summary>
        /// Returns true while the web timer runs, creating the web sprite once; afterwards the web
        /// sprite is marked for deletion. The timer is counted down by one each call here.
        /// </summary>
        private bool AdministerTangling()
        {
            // tangledTimer only counts down here, and this is reached only from the active branch
            // of Update, so a deactivated pillar keeps its web. The web sprite is created once at
            // the offset point and is not moved afterwards.
            if (tangledTimer > 0)
            {
                tangledTimer--;
                if (tangleSprite == null)
                {
                    tangleSprite = new TextureSprite(_spriteHandler, "web3", 41, 32);
                    tangleSprite.SpriteRenderer.loadTexture();
                    tangleSprite.X = this.self.X + OffsetX;
                    tangleSprite.Y = this.self.Y + OffsetY;
                    level.spriteLayer.AddSprite(tangleSprite);
                }

                return true;
            }
            else if (tangleSprite != null)
            {
                tangleSprite.destroy();
                tangleSprite = null;
            }

            return false;
        }

        public override void TangleInWeb(BulletMovements.TwigWebController webController, TextureSprite parent, out bool endSearch, ref Vector2 pos, out bool searchForEnemy)
        {
            // Freezes the pillar for 180 active updates, ends the web search on this hazard and
            // destroys the incoming web; AdministerTangling adds its own web sprite in its place
            // on the next active update.
            tangledTimer = TangledTime;
            searchForEnemy = false;
            endSearch = true;
            AudioManager.PlaySound("HazardFirePillarTangle", "sndWebWiggle");
            webController.DestroyThisWeb();
        }

        public void Activate()
        {
            active = true;
        }
        public void Deactivate()
        {
            active = false;
        }

        int targetX;
        public void MoveToX(int targetX)
        {
            // Has no effect while active, because Update only reads targetX in its inactive
            // branch.
            this.targetX = targetX;
        }

        Point origPos;
        int tangledTimer;
        private TextureSprite tangleSprite;
        public void CreateFireParticle(Sprite particle)
        {
            // Particles are made only when the passed sprite is near the camera view, but step 2
            // still counts fireParticles down for pillars outside it.
            if (level.cam.IsCloseWithinView(particle.X, particle.Y))
            {
                TextureSprite fireParticle = TextureSprite.CreateSprite(level, "levels\\level2\\molt-fire", 55, 55, self.X, self.Y, self.Layer, true);
                fireParticle.setOriginMiddle();
                fireParticle.zOrder = int.MaxValue;
                fireParticle.angle = Geometry.Rad(Utility.Randomize(360));
                fireParticle.collisionDefinition = new Rectangle(-10, -10, 20, 20);



                Owlboy.ScreenManagement.Animators.TextureSpriteAnimator flashingNodeAnim = new Owlboy.ScreenManagement.Animators.TextureSpriteAnimator(this._spriteHandler, 1);
                flashingNodeAnim.setAnimationDetails(0, 9, 0, 0, 0.051f, -1, "");
                flashingNodeAnim.active = true;
                fireParticle.AddAnimator(flashingNodeAnim);

                // Moves the particle from the self position it was created at to the passed sprite
                // plus the offset, with a small random jitter.
                fireParticle.X = this.OffsetX + particle.X + (2 - Utility.Randomize(4));
                fireParticle.Y = this.OffsetY + particle.Y + (2 - Utility.Randomize(4));

                Vector2 fireDirection = new Vector2(FireHSpeed + 0.5f - Utility.Randomize(1.0f), FireVSpeed + 0.5f - Utility.Randomize(1.0f));
                // The jittered velocity is split into speed and angle for FireParticleMovement,
                // and FadeOutAndDestroy is added alongside it.
                fireParticle.AddAnimator(new FireParticleMovement(level, fireParticle, fireDirection.Length(), fireDirection.GetAngle(), 0.12f));
                fireParticle.AddAnimator(new Owlboy.GameMovements.Movements.FadeOutAndDestroy(level, fireParticle, 0.03f, 0, false));
            }
        }
    }
}
