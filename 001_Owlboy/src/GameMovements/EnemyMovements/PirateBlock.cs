/*
 * Runs one of a stack of breakable blocks tied to the level's crashed pirate ship. Only the block
 * marked current reacts to DamageBlock. When its hit points run out it starts falling, every block
 * in the ship's list is lowered 30 units, and the block with the next ID becomes current. A
 * falling block that passes Y 1577 makes the ship take a hit and blows itself up. Bullets are
 * reflected and HurtEnemy refuses all damage.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.Shaders;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class PirateBlock : BaseEnemyMovement
    {
        /// <summary>
        /// Position in the stack: 0 starts as the current block, 2 deactivates the ship's turret
        /// when destroyed, and IDs 1 and 2 get 2 and 3 hit points.
        /// </summary>
        private int blockId;
        /// <summary>
        /// The Y the block slides down to; raised by 30 whenever any block in the stack breaks.
        /// </summary>
        private int targetY;
        private bool fall;
        private float velocityY;
        /// <summary>
        /// posX and posY hold the real position. Update writes them to the sprite every tick, so
        /// moving the sprite by other means is overwritten.
        /// </summary>
        private float posY;
        private float posX;
        private ShakerMovement shakeMove;
        private CrashedPirateShipMovement shipMove;
        /// <summary>
        /// Only the current block takes damage; a block gains this flag when the block with the ID
        /// one lower breaks.
        /// </summary>
        private bool currentBlock;

        public int Hp        => this.hp;
        private int hp       = 3;

        public PirateBlock(Level level, string[] movementArgs, TextureSprite self) : base(level, self)
        {
            // The field starts at 3, but the constructor sets 1 here and raises it to 2 or 3 only
            // for IDs 1 and 2.
            this.hp = 1;
            this.enemyDamage = 0;
            this.knockBackAmount = .5f;
            this.self.collisionDefinition = new Rectangle(-40, -40, 80, 30);
            this.self.ObstacleCollisionList = new Rectangle[1];
            this.self.ObstacleCollisionList[0] = self.collisionDefinition;
            this.self.zOrder = 2147483647;
            this.flashEffect = new FullColorShader(this._spriteHandler, Color.White);
            this.reflectShader = new ReflectShader(this._spriteHandler, self, 0.04f, 0.02f);
            this.active = true;
            this.blockId = int.Parse(movementArgs[0]);
            this.targetY = self.Y;
            this.posY = self.Y;
            this.posX = self.X;
            this.shakeMove = new ShakerMovement(level, self);
            self.AddAnimator(this.shakeMove);
            this.level.AddToEnemyList(self);
            if(this.blockId == 0)
            {
                this.currentBlock = true;
            }

            if(this.blockId == 1)
            {
                this.hp = 2;
            }

            if(this.blockId == 2)
            {
                this.hp = 3;
            }
        }

        public override void LoadAdditionalContent()
        {
            // DamageBlock and Update both use shipMove, so this lookup of the CrashedPirateShip
            // NPC must run before either.
            this.shipMove = this.level.npcList["CrashedPirateShip"].MustGetAnimator<CrashedPirateShipMovement>();
            base.LoadAdditionalContent();
        }

        public void DamageBlock()
        {
            // Hits on a block that is already broken or not yet current are ignored.
            if(this.hp > 0 && this.currentBlock)
            {
                for(int i = 0; i < 25; i++)
                {
                    this.CreateCrumbleEffect(this.self);
                }
                for(int i = 0; i < 5; i++)
                {
                    Vector2 explosionPos = new Vector2(this.self.X - 16 + 32.Randomize(), this.self.Y - 16 + 32.Randomize());
                    this.level.effects.CreateSmallExplosion(explosionPos, this.self.Layer, 0f, -1f);
                }
                this.hp--;
                this.flashDelay = 7;
                AudioManager.PlaySound("PirateBlockDamageBlock", "sndRockSmash3");
                this.self.SpriteRenderer.SetUseEffect(true);
                this.shakeMove.SetShakeAmount(5f, 5f, true);
                if(this.hp <= 0)
                {
                    if(this.blockId == 2)
                    {
                        this.shipMove.DeactivateTurret();
                    }
                    // The list includes this block, so it also gets the extra 30 before it starts
                    // falling.
                    foreach(PirateBlock current in this.shipMove.blocks)
                    {
                        current.targetY += 30;
                        // The block whose ID is one higher becomes current, so the stack is worked
                        // through from ID 0 upward.
                        if(this.blockId + 1 == current.blockId)
                        {
                            current.currentBlock = true;
                        }
                    }
                    this.fall = true;
                }
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if(!this.active)
            {
                return;
            }
            // Sinking to targetY runs at 0.25 units per tick with a light shake, so a 30-unit drop
            // takes 120 ticks.
            if(this.targetY > parent.Y)
            {
                this.posY += .25f;
                this.shakeMove.SetShakeAmount(2f, 0f, true);
            }
            if(this.fall)
            {
                // Fall speed grows by 0.1 per tick up to 12, which is reached after 120 ticks.
                this.velocityY += .1f;
                if(this.velocityY > 12f)
                {
                    this.velocityY = 12f;
                }

                this.posY += this.velocityY;
                // Compared with the sprite's Y from the previous tick, since SetPosition runs at
                // the end of Update.
                if(this.self.Y > 1577)
                {
                    this.shipMove.TakeHit();
                    this.Destroy();
                }
            }
            this.UpdateFlashEffect();
            this.self.SetPosition((int)this.posX, (int)this.posY);
        }

        private void Destroy()
        {
            for(int i = 0; i < 10; i++)
            {
                Vector2 explosionPos = this.self.CenterPos + Geometry.ToVector(32.Randomize(), Geometry.Rad((360).Randomize()));
                this.level.effects.CreateSmallExplosion(explosionPos, this.self.Layer, 0f, -1f);
            }
            this.level.effects.CreateDustCloud(this.self.X, this.self.Y, 20, 32);
            this.self.destroy();
        }

        private void CreateCrumbleEffect(Sprite p)
        {
            TextureSprite textureSprite = new TextureSprite(this._spriteHandler, "barb-debris", 12, 13);
            TextureSpriteRenderer textureSpriteRenderer = textureSprite.SpriteRenderer as TextureSpriteRenderer;
            // Random.Next(4) gives 0 to 3 and picks one of four 12-pixel frames; for example, 2
            // selects X 24.
            textureSpriteRenderer.SetSourceRectX(12 * GameInfo.random.Next(4));
            textureSprite.SpriteRenderer.loadTexture();
            textureSprite.setOriginMiddle();
            textureSprite.zOrder = int.MaxValue - 1;
            textureSprite.angle = MathHelper.ToRadians(GameInfo.random.Next(360));
            this.level.spriteLayer.AddSprite(textureSprite);
            FadeOutAndDestroy fadeOut = new FadeOutAndDestroy(this._spriteHandler, 0.025f, textureSprite);
            textureSprite.AddAnimator(fadeOut);
            textureSprite.X = p.X - 25 + GameInfo.random.Next(50);
            textureSprite.Y = p.Y - GameInfo.random.Next(10);
            ParticleMovement crumbleMovement = new ParticleMovement(this._spriteHandler, textureSprite)
            {
                rotateSpeed = (float)(-2.0 + 4.0 * GameInfo.random.NextDouble()),
                vspeed = (float)(1.0 + 2.0 * GameInfo.random.NextDouble()),
                gravity = 0.1f
            };
            textureSprite.AddAnimator(crumbleMovement);
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            // Bullets always bounce off, with the reflect sound and a small vertical shake, before
            // the base handling runs.
            base.bulletCollision = BulletCollisionType.Reflect;
            this.sndReflect = "jumpHard";
            base.SetShakeAmount(0f, 3f, true);
            base.bulletDamage(bullet, parent, damage, isProjectile, null);
        }

        public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
        {
            // Returning false for every hit means ordinary enemy damage never lowers hp; only
            // DamageBlock does.
            return false;
        }
    }
}
