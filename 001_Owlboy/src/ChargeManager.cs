/*
 * Drives a charge sequence in which every active update shakes the camera each 5 ticks and spawns
 * a speedline particle each 10 ticks, placed either on the front layer at partial alpha or on this
 * sprite's own layer at full alpha. After MoveCamera is called, it pans the stored camera target
 * and slides two groups of right-wall sprites away from their recorded start positions, with the
 * back group moving at 0.6 of the front rate for depth. Crash starts a ratio that holds the back
 * buffer white and then eases it to black. LoadAdditionalContent must run before Update, because
 * it fills the camera target and the wall arrays that Update reads.
 */
using Microsoft.Xna.Framework;
using GamedevUtility;
using System.Linq;
using System.Collections.Generic;

namespace Owlboy
{
    namespace GameMovements.EnemyMovements
    {
        using Owlboy.ScreenManagement;
        using Owlboy.ScreenManagement.Animators;
        using Movements;


        public class ChargeManager : SpriteAnimator
        {
            readonly Pool<ReuseSprite> speedlines;
            readonly SpriteList aboveLayer;

            public ChargeManager(Level level, TextureSprite self) : base(level, self)
            {
                // Fetch all speedlines with height lower than 30
                var speedlineSpriteInfos = Sprites.Speedlines.Where(info => info.height < 30).ToArray();
                // Builds a pool of 60 speedline particles that draw only from the speedline sprite
                // infos shorter than 30.
                speedlines = Pool.Populate<DreadnoughtSpeedline>(level, 60, speedlineSpriteInfos);

                aboveLayer = level.layerDictionary["frontLayer"];
            }

            /// <summary>
            /// The wall arrays and the position arrays are parallel by index, so orig[i] is the
            /// load-time position of rightWall[i].
            /// </summary>
            TextureSprite[] rightWallBack, rightWall;
            Vector2[] origBack, orig;
            public override void LoadAdditionalContent()
            {
                camTarget = level.storedSprites["CamTarget"];
                // Fetches "rightwallback-1" to "-3" and "rightwall-1" to "-11", which gives three
                // back pieces and eleven front pieces.
                rightWallBack = GetRightWall("rightwallback", 1, 3).ToArray();
                rightWall = GetRightWall("rightwall", 1, 11).ToArray();
                origBack = rightWallBack.Select(spr => spr.Pos).ToArray();
                orig = rightWall.Select(spr => spr.Pos).ToArray();

                // Turns off Molstrom's Gravity animator so it is not pulled down during the
                // sequence.
                level.storedSprites["Molstrom"].GetAnimator<Gravity>().active = false;
            }
            /// <summary>
            /// Lazily yields stored sprites named name-min through name-max inclusive, so min 1 and
            /// max 3 give three lookups.
            /// </summary>
            IEnumerable<TextureSprite> GetRightWall(string name, int min, int max)
            {
                for (int i = min; i <= max; i++)
                {
                    string full = name + "-" + i;
                    var sprite = level.storedSprites[full] as TextureSprite;
                    yield return sprite;
                }
            }
            float rightWallOffset;
            Vector2 camVel;
            Vector2 camPos;
            Sprite camTarget;
            bool moveCamera;
            float crashRatio;

