/*
 * Runs a torch hanging on a chain whose top is found by probing upward for the nearest obstacle
 * tile, so the chain length comes from the level geometry. LoadAdditionalContent must run before
 * Update or bulletDamage: it creates sprChain and sprFlame and sets chainLength, which MoveTorch,
 * the swing pull and the positioning all depend on. Hits, fuse fire and twig webs set angleSpeed.
 * Update then moves the pendulum, bounces it off walls, freezes it while it shakes, and while lit
 * hurts overlapping IShootable sprites with the "torch" action. The lit state is kept as a level
 * flag keyed by file name plus spriteID.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Owlboy.GameMovements.BulletMovements;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.LightSystem.LightSources;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using GamedevUtility;

namespace Owlboy.GameMovements.LightMovements
{
    public class ChainTorchLooped : SpriteAnimator, IShootable
    {
        TextureSprite sprChain;
        TextureSprite sprFlame;

        PulseLight light;
        float angle;
        float angleSpeed;
        /// <summary>
        /// First free point below the obstacle tile above the torch; the chain sprite is created
        /// here and rotates around it.
        /// </summary>
        Vector2 anchorPos;
        /// <summary>
        /// Distance in pixels from the anchor to the torch origin; longer chains get smaller pushes
        /// and a weaker pull in MoveTorch and Update.
        /// </summary>
        int chainLength;
        /// <summary>
        /// Updates left before bulletDamage reacts; starting at 5 ignores hits in the first
        /// updates, and each strong hit resets it to 10.
        /// </summary>
        int hitCooldown = 5;
        int fallCooldown;
        bool lit;

        Gravity grav;

        string chainLayerName;
        ShakerMovement shakeMove;

        public bool IgnoreAim
        {
            get { return false; }
        }

        public ChainTorchLooped(Level level, TextureSprite self, Arguments args)
            : base(level, self)
        {
            // The optional named argument lit starts the torch burning; it defaults to false.
            lit = args.GetMaybe<bool>("lit").OrElse(false);

            shakeMove = new ShakerMovement(level, self);
            self.AddAnimator(shakeMove);

            self.zOrder = -1000000;
            // Shifts the position by (14, 34) and sets the origin to the same offset, so the image
            // stays where it was drawn while X and Y now name the swinging point; Update undoes
            // this offset when placing the flame.
            self.X += 14;
            self.Y += 34;
            self.origin = new Vector2(14, 34);

            // An optional first unnamed argument names the layer for the chain sprites in place of
            // the torch's own layer.
            if(args.UnnamedArgs.Length > 0)
            {
                chainLayerName = args[0];
            }

            TextureSprite sprLight = new TextureSprite(_spriteHandler, "Misc\\Lights\\light_320", 320, 320);
            sprLight.LoadTexture();
            sprLight.setOriginMiddle();

            self.SetCollisionDefinition(-12, -12, 24, 24);
            sprLight.SetPosition(self.X, self.Y);

            light = new PulseLight(level, sprLight);
            light.distinguishable = false;
            self.AddAnimator(light);

            self.spriteID = "chainedTorch" + GameInfo.UniqueSpriteId;
            level.AddToEnemyList(self);

            // The Gravity movement stays inactive; Update only passes it to CheckAllSides for the
            // wall test.
            grav = MovementCreator.CreateGravityMovement(self, level);
            grav.active = false;
            self.AddAnimator(grav);
        }

        public override void LoadAdditionalContent()
        {
            anchorPos = self.Position.AsVector2();
            anchorPos.Y -= 8;
            // Steps up 8 pixels at a time until it meets an obstacle tile, then down 1 pixel at a
            // time until it is clear. Example: with the origin at Y 200 and tiles through Y 130,
            // probes 192 to 136 are free and 128 is solid; 129 and 130 are solid, so 131 is the
            // anchor. The first loop needs an obstacle tile above the torch to finish.
            while (!level.col.IsObstacleTile((int)anchorPos.X, (int)anchorPos.Y))
            {
                anchorPos.Y -= 8;
            }
            anchorPos.Y += 1;
            while (level.col.IsObstacleTile((int)anchorPos.X, (int)anchorPos.Y))
            {
                anchorPos.Y += 1;
            }

            var layer = self.Layer;
            if (Utility.IsNotNull(chainLayerName))
            {
                layer = level.layerDictionary[chainLayerName];
            }

            sprChain = TextureSprite.CreateSprite(level, "Levels\\Misc\\_ChainTorch\\chainLoop_16x32", 16, 32, (int)anchorPos.X, (int)anchorPos.Y, layer);
            // Continuing the example, an origin at Y 234 gives chainLength 234 - 131 = 103. The
            // chain texture is repeated over that height and rotates about (9, 0) at its top.
            chainLength = self.Y - sprChain.Y;
            sprChain.origin = new Vector2(9, 0);
            sprChain.SetDestinationRectHeight(chainLength);
            sprChain.TexRenderer.Height = chainLength;
            sprChain.TexRenderer.Repeat = true;
            sprChain.zOrder = self.zOrder - 1;

            // A fixed cap at the anchor, two zOrder steps below the torch and so one below the
            // chain.
            TextureSprite spriteChainTop = TextureSprite.CreateSprite(level, "Levels\\Dungeon3\\chainTop", 21, 8, (int)anchorPos.X - 1, (int)anchorPos.Y - 3, layer);
            spriteChainTop.setOriginMiddle();
            spriteChainTop.zOrder = self.zOrder - 2;

            SpriteList behindSpriteLayer = level.layerDictionary["behindSpriteLayer"];

            // The flame sits in behindSpriteLayer and stays hidden until lit; Update moves it
            // along with the torch.
            sprFlame = TextureSprite.CreateSprite(level, "Levels\\Misc\\_GroundTorch\\light_31x24_strip12", 31, 24, self.X, self.Y, behindSpriteLayer);
            sprFlame.CreateAnimations(level, 1, false, null);
            sprFlame.DefineAnimation(12, -1, 3, 0.12f, -1, "lit");
            sprFlame.Visible = false;

            // Lights at load when the lit argument was set or the saved flag is 1.
            if (lit || level.Flags[level.fileName + self.spriteID] == 1)
            {
                Light();
            }

            base.LoadAdditionalContent();
        }

        /// <summary>
        /// Light writes the flag too, so a torch lit this way is lit again on the next load.
        /// </summary>
        public void Light()
        {
            light.AddRadius(999f);
            sprFlame.Visible = true;
            sprFlame.Animator.active = true;
            sprFlame.Animator.setAnimation(0, true, 0);
            level.Flags[level.fileName + self.spriteID] = 1;
            AudioManager.PlaySound("torchLightup", "Flame");
        }

        new public BulletCollisionType bulletCollision
        {
            get;
            private set;
        }

        new public void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            // While the cooldown runs every hit is ignored, and bulletCollision keeps its previous
            // value.
            if (hitCooldown <= 0)
            {
                JugMovement jug = bullet.self.GetAnimator<JugMovement>();
                if (jug == null)
                {
                    bulletCollision = BulletCollisionType.Destroy;

                    BulletType bulletType = bullet.GetBulletType;

                    // Lighting from a bullet gives a push of 2; if the bullet's fireDamage is not
                    // 1, the stronger push below replaces it.
                    if(!sprFlame.Visible)
                    {
                        if (bullet.fireDamage > 0 || bulletType == BulletType.WilkFireball)
                        {
                            light.AddRadius(999f);
                            sprFlame.Visible = true;
                            sprFlame.Animator.active = true;
                            sprFlame.Animator.setAnimation(0, true, 0);
                            AudioManager.PlaySound("torchLightup", "Flame");
                            MoveTorch(2);
                        }
                    }

                    // A fireDamage other than 1 counts as a strong hit: cooldown 10, a sound, and
                    // a push of 3, or 4 for a spin attack. A bullet with fireDamage of exactly 1
                    // only nudges the torch, and only from within 16 pixels.
                    if (bullet.fireDamage != 1)
                    {
                        hitCooldown = 10;
                        AudioManager.PlaySound("chainTorchLoopedHit", "sndSwoosh2");

                        if (bullet.bulletType == BulletType.HeroSpinAttack)
                        {
                            MoveTorch(4);
                        }
                        else
                        {
                            MoveTorch(3);
                        }
                    }
                    else
                    {
                        if (Owlboy.ScreenManagement.GeometryExtensions.PointDistance(self, bullet.self) < 16)
                        {
                            MoveTorch(2);
                        }
                    }
                }
                else
                {
                    bulletCollision = BulletCollisionType.Nothing;
                }
            }
        }

        /// <summary>
        /// Turns a push strength into a speed by dividing it by 0.4 + chainLength / 100. With
        /// chainLength 100 and dividend 3 that is 3 / 1.4, about 2.14 degrees per update; with
        /// chainLength 40 it is 3 / 0.8 = 3.75. The sign follows the hero's side: torch left of the
        /// hero gives a positive speed.
        /// </summary>
        void MoveTorch(float dividend)
        {
            var fixChainDivizion = 0.4f;
            var divModify = chainLength / 100f;
            var divizers = fixChainDivizion + divModify;
            var angularDelta = dividend / divizers;

            if (self.CenterX < level.hero.X)
            {
                angleSpeed = angularDelta;
            }
            else
            {
                angleSpeed = -angularDelta;
            }
        }

        public bool HurtEnemy(int damage, string action = null, SpriteAnimator otherMovement = null)
        {
            if (action == "fuseFire")
            {
                if (!sprFlame.Visible)
                {
                    light.AddRadius(999f);
                    sprFlame.Visible = true;
                    sprFlame.Animator.active = true;
                    sprFlame.Animator.setAnimation(0, true, 0);
                    AudioManager.PlaySound("torchLightup", "Flame");
                    // Uses the MoveTorch scaling with strength 3, but the sign follows
                    // otherMovement: a source to the right gives a positive speed. fuseFire
                    // returns true even when the torch is already lit.
                    if (otherMovement != null)
                    {
                        var fixChainDivizion = 0.4f;
                        var divModify = chainLength / 100f;
                        var divizers = fixChainDivizion + divModify;
                        var angularDelta = 3 / divizers;

                        if (otherMovement.self.X > self.X)
                        {
                            angleSpeed = angularDelta;
                        }
                        else
                        {
                            angleSpeed = -angularDelta;
                        }
                    }
                }
                return true;
            }
            else if(action == "twigWeb")
            {
                // twigWeb always pushes with strength 3 and restarts the cooldown, whatever its
                // current value.
                hitCooldown = 10;
                AudioManager.PlaySound("chainTorchLightHitWeb", "sndSwoosh2");
                MoveTorch(3);
                return true;
            }
            return false;
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                // Counts hitCooldown down toward 0 on each active update; bulletDamage reacts
                // again once it reaches 0.
                hitCooldown = hitCooldown.StepTowards(1, 0);

                float lastAngle = angle;

                var degAngle = Geometry.Deg(angle);

                // On hitting a wall the last step is undone, the speed reverses at 10% (3 becomes
                // -0.3) and a shake starts.
                if (level.col.CheckAllSides(self, grav))
                {
                    shakeMove.SetShakeAmount(0, 3);
                    AudioManager.PlaySound("chainTorchLoopedHitWall", "sndHit");
                    angle -= angleSpeed.ToRadians();
                    angleSpeed = -angleSpeed * 0.1f;
                }

                // A lit torch passes "torch" to HurtEnemy of each other overlapping sprite with an
                // IShootable animator, on every update while the overlap lasts.
                if (sprFlame.Visible)
                {
                    FastClearList<Sprite> possibleShootables = level.enemySearcher.GetCloseSprites(self.collisionRect);

                    foreach (var possibleShootable in possibleShootables)
                    {
                        if (possibleShootable != self)
                        {
                            if (possibleShootable.CollidesWith(self))
                            {
                                var shootableOption = possibleShootable.TryGetAnimator<IShootable>();
                                if (shootableOption.HasValue)
                                {
                                    var shootable = shootableOption.Value;
                                    shootable.HurtEnemy(0, "torch", this);
                                }
                            }
                        }
                    }
                }

                // While shaking the angle is frozen, so the pull, the movement and the damping
                // below are all skipped.
                if (!shakeMove.Shaking)
                {
                    // The pull toward rest is 0.1 / (0.4 + chainLength / 100) per update, about
                    // 0.071 for chainLength 100, so long chains swing more slowly.
                    if (Utility.Abs(angleSpeed) != 0)
                    {
                        var fixChainDivizion = 0.4f;
                        var divModify = chainLength / 100f;
                        var divizers = fixChainDivizion + divModify;

                        if (angle < 0)
                        {
                            angleSpeed += 0.1f / divizers;
                        }
                        else
                        {
                            angleSpeed -= 0.1f / divizers;
                        }
                    }

                    angle += angleSpeed.ToRadians();

                    // At each crossing of rest, slow swings (under 2) keep 75% of their speed and
                    // fast ones 95%. Example: 2.14 becomes about 2.03; 1.0 becomes 0.75 and plays
                    // the swoosh if on screen; 0.3 becomes 0.225 and stops.
                    if (lastAngle < 0 && angle >= 0 || lastAngle > 0 && angle <= 0)
                    {
                        if (Utility.Abs(angleSpeed) < 2f)
                        {
                            angleSpeed *= 0.75f;
                        }
                        else
                        {
                            angleSpeed *= 0.95f;
                        }

                        if (Utility.Abs(angleSpeed) < 0.25f)
                        {
                            angleSpeed = 0;
                        }
                        else if (Utility.Abs(angleSpeed) > 0.5f && self.IsInsideView(level))
                        {
                            AudioManager.PlaySound("chainTorchLoopedSwoosh", "sndSwoosh3");
                        }
                    }
                }

                sprChain.angle = angle;

                // Places the torch origin chainLength from the anchor along angle plus 90 degrees;
                // the flame is offset by (-14, -34) to match the origin shift made in the
                // constructor.
                var position = sprChain.Position.AsVector2();
                Geometry.MoveInDirection(ref position, chainLength, angle + 90.ToRadians());
                self.SetPosition(position);
                sprFlame.SetPosition((int)position.X - 14, (int)position.Y - 34);

                light.self.SetPosition(self.Position);
            }

            base.Update(parent);
        }

        /// <summary>
        /// Takes the light out of the darkness control before destroying the light sprite and the
        /// torch.
        /// </summary>
        public void Destroy()
        {
            level.darknessControl.RemoveLightSource(light);
            light.self.destroy();
            self.destroy();
        }
    }
}
