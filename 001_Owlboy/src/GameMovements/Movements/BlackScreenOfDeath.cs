using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.Movements
{
    //Fit black screen over the view
    public class BlackScreenOfDeath : SpriteAnimator
    {
        /// <summary>
        /// The self argument is not stored; only the parent passed to Update is moved.
        /// </summary>
        public BlackScreenOfDeath(SpriteHandler sprHandler, TextureSprite self) : base(sprHandler) { }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            //Fit black screen over the view
            parent.X = level.cam.getLeftScreenX() - 100;
            parent.Y = level.cam.getTopScreenY() - 100;

            //Fade into black
            if (parent.Alpha < 1f)
            {
                // Reaches full black in about ten frames.
                parent.Alpha += 0.1f;

                //Begin level-reset when fullblack is reached
                if (parent.Alpha >= 1f)
                    level.cam.heroIsDead = true;
            }
        }
    }
}
