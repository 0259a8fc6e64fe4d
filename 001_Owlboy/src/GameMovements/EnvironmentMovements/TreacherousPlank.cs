/*
 * Makes a plank react when the hero lands on it. On the landing frame it sheds dust, then either
 * dips briefly or, when Collapsible, breaks and removes its collision area. Landing is detected by
 * comparing this frame's contact with the previous frame's.
 */
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.EnvironmentMovements
{
    public class TreacherousPlank : SpriteAnimator
    {
        readonly Breaker breaker; //#noselfrefs

        bool stoodOnLast;
        int timer;

        public TreacherousPlank(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            // The breaker targets the plank's own destination rectangle.
            breaker = new Breaker(level, self, self.DestinationRect, 10, null);
        }

        /// <summary>
        /// Set from outside; when false, a landing only makes the plank dip.
        /// </summary>
        public bool Collapsible { get; set; }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            bool stoodOn;
            bool steppedOnto;
            SteppedOnto(out stoodOn, out steppedOnto);

            if (steppedOnto)
            {
                if (!Collapsible)
                {
                    PlaceParticles();
                    // Starts the dip played out through Offset.
                    timer = 20;
                }
                else
                {
                    PlaceParticles();
                    breaker.DestroyTarget();
                    // Removing the collision area lets the hero fall through where the plank was.
                    level.col.RemoveCollisionArea(self.DestinationRect);
                }
            }

            // The offset is computed before the timer is decremented.
            var offset = Offset(timer);
            self.offsetY = (int)System.Math.Round(offset);
            stoodOnLast = stoodOn;
            if (timer > 0)
            {
                timer--;
            }
        }

        private void PlaceParticles()
        {
            var colors = new List<Microsoft.Xna.Framework.Color>{Microsoft.Xna.Framework.Color.Black};
            var rect = self.DestinationRect;
            // A one-pixel strip along the plank's bottom edge, so particles drop from beneath it.
            rect.Y += rect.Height;
            rect.Height = 1;
            level.effects.CreatePixelParticleEffectRectangle(rect, 4, new Deg(90), Geometry.Rad(20), colors, 0, 2, 0.05f, 0.025f, 0.05f, 1, "");
        }

        /// <summary>
        /// Timer values 20 to 11 give 0, 10 to 8 give 1, 7 to 5 give 2, and 4 to 1 give 1. The
        /// plank holds still for ten frames, then sinks 1, 2 and 1 pixels before settling back.
        /// </summary>
        private float Offset(int time)
        {
            if (time == 0) return 0;
            switch (time)
            {
                case 0: return 1;
                case 1: return 1;
                case 2: return 1;
                case 3: return 1;
                case 4: return 1;
                case 5: return 2;
                case 6: return 2;
                case 7: return 2;
                case 8: return 1;
                case 9: return 1;
                case 10: return 1;
                case 11: return 0;
                case 12: return 0;
                case 13: return 0;
                case 14: return 0;
                case 15: return 0;
                default: return 0;
            }
        }

        private void SteppedOnto(out bool stoodOn, out bool steppedOnto)
        {
            var heroRect = level.hero.collisionRect;
            // Extended by one pixel so a hero standing exactly on top still counts as touching.
            heroRect.Height++;
            stoodOn = heroRect.Intersects(self.DestinationRect);
            // True only on the first frame of contact.
            steppedOnto = stoodOn && !stoodOnLast;
        }
    }
}
