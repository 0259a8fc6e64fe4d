/*
 * A collectible ring that bobs in place and is gathered on contact. The constructor centres the
 * origin without moving the drawn image and attaches a Floaty, which an args entry of "false"
 * switches off. Each active update either tests the hero, each present gunner and, in GDC mode,
 * the Mechanic NPC against colRect, or plays the gather effect once the ring is gathered. Status,
 * colRect, shader and the effect frame all come from RingBase.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class Ring : RingBase
    {
        Floaty floaty;

        public Ring(Level level, TextureSprite self) : base(level, self)
        {
            var source = self.TexRenderer.SourceRect;
            var sourceMiddle = new Vector2(source.Width/2, source.Height/2);

            // Centring the origin shifts the drawn image up and left by half its size, so the
            // position is moved by that half to make up for it. For example, a 20x20 source moves
            // the sprite by (10, 10). Odd sizes are halved with integer division.
            if(self.origin != sourceMiddle)
            {
                self.setOriginMiddle();
                self.SetPosition(self.X + source.Width/2, self.Y + source.Height/2);
            }

            floaty = new Floaty(level, self);
            floaty.SetRotate(false);
            self.AddAnimator(floaty);
        }

        public Ring(Level level, TextureSprite self, string[] args) : this(level, self)
        {
            // args must hold at least one entry, and only the exact string "false" turns off the
            // bobbing.
            if (args[0] == "false")
            {
                floaty.active = false;
            }
        }

        protected virtual void CheckGather()
        {
            var heroCol = level.hero.collisionRect;
            if (heroCol.Intersects(colRect))
            {
                AudioManager.PlaySound("RingGathered", "ring_get");

                status = Status.Gathered;
                currentEffectFrame = 0;
                shader.Active = true;
            }

            // The checks are not exclusive: each overlapping gunner repeats the sound and resets
            // the effect frame in the same update.
            for (var i = 0; i < level.gunnerList.Length; i++)
            {
                var gunnerSprite = level.gunnerList[i];
                if (gunnerSprite.HasValue)
                {
                    if (gunnerSprite.Value.Intersects(colRect))
                    {
                        AudioManager.PlaySound("RingGathered", "ring_get");

                        status = Status.Gathered;
                        currentEffectFrame = 0;
                        shader.Active = true;
                    }
                }
            }

            // In GDC mode the Mechanic NPC can also collect rings.
            if(GameInfo.Options.GDCMode)
            {
                var pinkGeddy = level.npcList["Mechanic"];
                if(pinkGeddy != null)
                {
                    if(pinkGeddy.Intersects(colRect))
                    {
                        AudioManager.PlaySound("RingGathered", "ring_get");

                        status = Status.Gathered;
                        currentEffectFrame = 0;
                        shader.Active = true;
                    }
                }
            }
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                // A status other than None or Gathered gets no per-update work here.
                switch (status)
                {
                    case Status.None:
                        CheckGather();
                        break;
                    case Status.Gathered:
                        UpdateGatherEffect();
                        break;
                }
            }

            base.Update(parent);
        }
    }
}
