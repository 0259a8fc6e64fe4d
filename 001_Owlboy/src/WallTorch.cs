/*
 * A wall torch that joins the enemy list so bullets and effects can hit it. Animation 0 is unlit
 * and animation 1 is lit. It lights from a fire bullet not carried by a JugMovement, a "fireFly"
 * or "fuseFire" HurtEnemy action, or any active FlameMovement touching it. LightUp stores a level
 * flag under the sprite id, and LoadAdditionalContent reads that flag to restore the lit state on
 * reload. While unlit, non-fire bullets set bulletCollision to Nothing, and once lit it is
 * Destroy.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.LightSystem.LightSources;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy
{
    namespace GameMovements
    {
        namespace LightMovements
        {
            public class WallTorch : BaseEnemyMovement
            {
                private PulseLight light;

                public WallTorch(Level level, TextureSprite self) : base(level, self)
                {
                    var spr_light = new TextureSprite(_spriteHandler, "Misc\\Lights\\light_320", 320, 320);
                    spr_light.LoadTexture();
                    spr_light.setOriginMiddle();

                    // Flipping mirrors the collision box (x from -31 instead of 0, 31 wide) and
                    // moves the light 16 px to the left instead of the right. The light stays 16
                    // px down in both cases.
                    if (self.IsFlipped)
                    {
                        self.SetCollisionDefinition(-31, 12, 31, 42);
                        spr_light.SetPosition(self.X - 16, self.Y + 16);
                    }
                    else
                    {
                        self.SetCollisionDefinition(0, 12, 31, 42);
                        spr_light.SetPosition(self.X + 16, self.Y + 16);
                    }

                    light = new PulseLight(level, spr_light, false, 0);
                    light.distinguishable = false;
                    self.AddAnimator(light);

                    self.AddTextures(level, "Levels\\Misc\\_WallTorch\\", new string[] { "lit_strip12" });
                    self.CreateAnimations(level, 2, true, null);
                    self.DefineAnimation(1, -1, 0, 0.12f);
                    self.DefineAnimation(12, -1, 3, 0.12f, -1, "lit");
                    // The torch is made invulnerable to punches and added to the enemy list, so
                    // only bullets, HurtEnemy actions and flames affect it.
                    InvulnerableToPunch = true;
                    level.AddToEnemyList(self);

                }

                public override void LoadAdditionalContent()
                {
                    // A stored flag of 1 restores the same radius, animation and bullet behaviour
                    // that LightUp sets, without playing the sound or adding the flag again.
                    if (level.Flags[self.spriteID] == 1)
                    {
                        // Light the torch on level reload.
                        light.AddRadius(999);
                        self.Animator.setAnimation(1, false);
                        bulletCollision = BulletCollisionType.Destroy;
                    }

                    base.LoadAdditionalContent();                    
                }

                /// <summary>
                /// Only an unlit torch reacts. A bullet with fireDamage above 0, or a WilkFireball,
                /// lights it unless the bullet sprite carries a JugMovement. Any other bullet on an
                /// unlit torch sets bulletCollision to Nothing. The base handler runs afterwards in
                /// every case, using whatever bulletCollision is set by then.
                /// </summary>
                public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
                {
                    Option<JugMovement> jug = bullet.self.TryGetAnimator<JugMovement>();
                    BulletType bt = bullet.GetBulletType;
                    if (self.Animator.CurrentAnimation == 0 && (bullet.fireDamage > 0 || bt == BulletType.WilkFireball) && !jug.HasValue)
                    {
                        LightUp();
                    }
                    else if (self.Animator.CurrentAnimation == 0)
                    {
                        // Nothing!
                        bulletCollision = BulletCollisionType.Nothing;
                    }

                    base.bulletDamage(bullet, parent, damage, isProjectile);
                    
                }

                /// <summary>
                /// Either action lights an unlit torch, and any other action is ignored. The method
                /// returns false in every case.
                /// </summary>
                public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
                {
                    if (action == "fireFly" && self.Animator.CurrentAnimation == 0)
                        LightUp();

                    if (action == "fuseFire" && self.Animator.CurrentAnimation == 0)
                        LightUp();

                    return false;
                }

                /// <summary>
                /// Scans every FlameMovement interactor on each update and lights the torch on
                /// contact with any active one while it is still on animation 0.
                /// </summary>
                public override void Update(Sprite parent)
                {
                    List<FlameMovement> flames = level.Interactors.Are<FlameMovement>();
                    foreach(FlameMovement flame in flames)
                    {
                        if(flame.active && flame.self.CollidesWith(self) && self.Animator.CurrentAnimation == 0)
                        {
                            LightUp();
                        }
                    }
                    
                    base.Update(parent);
                }

                /// <summary>
                /// Plays the flame sound, grows the light, switches to the lit animation, makes
                /// bullets use Destroy and records the flag that LoadAdditionalContent checks.
                /// Every caller tests for animation 0 first.
                /// </summary>
                private void LightUp()
                {
                    AudioManager.PlaySound("WallTorchLightUp", "Flame");

                    light.AddRadius(999);
                    self.Animator.setAnimation(1, false);
                    bulletCollision = BulletCollisionType.Destroy;
                    level.Flags.Add(self.spriteID, 1);
                }

                /// <summary>
                /// The light is taken out of darkness control before its sprite is destroyed, and
                /// the torch sprite is destroyed last.
                /// </summary>
                public void Destroy()
                {
                    level.darknessControl.RemoveLightSource(light);
                    light.self.destroy();
                    self.destroy();
                }
            }

        }
    }
}
