/*
 * Supplies the factories for two shared particle pools. owlRubble holds 200 Guardian1Rubble
 * pieces, each with a random GuardianRubble image. owlRubbleBreakage holds 50 small debris pieces
 * that fall and fade. This class creates both pools with GetOrCreateNamedPool, while the other
 * classes here only look up owlRubble with GetNamedPool. Each rubble piece keeps a reference back
 * to this spawner so it can ask for breakage effects. The spawner also registers as an interactor.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
    using GamedevUtility;
    using Microsoft.Xna.Framework;
    using Owlboy.GameMovements.Movements;
    using Owlboy.ScreenManagement;
    using Owlboy.ScreenManagement.Animators;

    public class Guardian1RubbleSpawner : SpriteAnimator
    {
        private Pool<ReuseSprite> rubbleBreakPool;

        public Guardian1RubbleSpawner(Level level, TextureSprite self)
            : base(level, self)
        {
            this.rubbleBreakPool = level.sharedPools.GetOrCreateNamedPool("owlRubbleBreakage", 50, this.PremakeGuardianRubbleBreakage);

            level.sharedPools.GetOrCreateNamedPool("owlRubble", 200, this.PremakeGuardianRubble);

            level.AddToInteractors(this);
        }

        private ReuseSprite PremakeGuardianRubble(Pool<ReuseSprite> pool)
        {
            var sprInfo = Sprites.GuardianRubble.GetRandomItem();

            var rubble = new ReuseSprite(this.level, pool, sprInfo);

            // The piece receives this spawner so BreakOnImpact rubble can call
            // CreateRubbleBreakageEffect.
            rubble.AddAnimator(new Guardian1Rubble(this.level, rubble, this));

            return rubble;
        }

        private ReuseSprite PremakeGuardianRubbleBreakage(Pool<ReuseSprite> pool)
        {
            var rubble = new ReuseSprite(this.level, pool, "barb-debris", 12, 13);
            // Chooses the frame by source X, a multiple of 12 picked with Utility.Randomize(4).
            rubble.TexRenderer.SetSourceRectX(12 * Utility.Randomize(4));

            rubble.AddAnimator(new FallingParticle(this.level, rubble));
            rubble.AddAnimator(new FadeOutAndDestroy(this.level, rubble, .1f, 0, false));

            return rubble;
        }

        /// <summary>
        /// Places one debris piece at x, y on the given layer and throws it at 4 to 5 speed, in a
        /// direction of 240 plus up to 60 degrees. Does nothing when the pool yields no piece.
        /// </summary>
        public void CreateRubbleBreakageEffect(int x, int y, SpriteList layer)
        {
            var lolwutSprite = this.rubbleBreakPool.PlaceParticle(x, y, layer);

            if (lolwutSprite.HasValue)
            {
                var fparticle = lolwutSprite.Value.MustGetAnimator<FallingParticle>();            

                fparticle.SetVelocity(4f + Utility.Randomize(1f), Rad.FromDeg(240 + Utility.Randomize(60)));
            }
        }
    }
}
