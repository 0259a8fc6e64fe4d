/*
 * Animates a hatch sprite open and closed with sounds. The chase-bomb variant uses the hatch to
 * release a single pooled bomb. Spawn opens the hatch and starts a 30-tick countdown. When that
 * countdown ends, Update places the bomb 66 pixels above the hatch, resets it and starts it
 * rolling, then closes the hatch about 30 ticks later. Despawn destroys the bomb that was placed
 * last, if there is one.
 */
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class BarrelHatchBase : SpriteAnimator
    {
        public BarrelHatchBase(Level level, TextureSprite self) : base(level, self)
        {
            // Four animations are indexed 0 to 3. Open plays 1, Update follows a finished 1 with
            // 2, and Close plays 3.
            self.CreateAnimations(level, 4);
            self.DefineAnimation(1, -1, 0, 0.120f);
            self.DefineAnimation(00010, 00000, 0, 0.080f);
            self.DefineAnimation(1, -1, 0, 0.120f);
            self.DefineAnimation(00005, 00000, 0, 0.080f, 0);
        }

        public void Open()
        {
            AudioManager.PlaySoundPitched("HatchOpen", "hatchHiss", 0.3f);
            self.Animator.setAnimation(1);
        }

        public void Close()
        {
            AudioManager.PlaySoundPitched("HatchOpen", "chaintimer05", 0f);
            self.Animator.setAnimation(3);
        }
    }

    public class BarrelHatchChaseBomb : BarrelHatchBase
    {
        ChaseBombBorderPatrol chaseBomb;
        Arguments args;
        Pool<ReuseSprite> chaseBombPool;

        int spawnDelay;
        int closeDelay;

        public BarrelHatchChaseBomb(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            this.args = args;

            // The pool holds one sprite, so only one bomb is out at a time. When PlaceParticle has
            // no value to give, the HasValue check in Update skips spawning.
            chaseBombPool = new Pool<ReuseSprite>(1, CreateBomb);
        }

        public override void LoadAdditionalContent()
        {
            foreach (var bomb in chaseBombPool)
            {
                bomb.MustGetAnimator<ChaseBombBorderPatrol>().LoadAdditionalContent();
            }
        }

        ReuseSprite CreateBomb(Pool<ReuseSprite> pool)
        {
            ReuseSprite sprite = new ReuseSprite(level, pool, "Enemies\\ChaseBomb\\spr_ChaseBomb_58x56", 58, 56);

            // The bomb is given the hatch's own defined rectangles rather than a list of its own.
            sprite.definedRectangles = self.definedRectangles;
            sprite.AddAnimator(new ChaseBombBorderPatrol(level, sprite, args));
            return sprite;
        }

        public void Spawn()
        {
            Open();
            spawnDelay = 30;
        }

        public void Despawn()
        {
            if (chaseBomb != null)
            {
                chaseBomb.self.destroy();
            }
        }

        public override void Update(Sprite parent)
        {
            //Handle Chase Bomb Spawning
            if (spawnDelay > 0)
            {
                spawnDelay--;
                if (spawnDelay <= 0)
                {
                    // The 66-pixel upward offset is used both here and in SetPosition below, so
                    // the two must change together.
                    var bombSprite = chaseBombPool.PlaceParticle(self.X, self.Y - 66, level.spriteLayer);
                    if (bombSprite.HasValue)
                    {
                        chaseBomb = bombSprite.Value.MustGetAnimator<ChaseBombBorderPatrol>();
                        chaseBomb.self.Visible = true;
                        chaseBomb.Reset();
                        chaseBomb.self.SetPosition(self.X, self.Y - 66);
                        chaseBomb.Shoot(0f, 0f);
                        chaseBomb.SetPatrolAfterRoll(true);
                        chaseBomb.self.Animator.setAnimation(0);
                        chaseBomb.SetUnfoldDelay(30);
                    }
                }
                // This runs on every tick of the spawn countdown, so closeDelay stays at 30 until
                // spawning ends. Close then comes about 30 ticks after the bomb appears.
                closeDelay = 30;
            }

            //Handle Hatch closing after spawn.
            if (closeDelay > 0)
            {
                closeDelay--;
                if (closeDelay <= 0)
                {
                    Close();
                }
            }

            // Once the opening animation has played through, the hatch switches to animation 2 and
            // stays open until Close.
            if (self.Animator.IsFinished && self.Animator.CurrentAnimation == 1)
            {
                self.Animator.setAnimation(2);
            }

            base.Update(parent);
        }
    }
}
