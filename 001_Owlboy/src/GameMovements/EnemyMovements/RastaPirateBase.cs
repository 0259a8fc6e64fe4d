using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    /// <summary>
    /// Shared base of the rasta pirate's movements (the battle, the cutscene pirates and
    /// PirateMovement): the pirate's animations from AnimationCreator.CreateRastaPirateAnims and a
    /// Gravity on the sprite, which events reach as spranim("RastaPirate", "Gravity").
    /// </summary>
    public class RastaPirateBase : BaseEnemyMovement
    {
        /// <summary>
        /// Slots of CreateRastaPirateAnims: LAND, IDLE and WIELD_KNIVES are the slots of those
        /// names; the other poses take the slots that carry no name there.
        /// </summary>
        protected enum PirateAnimations
        {
            LAND = 2,
            IDLE = 5,
            WIELD_KNIVES = 6,
            SHAKEFIST = 31,
            TURN_DRAMATICALLY = 32,
            POINT_TO_OTUS = 35,
            IDLE_END = 36,
        }

        /// <summary>
        /// Frame counts of sprLandingDust_79x50_strip8.
        /// </summary>
        protected enum LandingDustAnimations
        {
            LANDING_DUST = 8,
        }

        protected readonly TextureSpriteAnimator anims;
        protected readonly Gravity gravity;

        public RastaPirateBase(Level level, TextureSprite self) : base(level, self)
        {
            // A sprite whose first movement is "RastaPirate" already got these animations while
            // the level was built; the others get them here.
            anims = self.GetAnimator<TextureSpriteAnimator>() ?? AnimationCreator.CreateRastaPirateAnims(level.sprites, self);

            gravity = self.GetAnimator<Gravity>();
            if (gravity == null)
            {
                gravity = MovementCreator.CreateGravityMovement(self, level);
                self.AddAnimator(gravity);
            }
        }

        /// <summary>
        /// A turn that cutscenes ask of the pirate; only the pirates that have the pose play it.
        /// </summary>
        public virtual void TurnDramatically()
        {
        }
    }
}
