/*
 * Keeps a fixed pool of bullet sprites that are built once and reused, so firing never creates new
 * objects. The constructor gives each sprite a frame animator, a bullet movement, an optional
 * fade-out and, for enemy bullets, an enemy movement that hurts the hero. Each CreateNewParticle
 * overload dequeues a free sprite, places it on the layer and resets its animators; if the queue
 * is empty the request is dropped. Update returns finished sprites to the queue, so a sprite is
 * either waiting in the queue or active on the layer. LoadAdditionalContent loads the texture once
 * and shares it across the pool.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.NPCMovements
{
    public class BulletParticles : SpriteAnimator
    {
        private readonly int maxObjects;

        /// <summary>
        /// Sprites ready to be fired. The constructor fills it with every sprite, a spawn dequeues
        /// one, and Update enqueues it again when it finishes.
        /// </summary>
        private readonly Queue<TextureSprite> freeParticles;

        /// <summary>
        /// Every pooled sprite. Index i here matches index i in anims, bulletMov and fadeOut, which
        /// lets Update check a sprite's animators by index without searching.
        /// </summary>
        private readonly TextureSprite[] allParticles;

        private readonly TextureSpriteAnimator[] anims;

        private readonly BulletMovements.BulletMovement[] bulletMov;

        /// <summary>
        /// Null when the pool was built with fadeOutSpeed of zero or less, so every use checks for
        /// null first.
        /// </summary>
        private readonly FadeOutAndDestroy[] fadeOut;

        private readonly SpriteList currentLayer;

        /// <summary>
        /// Default animation index for overloads that take no custom one. The frame animator has
        /// animNum + 1 slots, so valid indexes run from 0 to animNum.
        /// </summary>
        private readonly int animNum;

        /// <summary>
        /// Static, so it counts across every pool. Each sprite gets a distinct spriteID even when
        /// several pools feed the same enemy list, whose SortedList.Add throws on a duplicate key.
        /// </summary>
        private static int bulletID;

        private readonly bool destroyAfterAnimation;

        /// <summary>
        /// Default life span for overloads that take no custom one.
        /// </summary>
        private readonly int lifeSpan;

        private readonly string texName;

        /// <summary>
        /// Builds all maxParticles sprites up front and queues them as free. For example,
        /// maxParticles 3 makes three sprites, three animators and three bullet movements, and
        /// leaves the queue holding three.
        /// </summary>
        public BulletParticles(SpriteHandler sprites, SpriteList currentLayer, int maxParticles, string texName, int width, int height, int animNum, int numFrames, int loops, int repeatFrame, float animSpeed, float alpha, int lifeSpan, int damage, SortedList<string, Sprite> enemList, Tile[,] collisionMap, SortedList<string, Sprite> bulletList, Rectangle colRect, float fadeOutSpeed, bool sendToFont, bool destroyAfterAnimation, bool isEnemy, bool isBullet, int heroDamage, bool alwaysCollide, bool invulnerableToPunch, string damageSoundEffect, float deceleration, float acceleration) : base(sprites)
        {
            this.currentLayer = currentLayer;
            this.lifeSpan = lifeSpan;
            this.destroyAfterAnimation = destroyAfterAnimation;
            this.texName = texName;
            this.maxObjects = maxParticles;
            this.allParticles = new TextureSprite[maxParticles];
            this.freeParticles = new Queue<TextureSprite>(maxParticles);
            this.anims = new TextureSpriteAnimator[maxParticles];
            this.bulletMov = new BulletMovements.BulletMovement[maxParticles];
            // The fade array exists only when fading is wanted, and its null state is what later
            // code tests.
            if (fadeOutSpeed > 0)
            {
                this.fadeOut = new FadeOutAndDestroy[maxParticles];
            }
            this.animNum = animNum;
            for (int counter = 0; counter < maxParticles; counter++)
            {
                this.allParticles[counter] = new TextureSprite(this._spriteHandler, texName, width, height);
                this.allParticles[counter].setOriginMiddle();
                this.allParticles[counter].Alpha = alpha;
                this.allParticles[counter].Active = false;
                this.allParticles[counter].UpdateOffscreen = true;
                this.allParticles[counter].SendToFront = sendToFont;
                this.allParticles[counter].collisionDefinition = colRect;
                this.anims[counter] = new TextureSpriteAnimator(sprites, animNum + 1); //+1 cause originally made to be 1-indexed.
                // Every slot from 0 to animNum gets the same frame count, loops, repeat frame and
                // speed. With animNum 2, slots 0, 1 and 2 are filled, so any customAnimNum in that
                // range can play.
                for (int c2 = 0; c2 <= animNum; c2++)
                {
                    this.anims[counter].setAnimationDetails(c2, numFrames, loops, repeatFrame, animSpeed, -1, "", 0, null);
                }
                this.anims[counter].active = true;
                this.allParticles[counter].AddAnimator(this.anims[counter]);
                // Speed and angle start at 0 and are set on each spawn.
                this.bulletMov[counter] = new BulletMovements.BulletMovement(sprites, enemList, lifeSpan, damage, 0f, 0f, this.allParticles[counter], collisionMap);
                this.bulletMov[counter].Acceleration = acceleration;
                this.allParticles[counter].AddAnimator(this.bulletMov[counter]);
                if (fadeOutSpeed > 0)
                {
                    this.fadeOut[counter] = new FadeOutAndDestroy(sprites, fadeOutSpeed, this.allParticles[counter], true);
                    // Kept inactive until a spawn activates it, so idle sprites do not fade.
                    this.fadeOut[counter].active = false;
                    this.allParticles[counter].AddAnimator(this.fadeOut[counter]);
                }
                // Gives keys such as "bulletParticle0" and "bulletParticle1".
                this.allParticles[counter].spriteID = "bulletParticle" + BulletParticles.bulletID.ToString();
                BulletParticles.bulletID++;
                // Enemy bullets enter the enemy list once, for the pool's whole life, and stay
                // there while inactive.
                if (enemList != null && isEnemy)
                {
                    BaseEnemyMovement baseEnemyMovement = new BaseEnemyMovement(sprites);
                    baseEnemyMovement.EnemyDamage = heroDamage;
                    baseEnemyMovement.InvulnerableToPunch = invulnerableToPunch;
                    baseEnemyMovement.AlwaysPush = alwaysCollide;
                    baseEnemyMovement.heroCollisionSoundEffect = damageSoundEffect;
                    this.allParticles[counter].AddAnimator(baseEnemyMovement);
                    enemList.Add(this.allParticles[counter].spriteID, this.allParticles[counter]);
                    this.allParticles[counter].addListSubscription(enemList);
                }
                this.freeParticles.Enqueue(this.allParticles[counter]);
            }
            // The pool itself must be active for Update to recycle sprites.
            this.active = true;
        }

        /// <summary>
        /// Only the first sprite loads the texture. The others get a TextureCollection that wraps
        /// the same texture array, plus the same name. This relies on index 0 being handled first,
        /// which the loop order ensures.
        /// </summary>
        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            Texture2D[] texs = null;
            string[] texNames = new string[] { texName };

            for (int i = 0; i < allParticles.Length; i++)
            {
                TextureSprite sprite = allParticles[i];
                if (i == 0)
                {
                    sprite.TexRenderer.loadTexture();
                    texs = sprite.TexRenderer._texture.Textures;
                }
                else
                {
                    sprite.TexRenderer._texture = new Owlboy.ScreenManagement.Renderers.TextureSpriteRenderer.TextureCollection(sprite.TexRenderer, texs);
                    sprite.TexRenderer.textureName = texNames;
                }
            }
        }
        /// <summary>
        /// Replaces the centered origin set at construction on every sprite, free or in flight.
        /// </summary>
        public void SetOrigin(Vector2 origin)
        {
            foreach (TextureSprite sprite in allParticles)
            {
                sprite.origin = origin;
            }
        }

        /// <summary>
        /// Uses the default animation and life span, and does not turn the sprite to the angle.
        /// </summary>
        public void CreateNewParticle(int x, int y, float angle, float speed, float animationSpeed)
        {
            CreateNewParticle(x, y, angle, speed, animationSpeed, this.animNum);
        }

        /// <summary>
        /// Passes true for rotation and a scale of 1, so the sprite is turned to the angle.
        /// </summary>
        public void CreateNewParticle(int x, int y, float angle, float speed, float animationSpeed, bool rotate)
        {
            CreateNewParticle(x, y, 1, angle, speed, animationSpeed, this.animNum, this.lifeSpan, SpriteEffects.None, true, false);
        }

        public void CreateNewParticle(int x, int y, float angle, float speed, float animationSpeed, bool rotate, bool afterEffect)
        {
            CreateNewParticle(x, y, 1, angle, speed, animationSpeed, this.animNum, this.lifeSpan, SpriteEffects.None, true, afterEffect);
        }
        public void CreateNewParticle(int x, int y, int scale, float angle, float speed, float animationSpeed, bool rotate, bool afterEffect)
        {
            CreateNewParticle(x, y, scale, angle, speed, animationSpeed, this.animNum, this.lifeSpan, SpriteEffects.None, true, afterEffect);
        }
        /// <summary>
        /// Goes through the overload that also sets the effect name, size and frame count. That
        /// path sets no scale.
        /// </summary>
        public void CreateNewParticle(int x, int y, float angle, float speed, float animationSpeed, bool rotate, bool afterEffect, string effectName, int effectWidth, int effectHeight, int effectFrames)
        {
            CreateNewParticle(x, y, angle, speed, animationSpeed, this.animNum, this.lifeSpan, SpriteEffects.None, true, afterEffect, effectName, effectWidth, effectHeight, effectFrames);
        }

        public void CreateNewParticle(int x, int y, float angle, float speed, float animationSpeed, int customAnimNum)
        {
            CreateNewParticle(x, y, angle, speed, animationSpeed, customAnimNum, this.lifeSpan);
        }
        public void CreateNewParticle(int x, int y, float angle, float speed, float animationSpeed, int customAnimNum, int customLifeTime)
        {
            CreateNewParticle(x, y, angle, speed, animationSpeed, customAnimNum, customLifeTime, SpriteEffects.None);
        }
        /// <summary>
        /// Passes rotate as false, so the sprite keeps whatever angle it had from an earlier use.
        /// </summary>
        public void CreateNewParticle(int x, int y, float angle, float speed, float animationSpeed, int customAnimNum, int customLifeTime, SpriteEffects flipped)
        {
            CreateNewParticle(x, y, 1, angle, speed, animationSpeed, customAnimNum, customLifeTime, flipped, false, false);
        }
        /// <summary>
        /// Main spawn path. It takes the next free sprite, or does nothing if none is left. It sets
        /// flip, position, scale and, if rotate is set, the angle. It adds the sprite to the layer,
        /// then walks its animators to restart the animation, set up and reset the bullet movement,
        /// and restart the fade.
        /// </summary>
        public void CreateNewParticle(int x, int y, int scale, float angle, float speed, float animationSpeed, int customAnimNum, int customLifeTime, SpriteEffects flipped, bool rotate, bool afterEffect)
        {
            if (this.freeParticles.Count > 0)
            {
                TextureSprite freeParticle = this.freeParticles.Dequeue();
                freeParticle.flipped = flipped;
                freeParticle.Active = true;
                freeParticle.X = x;
                freeParticle.Y = y;
                freeParticle.SetScale(scale);
                if (rotate)
                {
                    freeParticle.angle = angle;
                }
                this.currentLayer.AddSprite(freeParticle);

                foreach (SpriteAnimator a in freeParticle.SpriteAnimators)
                {
                    TextureSpriteAnimator tex = a as TextureSpriteAnimator;
                    if (tex != null)
                    {
                        tex.setAnimation(customAnimNum, true, 0);
                        // A speed of -1 means keep the speed set at construction.
                        if (animationSpeed != -1)
                        {
                            tex.setAnimationSpeed(customAnimNum, animationSpeed);
                        }
                    }

                    BulletMovements.BulletMovement movement = a as BulletMovements.BulletMovement;
                    if (movement != null)
                    {
                        // These fields are assigned before Reset is called on the movement.
                        movement.LifeSpan = customLifeTime;
                        movement.Speed = speed;
                        movement.Angle = angle;
                        movement.willCreateEffect = afterEffect;
                        movement.Reset(freeParticle);
                    }

                    // Pools without fading skip the FadeOutAndDestroy cast entirely.
                    if (this.fadeOut != null)
                    {
                        FadeOutAndDestroy fade = a as FadeOutAndDestroy;
                        if (fade != null)
                        {
                            fade.Reset();
                            fade.active = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as the scaled overload, but no scale is set, so the sprite keeps the scale
        /// from its last use. The effect name, size and frame count are written after the
        /// movement's Reset.
        /// </summary>
        public void CreateNewParticle(int x, int y, float angle, float speed, float animationSpeed, int customAnimNum, int customLifeTime, SpriteEffects flipped, bool rotate, bool afterEffect, string name, int w, int h, int frames)
        {
            if (this.freeParticles.Count > 0)
            {
                TextureSprite freeParticle = this.freeParticles.Dequeue();
                freeParticle.flipped = flipped;
                freeParticle.Active = true;
                freeParticle.X = x;
                freeParticle.Y = y;
                if (rotate)
                {
                    freeParticle.angle = angle;
                }
                this.currentLayer.AddSprite(freeParticle);

                foreach (SpriteAnimator a in freeParticle.SpriteAnimators)
                {
                    TextureSpriteAnimator tex = a as TextureSpriteAnimator;
                    if (tex != null)
                    {
                        tex.setAnimation(customAnimNum, true, 0);
                        if (animationSpeed != -1)
                        {
                            tex.setAnimationSpeed(customAnimNum, animationSpeed);
                        }
                    }

                    BulletMovements.BulletMovement movement = a as BulletMovements.BulletMovement;
                    if (movement != null)
                    {
                        movement.LifeSpan = customLifeTime;
                        movement.Speed = speed;
                        movement.Angle = angle;
                        movement.willCreateEffect = afterEffect;
                        movement.Reset(freeParticle);
                        movement.bulletEffectName = name;
                        movement.bulletEffectWidth = w;
                        movement.bulletEffectHeight = h;
                        movement.bulletEffectFrames = frames;
                    }

                    if (this.fadeOut != null)
                    {
                        FadeOutAndDestroy fade = a as FadeOutAndDestroy;
                        if (fade != null)
                        {
                            fade.Reset();
                            fade.active = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Passes -1 so the animation keeps its constructed speed.
        /// </summary>
        public void CreateNewParticle(int x, int y, float angle, float speed)
        {
            CreateNewParticle(x, y, angle, speed, -1, this.animNum);
        }
        /// <summary>
        /// Runs only when at least one sprite is out of the queue. A sprite is recycled when its
        /// animation has finished (only if destroyAfterAnimation is set), when its bullet movement
        /// reports Destroyed, or when its fade-out reports Destroyed. It is then removed from the
        /// layer, made inactive and queued again.
        /// </summary>
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (this.active && this.freeParticles.Count < this.allParticles.Length)
            {
                for (int counter = 0; counter < this.allParticles.Length; counter++)
                {
                    if (this.allParticles[counter].Active)
                    {
                        if ((this.destroyAfterAnimation && this.anims[counter].AnimationFinished) || (this.bulletMov[counter].Destroyed || (this.fadeOut != null && this.fadeOut[counter].Destroyed)))
                        {
                            this.currentLayer.RemoveSprite(this.allParticles[counter]);
                            this.allParticles[counter].Active = false;
                            this.freeParticles.Enqueue(this.allParticles[counter]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calls destroy on every sprite, whether free or active. The free queue is left as it is.
        /// </summary>
        public void DestroyParticles()
        {
            foreach (TextureSprite s in allParticles)
            {
                s.destroy();
            }
        }

        /// <summary>
        /// Sets the value on every bullet movement, including bullets already in flight.
        /// </summary>
        public void SetFireDamage(int value)
        {
            for (int counter = 0; counter < this.bulletMov.Length; counter++)
            {
                this.bulletMov[counter].fireDamage = value;
            }
        }
        /// <summary>
        /// Sets the value on every bullet movement in the pool, including bullets already in
        /// flight.
        /// </summary>
        public void SetWaterDamage(int value)
        {
            for (int counter = 0; counter < this.bulletMov.Length; counter++)
            {
                this.bulletMov[counter].waterDamage = value;
            }
        }
    }
}
