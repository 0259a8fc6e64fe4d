/*
 * Keeps a pool of ten arrow indicators and picks up the level's enemy searcher once content loads.
 * Each Arrow follows one target sprite: it sits 20 units from the target's centre on the hero's
 * side, is mapped to screen space through the camera, and is pushed back inside the screen edges.
 * A new target plays a pop-out scale bounce, and the arrow fades by 0.1 per update once its target
 * is gone or the arrow lies in bounds.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.PlayerMovements
{
    public class EnemyIndicator : SpriteAnimator
    {
        const int MaxArrows = 10;
        EnemyManager manager;
        Arrow[] arrows;
        List<Arrow> activeArrows;

        public EnemyIndicator(Level level, TextureSprite self) : base(level, self)
        {
            activeArrows = new List<Arrow>(MaxArrows);
            arrows = new Arrow[MaxArrows];
            for (int i = 0; i < MaxArrows; i++)
            {
                arrows[i] = new Arrow(level);
            }
        }


        public override void LoadAdditionalContent()
        {
            manager = level.enemySearcher;
        }


        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
            {
                return;
            }
        }

        class Arrow
        {
            Level level;
            TextureSprite arrowSprite;
            Option<Sprite> target;
            Option<Sprite> previousTarget;
            /// <summary>
            /// 0 means a bounce is ready to start once a target exists, values between 0 and 1 mean
            /// a bounce is in progress, and 1 or more means it has finished.
            /// </summary>
            float bounceRatio;

            public Arrow(Level level)
            {
                this.level = level;
                arrowSprite = new TextureSprite(level.sprites, "Tutorial\\arrow1", 14, 19);
                arrowSprite.LoadTexture();
                arrowSprite.setOriginMidLeft();
            }


            public bool ShouldUpdate => arrowSprite.Alpha > 0 || Bouncing || StartBouncing;
            bool Bouncing => bounceRatio > 0 && bounceRatio < 1;
            bool StartBouncing => bounceRatio == 0 && HasTarget;
            bool HasTarget => this.target.HasValue;
            /// <summary>
            /// Prefers the live target, then previousTarget, and otherwise returns an empty Option.
            /// </summary>
            public Option<Sprite> CurrentTarget => target.HasValue ? target : previousTarget.HasValue ? previousTarget : (Option<Sprite>)null;


            public void SetTarget(Sprite target, bool targetNew)
            {
                this.target = target;

                if (arrowSprite.Layer == null)
                {
                    arrowSprite.Layer = level.guiLayer;
                }

                // A finished bounce restarts only for a new target; a repeated target instead
                // steps the alpha up by 0.05.
                if (bounceRatio >= 1)
                {
                    if (targetNew)
                    {
                        bounceRatio = 0;
                    }
                    else
                    {
                        arrowSprite.Alpha += 0.05f;
                        arrowSprite.Alpha = Utility.Max(arrowSprite.Alpha, 1);
                    }
                }
            }


            public void RemoveTarget()
            {
                target = (Sprite)null;
            }


            public void Update()
            {
                TextureSprite hero = level.hero;
                float alpha = arrowSprite.Alpha;


                if (CurrentTarget.HasValue)
                {
                    Sprite target = CurrentTarget.Value;
                    // This is the direction from hero to target, and the length of -20 places the
                    // arrow 20 units from the target's centre, back toward the hero.
                    float angle = Owlboy.ScreenManagement.GeometryExtensions.PointDirection(hero, target);
                    Vector2 targetCenter = target.Center.AsVector2();
                    Vector2 arrowOffset = Geometry.ToVector(-20, angle);
                    CameraMovement cam = level.cam;
                    arrowSprite.SetPosition(targetCenter + arrowOffset);
                    // Converts world to screen: take the offset from the camera position, scale it
                    // by LayerScale, and add half the real screen size, also scaled. With
                    // LayerScale 1, cam.x 500 and a 400-wide screen, an arrow at world X 520 lands
                    // at screen X 20 + 200 = 220.
                    arrowSprite.X = (int)((arrowSprite.X - cam.x) * cam.LayerScale + cam.getRealScreenWidth() / 2f * cam.LayerScale);
                    arrowSprite.Y = (int)((arrowSprite.Y - cam.y) * cam.LayerScale + cam.getRealScreenHeight() / 2f * cam.LayerScale);
                    arrowSprite.angle = angle + Geometry.Rad(180);
                }

                // Offset arrow if out of bounds
                Rectangle rect = arrowSprite.RealDestRect;
                int right = rect.Right, left = rect.Left;
                int top = rect.Top, bot = rect.Bottom;
                // These edge terms are measured against a 5-pixel margin on the left and top and
                // against limits 3 pixels inside 398 and 298 on the right and bottom. When all
                // four sum to zero the arrow counts as in bounds, and the same terms shift the
                // sprite at the end of Update.
                int minX = Utility.Min(5 - left, 0);
                int minY = Utility.Min(5 - top, 0);
                int maxX = Utility.Min(right - (398 - 3), 0);
                int maxY = Utility.Min(bot - (298 - 3), 0);
                bool inBounds = (minX + minY + maxY + maxX) == 0;

                // An arrow that fits in bounds drops its target and starts fading.
                if (inBounds)
                {
                    RemoveTarget();
                }

                if (!HasTarget || inBounds)
                {
                    alpha -= 0.1f;
                }

                if (StartBouncing || Bouncing)
                {
                    // At 0.03 per update, a bounce starting from 0 passes 1 after 34 updates, with
                    // alpha held at 1 meanwhile. The scale tween samples only the first 60% of its
                    // curve.
                    bounceRatio += 0.03f;
                    alpha = 1;
                }
                bounceRatio = Utility.Max(bounceRatio, 1);
                float scale = Tween.ByFunction(0, 1.5f, bounceRatio * 0.6f, Tween.PopOut) * 1;


                // A fully faded arrow leaves its layer and forgets its previous target.
                if (alpha <= 0)
                {
                    if (arrowSprite.Layer != null)
                    {
                        arrowSprite.Layer.Remove(arrowSprite);
                    }
                    previousTarget = (Sprite)null;
                }


                arrowSprite.Alpha = alpha;
                arrowSprite.SetScale(scale);
                arrowSprite.X += minX - maxX;
                arrowSprite.Y += minY - maxY;
            }
        }
    }
}
