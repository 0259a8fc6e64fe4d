/*
 * Three animators that jolt a sprite and let the jolt die down: ShakerMovement moves the X and Y
 * offsets, ShakerYMovement moves Y only, and ShakerAngleMovement changes the rotation. Each starts
 * inactive until SetShakeAmount stores a magnitude, activates it and applies the first
 * displacement. Update then, on every fourth tick, subtracts 0.5 from the magnitude and flips the
 * sign of the displacement, so the sprite alternates sides with a shrinking amplitude until it
 * reaches zero. For example, a magnitude of 2 steps through 1.5, 1 and 0.5 to 0 over 16 ticks.
 */
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class ShakerMovement : SpriteAnimator
    {
        private float shakeX;
        private float shakeY;
        /// <summary>
        /// Subtracted once per fourth tick, so a magnitude of 3 takes six steps, or 24 ticks, to
        /// settle.
        /// </summary>
        private float shakeDecay = 0.5f;
        private int shakeTimer;
        /// <summary>
        /// When set, swaps which sign each horizontal branch applies to the X offset.
        /// </summary>
        public bool ReverseHorizontal;

        public bool Shaking => this.shakeX > 0.001f || this.shakeY > 0.001f;

        public ShakerMovement(Level level, TextureSprite self) : base(level,self)
        {
            this.active = false;
        }
        public ShakerMovement(SpriteHandler handler, TextureSprite self) : base(handler, self)
        {
            this.active = false;
        }

        public float ShakeX()
        {
            return this.shakeX;
        }
        public float ShakeY()
        {
            return this.shakeY;
        }

        /// <summary>
        /// Shorthand for a shake with a random starting side.
        /// </summary>
        public void SetShake(float shakeX, float shakeY)
        {
            SetShakeAmount(shakeX, shakeY);
        }
        public void SetShakeAmount(float shakeX, float shakeY, bool randomOffset = true)
        {
            // Magnitudes are stored as absolute values; the sign only decides the starting side of
            // the offset.
            this.shakeX = Utility.Abs(shakeX);
            this.shakeY = Utility.Abs(shakeY);

            // Resetting the counter makes the decay cadence restart from this shake.
            shakeTimer = 0;
            this.active = true;

            if(randomOffset)
            {
                // The raw arguments, not the stored absolute values, are used for the offsets, so
                // a negative argument swaps which random branch gives which sign. The casts
                // truncate, so a magnitude below 1 produces an offset of 0.
                if (shakeX != 0) // assume this means you want to forcing x shaking
                {
                    int i = Utility.Randomize(2);
                    if (i == 0)
                        self.offsetX = (ReverseHorizontal)? (int)shakeX : (int)-shakeX;
                    else
                        self.offsetX = (ReverseHorizontal) ? (int)-shakeX : (int)shakeX;
                }

                if (shakeY != 0)
                {
                    int i = Utility.Randomize(2);
                    if (i == 0)
                        self.offsetY = (int)-shakeY;
                    else
                        self.offsetY = (int)shakeY;
                }
            }
            else
            {
                // Without the random choice, only positive arguments move the offset, always to
                // the positive side (negative on X with ReverseHorizontal). A zero or negative
                // argument leaves that offset unchanged.
                if (shakeX > 0)
                    self.offsetX = (ReverseHorizontal)? (int)-shakeX : (int)shakeX;

                if (shakeY > 0)
                    self.offsetY = (int)shakeY;

                this.shakeX = Utility.Abs(shakeX);
                this.shakeY = Utility.Abs(shakeY);
            }

        }


        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (active)
            {
                if (this.shakeX > 0 || this.shakeY > 0)
                {
                    shakeTimer++;

                    // Decay and flipping happen only on every fourth tick after the shake starts.
                    if (this.shakeTimer % 4 == 0)
                    {
                        if (this.shakeX > 0)
                        {
                            this.shakeX -= this.shakeDecay;

                            // The new sign is the opposite of the current offset's sign, and a
                            // zero or negative offset turns positive. Truncation means 1.5 decays
                            // to 1 for an offset of ±1, then 0.5 gives 0.
                            if (parent.offsetX > 0)
                                parent.offsetX = (int)-this.shakeX;
                            else
                                parent.offsetX = (int)this.shakeX;

                            // On finishing, that axis snaps both its magnitude and its offset back
                            // to 0.
                            if (this.shakeX <= 0)
                            {
                                this.shakeX = 0;
                                parent.offsetX = 0;

                                if (this.shakeY < 0)
                                    this.active = false;
                            }
                        }
                        if (this.shakeY > 0)
                        {
                            this.shakeY -= this.shakeDecay;

                            if (parent.offsetY > 0)
                                parent.offsetY = (int)-this.shakeY;
                            else
                                parent.offsetY = (int)this.shakeY;

                            if (this.shakeY <= 0)
                            {
                                this.shakeY = 0;
                                parent.offsetY = 0;

                                if (this.shakeX < 0)
                                    this.active = false;
                            }
                        }

                    }

                }
            }
            
        }
    }

    /// <summary>
    /// Y-only variant of ShakerMovement with the same cadence, decay and sign flipping, which
    /// deactivates itself as soon as the Y magnitude runs out.
    /// </summary>
    public class ShakerYMovement : SpriteAnimator
    {
        private float shakeY;
        private float shakeDecay = 0.5f;
        private int shakeTimer;
        public bool Shaking => this.shakeY > 0.001f;

        public ShakerYMovement(Level level, TextureSprite self) : base(level, self)
        {
            this.active = false;
        }
        public ShakerYMovement(SpriteHandler handler, TextureSprite self) : base(handler, self)
        {
            this.active = false;
        }

        public float ShakeY()
        {
            return this.shakeY;
        }

        public void SetShake(float shakeY)
        {
            SetShakeAmount(shakeY);
        }
        public void SetShakeAmount(float shakeY, bool randomOffset = true)
        {
            this.shakeY = Utility.Abs(shakeY);

            shakeTimer = 0;
            this.active = true;

            if (randomOffset)
            {
                if (shakeY != 0)
                {
                    int i = Utility.Randomize(2);
                    if (i == 0)
                        self.offsetY = (int)-shakeY;
                    else
                        self.offsetY = (int)shakeY;
                }
            }
            else
            {
                if(shakeY > 0)
                    self.offsetY = (int)shakeY;

                this.shakeY = Utility.Abs(shakeY);

            }

        }


        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (this.active)
            {
                if (this.shakeY > 0)
                {
                    shakeTimer++;

                    if (this.shakeTimer % 4 == 0 && this.shakeY > 0)
                    {
                        this.shakeY -= this.shakeDecay;

                        if (parent.offsetY > 0)
                            parent.offsetY = (int)-this.shakeY;
                        else
                            parent.offsetY = (int)this.shakeY;

                        if (this.shakeY <= 0)
                        {
                            this.shakeY = 0;
                            parent.offsetY = 0;

                            // Once the magnitude is used up the animator switches off, so a new
                            // SetShakeAmount is needed to shake again.
                            this.active = false;
                        }
                    }

                }
            }

        }
    }

    /// <summary>
    /// Rotates the sprite instead of offsetting it. The magnitude is in degrees and is converted
    /// with Geometry.Rad into self.angle. The decay follows level.ticks rather than a counter of
    /// its own, so the first step can land one to four ticks after the shake starts.
    /// </summary>
    public class ShakerAngleMovement : SpriteAnimator
    {
        private float shake;
        private float shakeDecay = 0.5f;
        public bool Shaking => this.shake > 0.001f || this.shake > 0.001f;

        public ShakerAngleMovement(Level level, TextureSprite self) : base(level, self)
        {
            this.active = false;
        }

        public float Shake()
        {
            return this.shake;
        }
        public void SetShakeAmount(float shakeAmount)
        {
            // Not made absolute, so a zero or negative amount sets no angle, and Update returns
            // immediately.
            this.shake = shakeAmount;
            this.active = true;

            if (shake > 0)
            {
                // A roughly even chance decides whether the first tilt goes to the negative or
                // positive side.
                if (Utility.Randomize(100) < 50)
                    self.angle = -Geometry.Rad(shake);
                else
                    self.angle = Geometry.Rad(shake);

            }

        }


        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // Stops when inactive, when the shake is used up, or on any tick where level.ticks is
            // not a multiple of 4.
            if (!active || shake <= 0 || level.ticks % 4 != 0)
                return;

                this.shake -= this.shakeDecay;

                // The side is flipped based on the current angle, so any angle set elsewhere is
                // overwritten.
                if (self.angle > 0)
                    self.angle = -Geometry.Rad(shake);
                else
                    self.angle = Geometry.Rad(shake);

                // On finishing, the sprite is left at angle 0, whatever its rotation was before
                // the shake.
                if (this.shake <= 0)
                {

                    this.active = false;
                    this.self.angle = 0;
                }
        }
    }
}
