/*
 * Shakes a sprite with a series of kicks in roughly alternating directions, each shorter than the
 * last, moving either the sprite itself or only its draw offset. Shake sets the starting strength,
 * decay and kick interval. Update applies a kick whenever its countdown runs out, and once the
 * strength is used up it removes the animator from its sprite and sets Done.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnvironmentMovements
{
    public class WildShakeMovement : SpriteAnimator
    {
        float wildshakeOffset;
        float wildshakeAngle;
        float wildshakeDecay;

        readonly bool moveOffsetOnly;

        /// <summary>
        /// Running position, or offset when moveOffsetOnly is set, that kicks accumulate into;
        /// Update writes it back floored on every call.
        /// </summary>
        float x, y;
        /// <summary>
        /// Private countdown; because it starts at 0, the first update kicks right away, after
        /// which it reloads from the public WildshakeCooldown.
        /// </summary>
        int wildshakeCooldown;
        public int WildshakeCooldown;

        public WildShakeMovement(Level level, TextureSprite self, int offset, float decay, int wildShakeCooldown = 3, bool moveOffsetOnly = false) : base(level, self)
        {
            this.moveOffsetOnly = moveOffsetOnly;

            Shake(offset, decay, wildShakeCooldown);
        }

        /// <summary>
        /// Shake the object at a random angle, starting at "offset" and decaying with decay. 
        /// </summary>
        public void Shake(int offset, float decay, int wildShakeCooldown)
        {
            // Starting at offset + decay makes the first kick that long: offset 4 with decay 1
            // gives kicks of 5, 4, 3, 2 and 1 pixels, then stops.
            wildshakeOffset = offset + decay;
            wildshakeDecay = decay;

            wildshakeAngle = Geometry.Rad(Utility.Randomize(360f));

            WildshakeCooldown = wildShakeCooldown;

            Done = false;

            if (moveOffsetOnly)
            {
                x = 0;
                y = 0;
                return;
            }

            x = self.X;
            y = self.Y;
        }
        
        public bool Done { get; private set; }
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (wildshakeOffset > 0)
            {
                wildshakeCooldown--;

                if (wildshakeCooldown <= 0)
                {
                    wildshakeCooldown = WildshakeCooldown;
                    // Turning 180 degrees plus a random amount up to 45 sends each kick roughly
                    // back the way the last one came.
                    wildshakeAngle += Geometry.Rad(180 + Utility.Randomize(45));
                    Vector2 pos = Geometry.ToVector(wildshakeOffset, wildshakeAngle);
                    wildshakeOffset -= wildshakeDecay;

                    x += pos.X;
                    y += pos.Y;

                    if (wildshakeOffset <= 0)
                    {
                        wildshakeOffset = 0;
                        wildshakeAngle = 0;
                        // Removed from the sprite's animators, so the sprite stops updating it.
                        self.SpriteAnimators.Remove(this);

                        Done = true;

                        if(moveOffsetOnly)
                        {
                            x = 0;
                            y = 0;
                        }
                    }
                }
            }

            // Offset mode writes only offsetX and offsetY, leaving the sprite's own position free
            // to change; otherwise the position is overwritten on every update.
            if (moveOffsetOnly)
            {
                self.offsetX = x.Floor();
                self.offsetY = y.Floor();
                return;
            }

            self.SetPosition(x.Floor(), y.Floor());
        }
    }
}
