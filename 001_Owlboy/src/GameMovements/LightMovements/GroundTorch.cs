/*
 * Runs a floor torch that fire lights once, after which it stays lit. The constructor sets up a
 * PulseLight and LoadAdditionalContent a hidden flame sprite. bulletDamage and the fuseFire action
 * of HurtEnemy each grow the light, show the flame and store a level flag keyed by file name plus
 * spriteID, which LoadAdditionalContent reads to restore the lit state. The sprite goes into both
 * the NPC and the enemy lists.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.LightSystem.LightSources;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Dialogs;
using GamedevUtility;

namespace Owlboy.GameMovements.LightMovements
{
    public class GroundTorch : SpriteAnimator, IShootable
    {
        PulseLight light;
        TextureSprite sprFlame;
        /// <summary>
        /// Set by the args constructor; it makes LoadAdditionalContent light the torch regardless
        /// of the saved flag.
        /// </summary>
        bool litFromStart;

        Pool<ReuseSprite> flamePool;

        /// <summary>
        /// this is only true for flames, since they are a smaller object, mostly
        /// </summary>
        public bool IgnoreAim
        {
            get { return true; }
        }

        public GroundTorch(Level level, TextureSprite self)
            : base(level, self)
        {
            TextureSprite sprLight = new TextureSprite(_spriteHandler, "Misc\\Lights\\light_320", 320, 320);
            sprLight.LoadTexture();
            sprLight.setOriginMiddle();

            // A new unique id for each instance; the lit flag's key is built from it.
            self.spriteID = "groundTorch" + GameInfo.UniqueSpriteId;
            // A flipped torch places its 31 by 42 collision box left of X instead of right, and
            // its light moves 16 pixels in the same direction.
            if (self.IsFlipped)
            {
                self.SetCollisionDefinition(-31, 12, 31, 42);
                sprLight.SetPosition(self.X - 16, self.Y + 16);
            }
            else
            {
                self.SetCollisionDefinition(0, 12, 31, 42);
                sprLight.SetPosition(self.X + 16, self.Y + 16);
            }

            light = new PulseLight(level, sprLight);
            light.distinguishable = false;

            self.AddAnimator(light);
            level.AddToNpcList(self);
            level.AddToEnemyList(self);

            // The torch never asks for a bullet to be destroyed; this property is only ever
            // assigned Nothing.
            bulletCollision = BulletCollisionType.Nothing;
        }

        public GroundTorch(Level level, TextureSprite self, string[] args)
            : this(level, self)
        {
            // Any first argument that Utility.IsNull does not reject makes the torch start lit.
            if (args.Length > 0)
            {
                if (!Utility.IsNull(args[0]))
                {
                    litFromStart = true;
                }
            }
        }

        public override void LoadAdditionalContent()
        {
            SpriteList behindSpriteLayer = level.layerDictionary["behindSpriteLayer"];
            // The flame is created here rather than in the constructor, and bulletDamage and
            // HurtEnemy read sprFlame.Visible expecting it to exist.
            sprFlame = TextureSprite.CreateSprite(level, "Levels\\Misc\\_GroundTorch\\light_31x24_strip12", 31, 24, self.X, self.Y, behindSpriteLayer);
            sprFlame.CreateAnimations(level, 1, false, null);
            sprFlame.DefineAnimation(12, -1, 3, 0.12f, -1, "lit");
            sprFlame.Visible = false;

            // Restores the lit look without sound and writes no new flag.
            if (litFromStart || level.Flags[level.fileName + self.spriteID] == 1)
            {
                light.AddRadius(999f);
                sprFlame.Visible = true;
                sprFlame.Animator.active = true;
                sprFlame.Animator.setAnimation(0, false, 0);
                bulletCollision = BulletCollisionType.Nothing;
            }

            base.LoadAdditionalContent();
        }

        new public BulletCollisionType bulletCollision
        {
            get;
            private set;
        }

        new public void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            // A hit lights the torch only if it is unlit, the bullet carries fire or is a
            // WilkFireball, and it is not a jug; all other hits do nothing.
            JugMovement jug = bullet.self.GetAnimator<JugMovement>();

            BulletType bulletType = bullet.GetBulletType;

            if (!sprFlame.Visible)
            {

                if (bullet.fireDamage > 0 || bulletType == BulletType.WilkFireball)
                {
                    if (jug == null)
                    {
                        light.AddRadius(999);
                        sprFlame.Visible = true;
                        sprFlame.Animator.active = true;
                        sprFlame.Animator.setAnimation(0, true, 0);
                        AudioManager.PlaySound("torchLightup", "Flame");
                        // Saving the flag keeps the torch lit after the level reloads.
                        level.Flags[level.fileName + self.spriteID] = 1;
                    }
                }
            }
        }

        public bool HurtEnemy(int damage, string action = null, SpriteAnimator otherMovement = null)
        {
            // fuseFire lights an unlit torch and returns true whether or not it was lit; any other
            // action returns false.
            if (action == "fuseFire")
            {
                if (!sprFlame.Visible)
                {
                    light.AddRadius(999f);
                    sprFlame.Visible = true;
                    sprFlame.Animator.active = true;
                    sprFlame.Animator.setAnimation(0, true, 0);
                    AudioManager.PlaySound("torchLightup", "Flame");
                    level.Flags[level.fileName + self.spriteID] = 1;
                }
                return true;
            }

            return false;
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


        public override void Update(Sprite parent)
        {
            base.Update(parent);
        }
    }
}
