/*
 * Contains two factories for falling background rocks on the "bg" layer, one near variant and one
 * further variant, plus an Update that reads the hero's X on active frames. Each factory picks one
 * of three textures at random, flips it horizontally half the time, centres its origin and places
 * it at the given point. It then attaches a DreamDebris and a RotatorMovement with random speeds.
 */
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.Movements
{
    public class BackrockSpawner : SpriteAnimator
    {
        private int timer, interval;
        private readonly List<TextureSprite> backrocks;

        public BackrockSpawner(Level level, TextureSprite self) : base(level, self)
        {
            backrocks = new List<TextureSprite>();
            self.UpdateOffscreen = true;
            interval = 100;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            var hero = level.hero;
            if (active)
            {
                var xPos = hero.X;
            }
        }

        private TextureSprite CreateBackrock(int x, int y)
        {
            TextureSprite backrock = null;
            // Next(3) yields 0, 1 or 2, so one of the three cases always assigns backrock.
            int randNo = GameInfo.random.Next(3);
            switch (randNo)
            {
                case 0: backrock = new TextureSprite(_spriteHandler, "Levels\\Level1\\back_rock1", 97, 86);
                    break;
                case 1: backrock = new TextureSprite(_spriteHandler, "Levels\\Level1\\back_rock2", 110, 122);
                    break;
                case 2: backrock = new TextureSprite(_spriteHandler, "Levels\\Level1\\back_rock3", 85, 96);
                    break;
            }
            randNo = GameInfo.random.Next(2);
            if (randNo == 1)
                backrock.flipped = SpriteEffects.FlipHorizontally;
            backrock.SpriteRenderer.loadTexture();
            backrock.setOriginMiddle();
            backrock.UpdateOffscreen = true;
            level.layerDictionary["bg"].AddSprite(backrock);
            backrock.X = x;
            backrock.Y = y;
            // Near rocks get a zOrder from -1099 to -100, and far rocks from -19999 to -10000, so
            // the two groups sit in separate depth bands.
            backrock.zOrder = -100 - GameInfo.random.Next(1000);

            // The last argument is a random value in (-2, -1] for near rocks. Far rocks use (-1,
            // -0.5], so further rocks get the smaller magnitude.
            DreamDebris fallDown = new DreamDebris(_spriteHandler, backrock, 0, (float)(-(1d + GameInfo.random.NextDouble() * 1d)));
            // Rotation speed is a random value in (-1, 1], so rocks spin either way.
            RotatorMovement rotate = new RotatorMovement(_spriteHandler, (float)(1d - GameInfo.random.NextDouble() * 2d));
            backrock.AddAnimator(fallDown);
            backrock.AddAnimator(rotate);
            return backrock;
        }

        private TextureSprite CreateFurtherBackRock(int x, int y)
        {
            TextureSprite backrock = null;
            int randNo = GameInfo.random.Next(3);
            switch (randNo)
            {
                case 0: backrock = new TextureSprite(_spriteHandler, "Levels\\Level1\\back_rock_far1", 41, 46);
                    break;
                case 1: backrock = new TextureSprite(_spriteHandler, "Levels\\Level1\\back_rock_far2", 48, 60);
                    break;
                case 2: backrock = new TextureSprite(_spriteHandler, "Levels\\Level1\\back_rock_far3", 45, 41);
                    break;
            }
            randNo = GameInfo.random.Next(2);
            if (randNo == 1)
                backrock.flipped = SpriteEffects.FlipHorizontally;
            backrock.SpriteRenderer.loadTexture();
            backrock.setOriginMiddle();
            backrock.UpdateOffscreen = true;
            level.layerDictionary["bg"].AddSprite(backrock);
            backrock.X = x;
            backrock.Y = y;
            backrock.zOrder = -10000 - GameInfo.random.Next(10000);

            DreamDebris fallDown = new DreamDebris(_spriteHandler, backrock, 0, (float)(-(0.5d + GameInfo.random.NextDouble() * 0.5d)));
            RotatorMovement rotate = new RotatorMovement(_spriteHandler, (float)(1d - GameInfo.random.NextDouble() * 2d));
            backrock.AddAnimator(fallDown);
            backrock.AddAnimator(rotate);
            return backrock;
        }
    }
}
