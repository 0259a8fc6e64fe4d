/*
 * Builds a three-animation straw enemy and reacts to bullet hits on it. The constructor loads
 * three strips into one 61x53 texture set, binds them to a three-slot animator and attaches a
 * white full-colour shader. bulletDamage branches on the bullet's owner: other owners spend hit
 * points, play the hit animation and then either flash the sprite or shatter it into eight pieces,
 * while the hero's own bullet plays the spin once and pushes the hero away. Update advances the
 * flash effect before the base update.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy;
using Owlboy.GameMovements;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using System.Collections.Generic;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// Straw dummy enemy: ordinary hits cost hit points and finally burst it into eight parts,
    /// while a hit from the bullet whose self is hero spins it and knocks the hero back instead.
    /// </summary>
    public class ScarecrowMovement : BaseEnemyMovement
    {
        public ScarecrowMovement(Level level, TextureSprite self) : base(level, self)
        {
            // List order fixes the animation indices: 0 is the 5-frame idle strip, 1 the 2-frame
            // spin and 2 the 3-frame hit. The second argument of each setAnimationDetails call
            // matches the frame count in the strip's name.
            string text = "Levels\\Vellie\\Scarecrow\\";
            List<string> list = new List<string>();
            list.Add(text + "spr_ScareCrow_61x53_strip5");
            list.Add(text + "sprScareCrowSpin_61x53_strip2");
            list.Add(text + "sprScareCrowHit_61x53_strip3");
            self.SetNewTexture(61, 53, list);
            this.anims = new TextureSpriteAnimator(level, self, 3);
            this.anims.setAnimationDetails(0, 5, -1, 0, 0.12f, -1, "", 0, null);
            this.anims.setAnimationDetails(1, 2, 5, 0, 0.06f, 2, "", 0, null);
            this.anims.setAnimationDetails(2, 3, 0, 0, 0.1f, 0, "", 0, null);
            this.anims.active = true;
            self.AddAnimator(this.anims);
            self.Shader = new FullColorShader(this._spriteHandler, Color.White);
            self.Shader.LoadEffect();
            self.zOrder = -10000;
            this.knockBackAmount = 0f;
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            // Shots owned by hero never cost hit points; they only trigger the spin and knockback
            // below.
            if (bullet.self != this.hero)
            {
                // hp starts at 3, so with 1 damage per hit the third hit (3, 2, 1, 0) bursts the
                // scarecrow, and a single hit of 3 or more bursts it at once.
                this.hp -= damage;
                this.anims.setAnimation(2, true, 0);
                if (this.hp <= 0)
                {
                    for (int i = 0; i < 8; i++)
                    {
                        // All eight fragments load the same 8-frame strip of 20x19 cells, and
                        // SetSourceRect picks cell i by its x offset i*20; the fourth part (i = 3)
                        // reads pixels 60 to 79.
                        TextureSprite spr = TextureSprite.CreateSprite(this._spriteHandler, "Levels\\Vellie\\Scarecrow\\sprScareCrowParts_20x19_strip8", 20, 19, this.self.CenterPos, this.self.Layer);
                        spr.SetSourceRect(i * 20, 0, 20, 19);
                        spr.setOriginMiddle();
                        ParticleMovement partMovement = new ParticleMovement(this.level, spr, false, 0f, 0f, 0f, 0.12f);
                        // Speed is 3 plus a random extra of up to 3. The angle is the negative of
                        // a random 0 to 180 degrees converted to radians, which spreads the parts
                        // over a half circle.
                        partMovement.SetSpeed(3f + Utility.Randomize(3f), -Geometry.Rad(Utility.Randomize(180f)), 0.2f, 8f);
                        spr.AddAnimator(partMovement);
                        // Each fragment carries its own fade animator at rate 0.025, so it keeps
                        // running after the scarecrow itself is destroyed below.
                        spr.AddAnimator(new FadeOutAndDestroy(this._spriteHandler, 0.025f, spr));
                    }
                    AudioManager.PlaySound("ScarecrowExplode", "sndExplosionSmall2");
                    this.level.effects.CreateSmallExplosion(this.self.CenterPos, this.level.spriteLayer, 0f, -1f);
                    // Destroyed only after the parts and the explosion have read its CenterPos and
                    // Layer.
                    this.self.destroy();
                }
                else
                {
                    AudioManager.PlaySound("ScarecrowHit", "sndHit");
                    this.SetShakeAmount(3f, 0f, true);
                    this.CreateHitSteamEffect(this.self.CenterX, this.self.CenterY, bullet.Angle, 180f, 2, 8, null, 99999, -1f);
                    // Starts the hit flash that UpdateFlashEffect plays out in Update.
                    this.flashDelay = 7;
                }
            }
            else
            {
                // Skipped while the spin (animation 1) is already playing, so a burst of hero
                // shots stuns the hero only once per spin.
                if (this.anims.CurrentAnimation != 1)
                {
                    this.anims.setAnimation(1, true, 1);
                    AudioManager.PlaySound("ScarecrowSpun", "punch");
                    this.SetShakeAmount(3f, 0f, true);
                    this.CreateHitSteamEffect(this.self.CenterX, this.self.CenterY, bullet.Angle, 180f, 2, 8, null, 99999, -1f);
                    // Pushes the hero 6 right and 3 up. X is mirrored to -6 when the hero is left
                    // of the scarecrow, so the push always points away from it.
                    Vector2 vel = new Vector2(6f, -3f);
                    if (this.hero.X < this.self.X)
                    {
                        vel.X = -vel.X;
                    }
                    this.heroMovement.StunHeroWithVelocity(vel);
                }
            }
            // Base handling runs for both branches, after the hit-point and destruction logic.
            base.bulletDamage(bullet, parent, damage, isProjectile, null);
        }

        public override void Update(Sprite parent)
        {
            this.UpdateFlashEffect();
            base.Update(parent);
        }

        private TextureSpriteAnimator anims;

        private int hp = 3;

        private int flashingDelay;

        private int deathTimer;
    }
}
