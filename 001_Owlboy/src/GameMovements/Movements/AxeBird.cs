/*
 * Enemy movement that defines three animations and starts with 7 health, leaving content loading
 * and per-frame updates to BaseEnemyMovement.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class AxeBird : BaseEnemyMovement
    {
        private Vector2 pos;
        private Vector2 velocity;

        private int rectIndex;

        public AxeBird(Level level, TextureSprite self) : base(level, self) {

            // The count passed here equals the number of DefineAnimation calls that follow.
            self.CreateAnimations(level, 3);

            self.DefineAnimation(8, -1, 0, 0.12f, -1, "fly");
            self.DefineAnimation(8, -1, -1, 0.12f, -1, "axe");
            self.DefineAnimation(1, 0, 0, 0.12f, -1, "axeStop");

            health = 7;


        }

        public override void LoadAdditionalContent() {
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent) {
            base.Update(parent);
        }
    }
}
