/*
 * Sways the camera with two drifting sine waves. Each frame, both phases advance by a base step
 * plus a random part, and their sines, scaled by shipSpeed, go to level.cam.UpdateSway.
 * PlayShipCreak plays a creak sound when called.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class ShipMotionManager : SpriteAnimator
    {

        private float shipSpeed;
        private float shipRatioX;
        private float shipRatioY;

        public ShipMotionManager(Level level, TextureSprite self) : base(level, self)
        {
            shipSpeed = 5;
            self.UpdateOffscreen = true;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
        }

        public void PlayShipCreak()
        {
            AudioManager.PlaySound("ShipCreak", "shipCreak");
        }

        public override void Update(Sprite parent)
        {
            // The X phase advances about twice as fast as the Y phase: 0.01 plus a random part,
            // against 0.005 plus a random part.
            shipRatioX += 0.01f + Utility.Randomize(0.01f);
            shipRatioY += 0.005f + Utility.Randomize(0.005f);

            // ratio is shipSpeed / 2 capped at 1. With shipSpeed 5 it is 1, so the sway reaches at
            // most 0.75 horizontally and 0.5 vertically.
            var ratio = shipSpeed / 2;
            if (ratio > 1)
            {
                ratio = 1;
            }

            float setX = Geometry.Sin(shipRatioX) * ratio * 0.75f;
            float setY = Geometry.Sin(shipRatioY) * ratio / 2;

            level.cam.UpdateSway(setX, setY);
        }
    }
}
