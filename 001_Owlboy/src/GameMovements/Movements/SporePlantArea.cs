/*
 * A spore plant area that seeds three spores at random points inside its first defined rectangle
 * when built. While animation index 0 is current, it spawns more spores at its own position on a
 * randomized countdown. If the hero is within 32 pixels while in hero animation 25 or 26, Disable
 * switches to "broken" and starts a 420-update timer. When that timer runs out, "grow" plays and
 * the spawn countdown is shortened. Each spore gets a SporeDudMovement aimed at the top-center of
 * that first rectangle.
 */
#region

using Owlboy.GameMovements.EnemyMovements;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

#endregion

namespace Owlboy.GameMovements.Movements
{
    public class SporePlantArea : SpriteAnimator
    {
        private int growTimer;
        private int spawnDelay;

        public SporePlantArea(Level level, TextureSprite self) : base(level, self)
        {
            self.CreateAnimations(level, 3);
            self.DefineAnimation(6, -1, 0, 0.15f, -1, "idle");
            self.DefineAnimation(2, -1, 0, 0.3f, -1, "broken");
            self.DefineAnimation(6, 0, 0, 0.15f, 0, "grow");
            // The first timed spawn waits 120 updates plus a random extra; later spawns use 60
            // plus a random extra of up to 90.
            spawnDelay = 120 + Utility.Randomize(120);

            self.setOriginMiddle();
            self.SetCollisionDefinition(-24, -24, 48, 48);

            // definedRectangles must hold at least one rectangle, or indexing [0] throws.
            for (int i = 0; i < 3; i++)
            {
                int posX = self.definedRectangles[0].X + Utility.Randomize(self.definedRectangles[0].Width);
                int posY = self.definedRectangles[0].Y + Utility.Randomize(self.definedRectangles[0].Height);
                SpawnSpore(posX, posY);
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (active)
            {
                // The countdown only runs on animation index 0, so the broken and grow states
                // pause spawning.
                if (self.Animator.CurrentAnimation == 0)
                {
                    spawnDelay--;
                    if (spawnDelay <= 0)
                    {
                        spawnDelay = 60 + Utility.Randomize(90);
                        SpawnSpore();
                    }
                }

                PlatformMovement heroMove = level.heroMove;
                int animation = level.heroMove.animator.CurrentAnimation;
                if (Geometry.PointDistance(self.Position, heroMove.self.Position) < 32f)
                    if (animation == 25 || animation == 26)
                        if (self.Animator.AnimationPlaying != "broken")
                            Disable();

                // The regrow timer only runs while the animator is active.
                if (growTimer > 0)
                {
                    growTimer--;
                    if (growTimer <= 0)
                    {
                        self.Animator.setAnimation("grow");
                        spawnDelay = 30 + Utility.Randomize(30);
                    }
                }
            }
        }

        public void SpawnSpore()
        {
            TextureSprite spore = TextureSprite.CreateSprite(level, "levels\\dungeon2\\sprSpore_29x28", 29, 28, self.X,
                self.Y, self.Layer, true);
            spore.setOriginMiddle();
            spore.collisionDefinition = new Rectangle(-8, -8, 16, 16);
            var anim = new SporeDudMovement(level, spore,
                new Vector2(self.definedRectangles[0].Center.X, self.definedRectangles[0].Y));
            spore.AddAnimator(anim);
            // The launch direction is the plant's angle minus 65 degrees minus a random extra of
            // up to 130 degrees, at speed 1.
            float direction = self.angle - Utility.ToRadians(65 + Utility.Randomize(130));
            anim.velocity = Geometry.ToVector(1f, direction);
        }

        public void SpawnSpore(int x, int y)
        {
            TextureSprite spore = TextureSprite.CreateSprite(level, "levels\\dungeon2\\sprSpore_29x28", 29, 28, x, y,
                self.Layer, true);
            spore.setOriginMiddle();
            spore.SetCollisionDefinition(new Rectangle(-4, -4, 8, 8));
            var target = new Vector2(self.definedRectangles[0].Center.X, self.definedRectangles[0].Y);
            var anim = new SporeDudMovement(level, spore, target);
            spore.AddAnimator(anim);
            // The horizontal push always points toward the target's X, at 1 plus a random extra of
            // up to 0.75.
            if (x < target.X)
                anim.velocity.X = 1.0f + Utility.Randomize(0.75f);
            else
                anim.velocity.X = -(1.0f + Utility.Randomize(0.75f));
        }

        public void Disable()
        {
            AudioManager.PlaySound("SporePlantAreaDisable", "punch");
            self.Animator.setAnimation("broken");
            growTimer = 420;
        }
    }
}
