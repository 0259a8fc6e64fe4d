/*
 * Moves a block that spin attacks can push, that air currents can carry, and that open air holes
 * suck in until it plugs one. Each frame, Update applies updrafts, finds the nearest open hole
 * within 80 pixels and pulls the block toward that hole's plug point. It then applies friction and
 * moves the block one pixel at a time until it meets an obstacle. LoadAdditionalContent must run
 * before Update, because it fills the air area and hole lists that Update walks. Plug ends all of
 * this: it snaps the block into the hole, turns gravity off and sets Stuck, which makes Update
 * return early.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements {
    public class PushableObject : BaseEnemyMovement {
        public PushableObject(Level level, TextureSprite self, Arguments args) : this(level, self, args, false) {
        }

        public PushableObject(Level level, TextureSprite self, Arguments args, bool isPlug) : base(level, self) {
            // A missing "weight" argument gives -1; inside an updraft, the gravity force is
            // stepped toward this value.
            weight = args.GetMaybe<float>("weight").OrElse(-1);
            FrictionConstant = 0.1f;
            moving = true;
            gravity = MovementCreator.CreateGravityMovement(self, level);
            gravity.FloatingPointPrecision = true;
            self.AddAnimator(gravity);
            self.ObstacleEnabled = true;
            self.ObstacleCollisionList = new[]{self.collisionDefinition};
            self.Shader = new FullColorShader(_spriteHandler, Color.White);
            //Don't add plug boxes to list
            if (!isPlug) {
                level.AddToObstacleList(self);
                level.AddToEnemyList(self);
                level.AddToInteractors(this);
            }
        }

        public override void LoadAdditionalContent() {
            base.LoadAdditionalContent();
            // Both lists are copies of the level's interactive objects at load time, so objects
            // added later are not seen by Update.
            airAreas = level.interactiveObjectList.OfType<IDenseAirArea>().ToList();
            holes = level.interactiveObjectList.OfType<EscapingAirHole>().ToList();
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null) {
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
            if (bullet.bulletType == BulletType.HeroSpinAttack && !Stuck) {
                // A spin attack from the left gives +5, pushing right, and one from the right
                // gives -5; the dust appears 20 pixels behind the block, on the side it moves away
                // from.
                momentum = bullet.self.X < self.X ? 5 : -5;
                CreateDust(momentum < 0);
            }
        }

        protected virtual bool Stuck { get; set; }
        protected virtual string PlugID() {
            return self.spriteID;
        }

        public bool CrashLeft { get; private set; }

        public bool CrashRight { get; private set; }

        public bool IsFlying { get; private set; }

        protected bool CanBeLifted { get; set; }
        protected float FrictionConstant { get; set; }
        private void CreateDust(bool left) {
            int offsetX = left ? 20 : -20;
            int offsetY = -14;
            TextureSprite dust = TextureSprite.CreateSprite(level, "effects\\directdust1_40x26_strip6", 40, 26, self.X + offsetX, self.Y + offsetY, self.Layer, true);
            dust.setOriginMiddle();
            dust.IsFlipped = !left;
            dust.Alpha = 1;
            LightweightAnimator anim = new LightweightAnimator(level, dust, 6, 0.06f, true, false);
            dust.AddAnimator(anim);
            FadeOutMovement fade = new FadeOutMovement(level, dust) { Step = 0.08f };
            dust.AddAnimator(fade);
        }

        public override void Update(Sprite parent) {
            base.Update(parent);
            UpdateFlashEffect();
            // The flash effect still updates while stuck, so the flash started by Plug keeps
            // running.
            if (!active || Stuck) {
                return;
            }

            // The crash and flying flags describe only the current frame, so they are cleared
            // before the checks below set them again.
            CrashLeft = false;
            CrashRight = false;
            IsFlying = false;
            foreach (var area in airAreas) {
                // Only small areas the block can fly within act on it here; large areas are
                // skipped.
                if (area.CanFlyWithin(self) && !area.IsLargeArea) {
                    if (area.Updraft(self)) {
                        gravity.force = gravity.force.StepTowards(.2f, weight);
                    }

                    IsFlying = true;
                    // Steps the pending horizontal movement 0.5 per frame toward the gap between
                    // the area's X and the block's X, drawing the block to the area's centre.
                    x = x.StepTowards(.5f, ((SpriteAnimator)area).self.X - self.X);
                }
                
            }

            // Only open holes count, and the nearest distance is stored truncated to whole pixels.
            int nearestLeakDistance = int.MaxValue;
            EscapingAirHole nearestLeak = null;
            foreach (var hole in holes) {
                if (!hole.Closed) {
                    Point plug = hole.PlugPoint;
                    float dist = Geometry.PointDistance(self.Position, plug);
                    if (dist < nearestLeakDistance) {
                        nearestLeakDistance = (int) dist;
                        nearestLeak = hole;
                    }
                }
            }

            if (nearestLeakDistance < 80) {
                bool right = nearestLeak.self.X > self.X;
                // The pull grows as the block nears the hole: at 80 pixels prop is 1 and
                // momentumValue is 10; at 40 pixels prop is 2 and momentumValue is 1 + 9 * 2 = 19.
                float prop = 80f / nearestLeakDistance;

                float p = 10;
                float m = 1;
                float momentumValue = m + (p - m) * prop;
                
                if (!CanBeLifted) {
                    momentum = momentumValue;
                    // A block that cannot be lifted only slides horizontally toward the hole.
                    momentum = right ? momentum : -momentum;
                }
                else {
                    // A liftable block is pulled straight at the plug point, with the vertical
                    // part fed into gravity and collisions off so it can pass obstacles on the
                    // way.
                    Rad dir = new Rad(Geometry.PointDirection(self.Position, nearestLeak.PlugPoint));
                    var val = Geometry.ToVector(momentumValue, dir);
                    momentum = val.X;
                    gravity.force = val.Y;
                    gravity.IgnoreCollisions = true;
                }
                
                // Within 40 pixels the block snaps into the hole.
                if (nearestLeakDistance < 40) {
                    Plug(nearestLeak);
                }
            }

            // With the default FrictionConstant this removes 10% of momentum per frame, so 5
            // becomes 4.5 and then 4.05.
            var friction = -momentum * FrictionConstant;
            momentum += friction;
            // When moving is false, momentum still decays but no longer adds to x.
            if(moving)
                x += momentum;

            bool ok = false;
            // Moves one pixel per step for the whole-pixel part of x, undoing the step and
            // stopping at the first obstacle, so the block never ends a frame inside one.
            for (int i = (int)Utility.Abs(x); i > 0; i--) {
                if (x > 0) {
                    self.X++;
                    if (!gravity.CheckRight(null)) continue;

                    self.X--;
                    x = 0;
                    ok = true;
                    CrashRight = true;
                    break;
                }

                self.X--;
                if (!gravity.CheckLeft(null)) continue;

                self.X++;
                x = 0;
                ok = true;
                CrashLeft = true;
                break;
            }

            // Without a crash, the fraction carries into the next frame: x = 3.7 moves 3 pixels
            // and leaves 0.7, and x = -2.4 moves 2 pixels left and leaves -0.4.
            if (!ok) {
                x -= (int) x;
            }
        }

        //returns plugged prefab
        public virtual PushableObject GetPluggedSprite(EscapingAirHole hole, Rad direction) {
            // Builds a fresh 32x32 block and plugs the new one into the hole.
            TextureSprite sprite = new TextureSprite(_spriteHandler, "sprite", 32, 32);
            sprite.Visible = true;
            // Passing true keeps the new block off the level lists, and Plug then sets it stuck,
            // so it stays fixed in the hole.
            var m = new PushableObject(level, sprite, new Arguments(), true);
            sprite.AddAnimator(m);
            m.Plug(hole);
            return m;
        }
        
        /// <summary>
        /// Closes the hole under PlugID, which subclasses can override, then snaps the block onto
        /// the plug point and freezes all of its motion.
        /// </summary>
        public void Plug(EscapingAirHole hole) {
            plugDirection = hole.PlugDirection;
            if (hole.PlugDirection == Rad.FromDeg(180)) {
                self.IsFlipped = true;
            }
            hole.CloseHole(self, PlugID());
            self.X = hole.PlugPoint.X;
            self.Y = hole.PlugPoint.Y;

            SetShakeAmount(2, 0, true);
            flashDelay = 7;
            momentum = 0;
            x = 0;
            gravity.active = false;
            // Stuck makes Update return right after the flash effect and stops spin attacks from
            // pushing the block.
            Stuck = true;
        }

        
        protected Gravity gravity;
        protected List<IDenseAirArea> airAreas;
        protected List<EscapingAirHole> holes;
        /// <summary>
        /// Horizontal velocity in pixels per frame; friction reduces it on each Update.
        /// </summary>
        protected float momentum;
        /// <summary>
        /// Horizontal movement not yet applied; Update moves by its whole-pixel part and keeps the
        /// fraction.
        /// </summary>
        protected float x;
        protected float weight;
        protected Rad plugDirection;

        /// <summary>
        /// Set true in the constructor; when false, momentum stops adding to x.
        /// </summary>
        protected bool moving;
    }
    
    
}
