/*
 * Models a snow block enemy that melts when hit. Its origin is set for two snow textures, and its
 * position and collision are shifted to match. Any bullet hit updates meltTime and scatters every
 * queued clod around the block. Update shrinks the block toward a target scale of meltTime/100,
 * making dust as it goes, and destroys it near zero scale. Each clod waits 120 to 180 ticks, then
 * shrinks and destroys itself.
 */
using GamedevUtility;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.Movements
{
    public class MeltableSnow : BaseEnemyMovement
    {
        int meltTime;

        Queue<SnowClod> clods;
        public MeltableSnow(Level level, TextureSprite self) : base(level, self)
        {
            // Queue's constructor enumerates the lazy CreateClods at once, so all seven clods
            // exist from construction.
            clods = new Queue<SnowClod>(CreateClods(level, 7));

            meltTime = 100;
            self.spriteID = "Snow" + GameInfo.UniqueSpriteId;

            // The first texture name picks the origin. Any other texture keeps its default origin.
            switch(self.TexRenderer.textureName[0])
            {
                case "levels\\mesos\\snowedge":
                    self.SetOrigin(self.Width / 2, 18);
                    break;
                case "levels\\mesos\\snowcorner":
                    self.setOriginMiddle();
                    self.AddOriginY(9);
                    break;
            }
            // Moving the position by the origin keeps the drawn image where it was placed. The
            // collision box starts at minus the origin so it covers the full destination
            // rectangle.
            self.X += (int)self.origin.X;
            self.Y += (int)self.origin.Y;
            self.SetCollisionDefinition(-(int)self.origin.X, -(int)self.origin.Y, self.DestinationRect.Width, self.DestinationRect.Height);
            level.AddToEnemyList(self);
        }

        IEnumerable<SnowClod> CreateClods(Level level, int count)
        {
            for(int i = 0; i < count; i++)
            {
                var sprite = new TextureSprite(_spriteHandler, "levels\\mesos\\snowClod_13x8", 13, 8);
                sprite.LoadTexture();
                sprite.setOriginMiddle();
                var clod = new SnowClod(level, sprite);
                sprite.AddAnimator(clod);
                yield return clod;
            }
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);

            switch (bullet.GetBulletType)
            {
                case BulletType.AlphonseShotgunBlast:
                    meltTime = 0;
                    break;

                case BulletType.AlphonseLighter:
                    meltTime--;
                    break;
            }

            // Any value under 20 is snapped to 0, which makes the block shrink away completely.
            meltTime = GamedevUtility.Utility.Min(meltTime, 0);
            if (meltTime < 20)
            {
                meltTime = 0;
            }

            // The loop places clods until the queue yields none, so the first hit scatters all
            // seven.
            while (PlaceClod())
            {
            }
        }

        bool PlaceClod()
        {
            var clod = clods.GetMaybe();
            if (clod.HasValue)
            {
                var val = clod.Value;
                var clodSprite = val.self;
                clodSprite.Layer = self.Layer;
                // A clod lands up to 20 pixels to either side of the block and up to 4 pixels
                // above or below it.
                clodSprite.SetPosition(self.X - 20 + Utility.Randomize(40), self.Y - 4 + Utility.Randomize(8));
                // The clod is drawn 1000 z-steps below the block.
                clodSprite.zOrder = self.zOrder - 1000;
                return true;
            }
            return false;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if(!active)
            {
                return;
            }

            // The target scale is meltTime/100. At the starting 100 it is 1, so nothing shrinks
            // until a hit lowers meltTime. At 0 the scale drops 0.01 per tick and the block is
            // destroyed after about 100 ticks.
            var s = meltTime / 100f;
            if (self.Alpha > s)
            {
                var scale = self.GetScale();
                scale = Utility.StepTowards(scale, 0.01f, s);
                self.SetScale(scale);

                if (Utility.IsCloseTo(scale, 0f))
                {
                    self.destroy();
                }

                // Dust appears on every tenth tick while the block shrinks.
                if (level.ticks % 10 == 1)
                {
                    level.effects.CreateDustEffect(self.X, self.Y, self.DestinationRect.Width / 2, self.Layer, 0.005f, -1f, -3f, -2f, 2f, 1.0f, 1.0f);
                }
            }
        }

        class SnowClod : SpriteAnimator
        {
            int meltDelay;
            public SnowClod(Level level, TextureSprite self) : base(level, self)
            {
                // Each clod gets its own random delay, so they do not all vanish together.
                meltDelay = 120 + Utility.Randomize(60);
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);
                if (!active)
                {
                    return;
                }

                meltDelay--;
                if(meltDelay <= 0)
                {
                    var scale = self.GetScale();
                    scale = Utility.StepTowards(scale, 0.02f, 0);
                    self.SetScale(scale);
                    if(Utility.IsCloseTo(scale, 0))
                    {
                        self.destroy();
                    }
                }
            }
        }
    }
}
