/*
 * A spore plant configured by arguments. args[0] and args[1] give the target point. Three spores
 * are seeded 100 pixels either side of the target X, between the target Y and the plant's Y. More
 * spores spawn on a countdown while anims is on animation 0. A hero in animation 25 or 26 within
 * 32 pixels sets animation 1 and a 420-update timer. When that runs out, animation 2 plays, and
 * when it finishes the plant returns to 0 with a short delay. Each spore is added to
 * level.spriteLayer explicitly.
 */
#region

using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

#endregion

namespace Owlboy.GameMovements.Movements
{
    public class SporePlantDudMovement : SpriteAnimator
    {
        private TextureSpriteAnimator anims;
        private int growTimer;
        private int spawnDelay;
        private Vector2 sporePosTarget;

        public SporePlantDudMovement(SpriteHandler spriteHandler, TextureSpriteAnimator anims, string[] args,
            TextureSprite self) : base(spriteHandler)
        {
            this.anims = anims;
            this.self = self;
            // args needs at least two integer strings; int.Parse throws on anything else, and
            // indexing throws if there are fewer.
            sporePosTarget = new Vector2(int.Parse(args[0]), int.Parse(args[1]));
            // NextDouble is in [0,1), so the first timed spawn comes after 121 to 240 updates.
            spawnDelay = 240 - (int) (GameInfo.random.NextDouble() * 120.0);
            for (int i = 0; i < 3; i++)
            {
                int posX = (int) (sporePosTarget.X - 100f + (float) (200 * GameInfo.random.NextDouble()));
                // Y falls between the target Y and the plant's Y; for example, target 100 and
                // plant 300 give 100 up to just under 300.
                int posY = (int) (sporePosTarget.Y + (float) (GameInfo.random.NextDouble() * (self.Y - sporePosTarget.Y)));
                spawnSpore(posX, posY);
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // The counter runs in every animation, but spawning only fires on animation 0. The
            // reset after regrowing replaces whatever value it reached meanwhile.
            spawnDelay--;
            if (spawnDelay <= 0 && anims.CurrentAnimation == 0)
            {
                // Later spawn delays are 61 to 150 updates.
                spawnDelay = 150 - (int) (GameInfo.random.NextDouble() * 90.0);
                spawnSpore();
            }

            if (Vector2.Distance(new Vector2(parent.X, parent.Y),
                new Vector2(level.hero.X, level.hero.Y)) < 32f)
                if (level.heroMove.animator.CurrentAnimation == 25 || level.heroMove.animator.CurrentAnimation == 26)
                    if (anims.CurrentAnimation != 1)
                        Disable();

            if (growTimer > 0)
            {
                growTimer--;
                if (growTimer <= 0) anims.setAnimation(2);
            }

            // Once the animation started by the expired growTimer finishes, spawning resumes after
            // 30 to 59 updates.
            if (anims.CurrentAnimation == 2 && anims.AnimationFinished)
            {
                anims.setAnimation(0);
                spawnDelay = 30 + GameInfo.random.Next(30);
            }
        }

        public void spawnSpore()
        {
            var spr = new TextureSprite(_spriteHandler, "levels\\dungeon2\\sprSpore_29x28", 29, 28);
            spr.SpriteRenderer.loadTexture();
            spr.setOriginMiddle();
            spr.X = self.X;
            spr.Y = self.Y;

            spr.collisionDefinition = new Rectangle(-4, -4, 8, 8);
            spr.UpdateOffscreen = false;
            var anim = new SporeDudMovement(level, spr, sporePosTarget);
            spr.AddAnimator(anim);
            // The push depends on the plant's angle. At 0 it heads toward the target X. At an
            // angle whose truncated degree value is 45 it goes right, and at any other angle it
            // goes left. The speed is 1 to 1.75.
            if (self.angle == 0)
            {
                if (self.X < sporePosTarget.X)
                    anim.velocity.X = (float) (1.0 + GameInfo.random.NextDouble() * 0.75);
                else
                    anim.velocity.X = -(float) (1.0 + GameInfo.random.NextDouble() * 0.75);
            }
            else if ((int) MathHelper.ToDegrees(self.angle) == 45)
                anim.velocity.X = (float) (1.0 + GameInfo.random.NextDouble() * 0.75);
            else
                anim.velocity.X = -(float) (1.0 + GameInfo.random.NextDouble() * 0.75);

            level.spriteLayer.AddSprite(spr);
        }

        public void spawnSpore(int x, int y)
        {
            var spr = new TextureSprite(_spriteHandler, "levels\\dungeon2\\sprSpore_29x28", 29, 28);
            spr.SpriteRenderer.loadTexture();
            spr.setOriginMiddle();
            spr.X = x;
            spr.Y = y;
            // Seeded spores keep updating offscreen, while timed spores from spawnSpore() set
            // UpdateOffscreen to false.
            spr.UpdateOffscreen = true;

            spr.collisionDefinition = new Rectangle(-4, -4, 8, 8);
            spr.UpdateOffscreen = true;
            var anim = new SporeDudMovement(level, spr, sporePosTarget);
            spr.AddAnimator(anim);
            if (x < sporePosTarget.X)
                anim.velocity.X = (float) (1.0 + GameInfo.random.NextDouble() * 0.75);
            else
                anim.velocity.X = -(float) (1.0 + GameInfo.random.NextDouble() * 0.75);

            level.spriteLayer.AddSprite(spr);
        }

        public void Disable()
        {
            AudioManager.PlaySound("SporePlantDudDisable", "punch");
            anims.setAnimation(1);
            growTimer = 420;
        }
    }
}