            public void MoveCamera()
            {
                moveCamera = true;
                // Starts the pan from wherever the target sits now, so the camera does not jump.
                camPos = camTarget.Pos;
            }
            public void Crash()
            {
                // Nudges crashRatio above zero, which is what enables the fade branch in Update;
                // each further call adds another 0.005.
                crashRatio += 0.005f;

                level.MainGameFrame.ScreenFade = 255;
                AudioManager.PlaySound("chargeManagerCrash", "sndExplosionSmall");
            }
            public override void Update(Sprite parent)
            {
                base.Update(parent);
                if (!active) return;

                if (level.ticks % 5 == 0)
                {
                    level.cam.SetWildShake(5, 0.2f, 3);
                }
                if (level.ticks % 10 == 0)
                {
                    Rectangle viewRect = level.cam.ViewRect;
                    Vector2 viewCenter = viewRect.Center.AsVector2();

                    // The origin is the view center plus a vector one view-width long at -20
                    // degrees, moved along the 225-degree axis by a random amount offset from
                    // -200.
                    Vector2 verticalOffset = (1.0f * viewRect.Width).ToVector(-20.Rad());
                    Vector2 horizontalOffset = (-200f + 400.Randomize()).ToVector((225).Rad());

                    Vector2 origin = viewCenter + verticalOffset + horizontalOffset;
                    bool showAbove = 1.0f.Randomize() > 0.7f;

                    // Speedlines on the front layer get alpha between 0.6 and 0.8 plus a random
                    // part, while those behind stay opaque.
                    SpriteList aboveOrBelow = showAbove ? aboveLayer : self.Layer;
                    float alpha = showAbove ? 0.6f + 0.2f.Randomize() : 1.0f;

                    speedlines.PlaceParticle(origin, aboveOrBelow).Try(speedline =>
                    {
                        speedline.Alpha = alpha;
                    });
                }

                if (moveCamera)
                {
                    int constantFast = 2;
                    // Pi minus 20 degrees is 160 degrees, the same heading used for the speedlines
                    // and the walls.
                    var direction = Rad.Pi - Rad.FromDeg(20);
                    // Velocity grows by 0.2 per tick and is clamped to length 2, so with a fixed
                    // heading it reaches full speed after about 10 ticks.
                    camVel += 0.2f.ToVector(direction);
                    if (camVel.Length() > constantFast)
                        camVel = ((float) constantFast).ToVector(direction);

                    camPos += camVel;

                    camTarget.SetPosition(camPos);

                    // Front walls slide 24 per tick, and the back walls move 0.6 of that, which is
                    // 14.4 per tick.
                    rightWallOffset += 24;
                    for (int i = 0; i < rightWall.Length; i++)
                    {
                        var spr = rightWall[i];
                        var startPos = orig[i];
                        var pos = startPos + rightWallOffset.ToVector(160.Rad());
                        spr.SetPosition(pos);
                    }

                    for (int i = 0; i < rightWallBack.Length; i++)
                    {
                        var spr = rightWallBack[i];
                        var startPos = origBack[i];
                        var pos = startPos + (rightWallOffset * 0.6f).ToVector(160.Rad());
                        spr.SetPosition(pos);
                    }
                }

                // After one Crash, the ratio goes 0.005, 0.015 and onward, so the buffer stays
                // white for about 100 ticks before colorRatio rises from 0 toward black.
                if (crashRatio > 0)
                {
                    crashRatio += 0.01f;
                    
                    Color color;
                    if (crashRatio < 1)
                    {
                        color = Color.White;
                    } else
                    {
                        float colorRatio = crashRatio - 1;
                        color = Tween.ByFunction(Color.White, Color.Black, colorRatio, Tween.EaseOutSine);
                    }
                    
                    level.MainGameFrame.BackBufferColor = color;
                }
            }

            /// <summary>
            /// A speedline is drawn at the same 160-degree angle it travels along, it keeps
            /// updating while offscreen, and it destroys itself once it passes 5 pixels beyond the
            /// camera's left edge or drops below the camera's bottom.
            /// </summary>
            class DreadnoughtSpeedline : BaseParticle
            {
                public DreadnoughtSpeedline(Level level, TextureSprite self) : base(level, self)
                {
                    self.setOriginMiddle();
                    self.UpdateOffscreen = true;
                    self.angle = (Rad.Pi - Rad.FromDeg(20)).Angle;
                }
                public override void Update(Sprite parent)
                {
                    base.Update(parent);
                    UpdatePos();

                    var dest = self.RealDestRect;
                    if (dest.Right < level.cam.Left() - 5 || dest.Top > level.cam.Bottom())
                        self.destroy();
                }
                public override void Reset()
                {
                    base.Reset();
                    // Each reuse from the pool restores the fixed speed of 60 along 160 degrees.
                    velocity = (60f).ToVector(Rad.Pi - Rad.FromDeg(20));
                }
            }
        }
    }
}
