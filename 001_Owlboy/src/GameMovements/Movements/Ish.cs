/*
 * A floating pickup that, on first touch, freezes the hero in a pose, hovers above the hero's
 * head, and waits for X before releasing the hero and destroying itself. The cutscene bars and the
 * input lock are both requested under the key "ish" and cancelled under the same key. A 60-frame
 * timer delays when X is accepted.
 */
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.Movements
{
    public class Ish : SpriteAnimator
    {
        private bool pickedUp;
        private VerticalSinWaveMovement sin;
        private int timer;

        public Ish(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            // Pickups use 32-pixel cells of the itemPickups texture.
            self.SetNewTexture(32, 32, new string[] { "itemPickups" });
            self.Visible = true;
            self.Alpha = 1.0f;

            // args must hold at least one entry. Only "blue" selects a cell, column 4 of row 0,
            // which gives source rectangle (128, 0, 32, 32); any other type uses cell (0, 0).
            var type = args[0];
            int x = 0;
            int y = 0;

            if (type == "blue")
            {
                x = 4;
                y = 0;
            }

            self.SetSourceRect(x * 32, y * 32, 32, 32);

            // A 32 by 32 box whose bottom centre sits at the sprite's position.
            self.SetCollisionDefinition(-16, -32, 32, 32);
            sin = new VerticalSinWaveMovement(level.sprites, self, .02f, 5, false);
            self.AddAnimator(sin);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (active == false)
            {
                return;
            }

            var hero = level.hero;
            var playerMovement = level.heroMove;
            var heroAnimator = level.heroMove.animator;

            // pickedUp ensures the capture runs only once.
            if (self.CollidesWith(hero) && pickedUp == false)
            {
                pickedUp = true;
                level.CutsceneManager.RequestCutsceneBars("ish");

                playerMovement.InputDisabled.AddRequest("ish");
                playerMovement.horizontalSpeed = 0;
                heroAnimator.PlayAnimation(39);
                // The old bobbing animator is removed and a new one added after the item is placed
                // 60 pixels above the hero.
                self.SpriteAnimators.Remove(sin);
                self.Y = hero.Y - 60;
                sin = new VerticalSinWaveMovement(level.sprites, self, .02f, 5, false);
                self.AddAnimator(sin);
                self.X = hero.X;
                timer = 60;
            }

            // X is ignored until the timer has counted down to 0, so the release can't come in the
            // same frames as the touch.
            if (pickedUp && timer == 0)
            {
                var state = Input.State;
                if (state.XPressed)
                {
                    level.CutsceneManager.CancelCutsceneBarRequest("ish");
                    playerMovement.InputDisabled.CancelRequest("ish");
                    playerMovement.RestoreAnimation();
                    self.destroy();
                }
            }

            // Decrementing after the check means X is first read 60 updates after the pickup.
            if (timer > 0)
            {
                timer--;
            }
        }
    }
}
