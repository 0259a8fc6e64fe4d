/*
 * Scatters drifting mist sprites across several scrolling layers and fades them in while the hero
 * stands inside any of the sprite's defined rectangles, fading them out otherwise. The constructor
 * reads leading options, then one "layer:speed" argument per layer, and builds a MistList for each
 * layer from sprites made by CreateMist. Each Update moves every list by its accumulated speed,
 * wraps sprites that leave the camera to the opposite edge, and steps their alpha. PoisonRatio
 * re-tints every list between the configured colour and light green.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Owlboy.GameMovements.EnvironmentMovements
{
    public class MistManager : SpriteAnimator
    {
        /// <summary>
        /// One entry per layer argument, each holding its own speed, scrolling coefficient and
        /// sprites.
        /// </summary>
        private List<MistList> mistLists;
        /// <summary>
        /// Index of the texture CreateMist uses next; it cycles from 0 to 4 and is shared by all
        /// layers.
        /// </summary>
        private int currentMist;
        private float m_poisonRatio;

        private readonly Color origColor;
        private readonly Color poisonColor;

        public MistManager(Level level, TextureSprite self, string[] args) :  base(level, self)
        {
            CameraMovement cam = level.cam;
            this.mistLists = new List<MistList>();
            int xOff = 0;

            Color tint = Color.White;
            int mpl = 3;
            int argStart = 0;
            // Leading "color:" and "mistsPerLayer:" options may come in any order. The loop stops
            // at the first argument that is neither, leaving argStart at the first layer argument.
            for (; args[argStart].StartsWith("color:") || args[argStart].StartsWith("mistsPerLayer:"); argStart++)
            {
                if (args[argStart].StartsWith("color:"))
                {
                    tint = ParseColor(args[argStart]);
                }
                    
                if (args[argStart].StartsWith("mistsPerLayer:"))
                {
                    string countText = args[argStart].Replace("mistsPerLayer:","");
                    mpl = Parse.AsInt(countText);
                }
            }
            args = args.Skip(argStart).ToArray();

            for (int i = 0; i < args.Length; i++)
            {
                // Each layer argument is "name:speed"; e.g. "back:0.5" looks up layer "back" and
                // gives its list a move speed of -0.5.
                string[] layer = args[i].Split(':');
                SpriteList slayer = level.layerDictionary[layer[0]];
                float speed = Parse.AsFloat(layer[1]);

                Vector2 scroll = slayer.scrollingCoeff;
                Rectangle viewRect = cam.ViewRect;
                MistList mistList = new MistList(-speed, scroll);

                // Start positions are multiplied by the layer's scrolling coefficient to put them
                // in the layer's scrolled space. All mists of one layer start at the same point
                // and spread out only as they wrap.
                float xPos =  (viewRect.Left + xOff) * scroll.X;
                float yPos = (self.definedRectangles[0].Top + Utility.Randomize(self.definedRectangles[0].Height)) * scroll.Y;

                for (int j = 0; j < mpl; j++)
                {
                    TextureSprite mist = CreateMist((int) xPos, (int)yPos, slayer);
                    mistList.mists.Add(mist);
                }

                // Staggers each layer's start horizontally. For example, the offsets might run 0,
                // 170, 350, 530, then 720, which wraps to 120; the actual steps depend on
                // Utility.Randomize(50).
                xOff += 150 + Utility.Randomize(50);

                if (xOff > 600)
                    xOff -= 600;

                this.mistLists.Add(mistList);
            }

            // White counts as no tint, but origColor is still stored below so PoisonRatio blends
            // from it.
            if (tint != Color.White)
            {
                foreach (MistList list in this.mistLists)
                {
                    list.SetTint(tint);
                }
            }


            origColor = tint;
            poisonColor = Color.LightGreen;

            self.UpdateOffscreen = true;
            level.AddToInteractors(this);
        }

        /// <summary>
        /// Blends linearly from origColor at 0 to light green at 1, so 0.5 gives the midpoint.
        /// Setting the same value again skips the re-tint.
        /// </summary>
        public float PoisonRatio
        {
            get { return this.m_poisonRatio; }
            set
            {
                if (value != this.m_poisonRatio)
                {
                    this.m_poisonRatio = value;
                    Color blendedColor = Tween.ByFunction(origColor, poisonColor, m_poisonRatio, Tween.LinearTween);
                    foreach (MistList list in this.mistLists)
                    {
                        list.SetTint(blendedColor);
                    }

                }
            }
        }


        /// <summary>
        /// Expects "color:R;G;B"; e.g. "color:200;180;255" becomes Color(200, 180, 255).
        /// </summary>
        private Color ParseColor(string colorString)
        {
            string removedPrefix = colorString.Replace("color:", "");
            string[] rgb = removedPrefix.Split(';');
            int red = Parse.AsInt(rgb[0]);
            int green = Parse.AsInt(rgb[1]);
            int blue = Parse.AsInt(rgb[2]);

            return new Color(red, green, blue);
        }


        /// <summary>
        /// Rotates through five mist textures on successive calls. With three mists per layer, the
        /// first layer gets textures 0, 1 and 2, and the next gets 3, 4 and 0. Each mist is centred
        /// horizontally on its X, starts invisible and is randomly flipped.
        /// </summary>
        public TextureSprite CreateMist(int x, int y, SpriteList layer)
        {
            TextureSprite mist = null;

            switch(this.currentMist)
            {
                // The default label shares case 0, so an out-of-range index still yields a sprite.
                default:
                case 0:
                    mist = TextureSprite.CreateSprite(level, "Levels\\Misc\\_Mist\\mist_99x22", 99, 22, x, y, layer, true);
                    break;

                case 1:
                    mist = TextureSprite.CreateSprite(level, "Levels\\Misc\\_Mist\\mist_533x265", 533, 265, x, y, layer, true);
                    break;

                case 2:
                    mist = TextureSprite.CreateSprite(level, "Levels\\Misc\\_Mist\\mist_60x11", 60, 11, x, y, layer, true);
                    break;

                case 3:
                    mist = TextureSprite.CreateSprite(level, "Levels\\Misc\\_Mist\\mist_628x314", 628, 314, x, y, layer, true);
                    break;

                case 4:
                    mist = TextureSprite.CreateSprite(level, "Levels\\Misc\\_Mist\\mist_50x10", 50, 10, x, y, layer, true);
                    break;
            }
            
            this.currentMist += 1;

            if (this.currentMist >= 5)
                this.currentMist = 0;

            if (mist != null)
            {
                mist.SetOriginX(mist.Width / 2);
                mist.Alpha = 0.0f;
                mist.IsFlipped = Utility.Round(Utility.Randomize(1)) == 0;
            }

            return mist;
        }


        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!this.active)
                return;

            // Set when the hero's collision rectangle overlaps any defined rectangle; it decides
            // whether mists fade in or out this frame.
            bool displayWalls = false;

            Rectangle heroRect = level.hero.collisionRect;

            CameraMovement cam = level.cam;

            foreach (Rectangle rect in self.definedRectangles)
            {
                if (heroRect.Intersects(rect))
                {
                    displayWalls = true;
                }
            }

            foreach(MistList mistList in mistLists)
            {
                // moveSpeed is the negated layer speed, so a positive configured speed drifts
                // mists toward lower X.
                mistList.cumulativeX += mistList.moveSpeed;
                Vector2 scroll = mistList.scroll;
                int camLeft = cam.Left(scroll.X);
                int camRight = cam.Right(scroll.X);
                int camTop = cam.Top(scroll.Y);
                int camBottom = cam.Bottom(scroll.Y);
                // The unscrolled view rectangle; wrapped mists take a random coordinate within it,
                // scaled into the layer's space.
                Rectangle displayedRectReal = cam.GetViewRect();

                foreach (TextureSprite mist in mistList)
                {
                    // Horizontal wraps use the origin, which is half the width, as a margin. A
                    // mist therefore disappears fully before it reappears on the other side at a
                    // random height.
                    if (mist.X < camLeft - mist.origin.X)
                    {
                        mist.X = camRight + (int)mist.origin.X;
                        mist.Y = (int)((displayedRectReal.Y + Utility.Randomize(displayedRectReal.Height)) * scroll.Y);
                    }

                    if (mist.X > camRight + mist.origin.X)
                    {
                        mist.X = camLeft - (int)mist.origin.X;
                        mist.Y = (int)((displayedRectReal.Y + Utility.Randomize(displayedRectReal.Height)) * scroll.Y);
                    }

                    // Vertical wraps use the full height as the margin and pick a new random X.
                    if (mist.Y < camTop - mist.Height)
                    {
                        mist.Y = camBottom + mist.Height;
                        mist.X = (int)((displayedRectReal.X + Utility.Randomize(displayedRectReal.Width)) * scroll.X);
                    }

                    if (mist.Y > camBottom + mist.Height)
                    {
                        mist.Y = camTop - mist.Height;
                        mist.X = (int)((displayedRectReal.X + Utility.Randomize(displayedRectReal.Width)) * scroll.X);
                    }


                    // Only the whole-pixel part of the accumulated speed moves the sprites; the
                    // fraction is kept below.
                    mist.X += Utility.Floor(mistList.cumulativeX);

                    if (displayWalls)
                    {
                        // Fades in toward 0.4 by 0.002 per frame, so an invisible mist takes 200
                        // frames to reach it; fading out is faster at 0.003.
                        mist.Alpha = Utility.StepTowards(mist.Alpha, 0.002f, 0.4f);
                    }
                    else
                    {
                        mist.Alpha = Utility.StepTowards(mist.Alpha, 0.003f, 0.0f);
                    }
                }
                // Keeps the fractional remainder. With moveSpeed -0.3 the total goes -0.3 (move
                // -1, keep 0.7), then 0.4, then 0.1, then -0.2 (move -1, keep 0.8), averaging 0.3
                // pixels per frame.
                mistList.cumulativeX -= Utility.Floor(mistList.cumulativeX);
            }

   

        }
        
    }
}
