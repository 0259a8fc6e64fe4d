/*
 * Controls a carryable, throwable screw item whose animation follows its state: carry while held,
 * spin while thrown, fall otherwise. A thrown screw hurts enemies it collides with and, on
 * touching a lava sprite, splashes and returns to its starting position. Carrying it into the
 * first defined rectangle sets a level flag that makes later loads place it at the second
 * rectangle.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.ItemMovements
{
    public class ScrewPickup : PickUpItem
    {
        /// <summary>
        /// Position at creation, used as the respawn point after the screw falls into lava.
        /// </summary>
        private Vector2 origPos;
        /// <summary>
        /// While above zero, it counts down once per active update and the solid white shader stays
        /// on, so the screw flashes white for that many updates.
        /// </summary>
        public int flashDelay;
        /// <summary>
        /// Set once the screw's placement is recorded, so the flag is written only once.
        /// </summary>
        private bool registerPos;

        public ScrewPickup(Level level, TextureSprite self) : base(level, self, null, 0, 16, 18, false, 0)
        {
            self.AddTextures(level, "Misc\\Screw\\", new[] { "carry_strip10", "lift_strip3", "spin_strip6", "fall_strip5" });
            self.CreateAnimations(level, 5, true);
            self.DefineAnimation(1, -1, 0, 0.12f, -1, "");
            self.DefineAnimation(10, -1, 0, 0.12f, -1, "carry");
            self.DefineAnimation(3, 0, 0, 0.12f, 1, "lift");
            self.DefineAnimation(6, -1, 0, 0.08f, -1, "spin");
            self.DefineAnimation(5, 0, 0, 0.1f, -1, "fall");


            // A 48x32 box running from -24 to 24 horizontally and from -32 to 0 vertically, so its
            // bottom edge sits at the sprite's position; the gravity detectors are rebuilt from
            // it.
            self.SetCollisionDefinition(-24, -32, 48, 32);
            grav.SetDetectors(self.collisionDefinition);
            grav.RecalculateDetectors(self, 0);
            ResizeCollisions = true;
            IsThrowable = true;
            SpeedMax = 8f;
            self.AddToPickupList(level);
            collisionEffect = CollisionEffectType.Metal;
            origPos = self.Pos;
            self.UpdateOffscreen = true;
            self.TexRenderer.shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            self.TexRenderer.shader.LoadEffect();

            // The flag key joins the sprite ID with InPlacesesses. When the flag is 1 and a second
            // rectangle exists, the screw starts there, already registered and treated as
            // player-thrown with zero velocity.
            if (self.definedRectangles != null && self.definedRectangles.Count > 1 && level.Flags[self.spriteID + "InPlacesesses"] == 1)
            {
                self.SetPosition(self.definedRectangles[1].X, self.definedRectangles[1].Y);
                registerPos = true;
                PlayerThrown = true;
                SetVelocity(0, 0);
            }
        }

        protected override void CollisionEffect(int direction)
        {
            AudioManager.PlaySound("ScrewPickupCollisionEffect", "jumpHard");
        }

        private void CheckForLava()
        {
            foreach (var sprite in level.enemyList.Values)
            {
                if (self.collisionRect.Intersects(sprite.collisionRect))
                {
                    // Any animator that is a LavaMovement or LavaFillerMovement marks the sprite
                    // as lava; the splash is placed at that sprite's Y minus 2 or plus 8
                    // respectively.
                    foreach (var anim in sprite.SpriteAnimators)
                    {
                        var lavaMov = anim as LavaMovement;
                        if (lavaMov != null)
                        {
                            SplashIntoLava(sprite as TextureSprite, -2);
                            self.SetPosition(origPos);
                            SetVelocity(0, 0);
                            break;
                        }
                        var lavaFillerMov = anim as LavaFillerMovement;
                        if (lavaFillerMov != null)
                        {
                            SplashIntoLava(sprite as TextureSprite, 8);
                            self.SetPosition(origPos);
                            SetVelocity(0, 0);
                            break;
                        }
                    }
                }
            }
        }

        private void SplashIntoLava(TextureSprite sprLava, int offsetY)
        {
            AudioManager.PlaySound("ScrewPickupSplashIntoLava", "Flame");
            AudioManager.PlaySound("ScrewPickupSplashIntoLava2", "splash");
            level.effects.CreateLavaSplash(new Vector2(self.X, sprLava.Y + offsetY), sprLava.Layer);
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                if (flashDelay > 0)
                {
                    flashDelay--;
                    // The effect is turned off on the update where the counter reaches zero.
                    self.TexRenderer.SetUseEffect(flashDelay > 0);
                }
                if (IsPickedUp)
                {
                    self.IsFlipped = level.hero.IsFlipped;
                    self.Animator.setAnimation("carry", false, 0);
                    if (!registerPos && self.definedRectangles != null)
                    {
                        if (self.definedRectangles[0].Intersects(self.collisionRect))
                        {
                            registerPos = true;
                            level.Flags[self.spriteID + "InPlacesesses"] = 1;
                        }
                    }
                }
                else if (PlayerThrown || EnemyThrown)
                {
                    self.Animator.setAnimation("spin", false, 0);
                    CheckForLava();

                    // Only sprites near the collision rect are checked; each one that collides and
                    // has a BaseEnemyMovement gets HurtEnemy with this screw as the source.
                    var fastClearList = level.enemySearcher.GetCloseSprites(self.collisionRect);
                    foreach (var sprite in fastClearList)
                    {
                        if (sprite.CollidesWith(self))
                        {
                            var opt = sprite.TryGetAnimator<BaseEnemyMovement>();
                            if (opt.HasValue)
                            {
                                opt.Value.HurtEnemy(0, "screw", this);
                            }
                        }
                    }
                }
                else
                {
                    self.Animator.setAnimation("fall", false, 0);
                }
            }
            base.Update(parent);
        }
    }
}
