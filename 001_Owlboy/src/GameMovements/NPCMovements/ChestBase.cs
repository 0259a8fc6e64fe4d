/*
 * Chest objects that hang from a pulley, flash white when struck by certain attacks, and pay out a
 * fixed stock of coins one at a time. Coin counts are kept twice: the base values are the
 * configured totals reported through NumCopper, NumSilver and NumBlue, while the working counts
 * are drawn down by UpdateMoneySpawn. A positive moneyTimer drives the payout, and each coin sets
 * flashDelay, which Update counts down to toggle the white shader. Hits never damage the chest;
 * they only make it shake, flash and play a sound.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.NPCMovements;

public abstract class ChestBase : PulleyObject, ICoinSpawner
{
    #region Properties and variables

    /// <summary>
    /// Payout countdown in frames, where zero means idle. This class only re-arms it at 5 from
    /// inside the countdown, so the first positive value has to be set by a derived class.
    /// </summary>
    protected int moneyTimer;

    /// <summary>
    /// Coins still to spawn. They start equal to the base totals and drop by one per coin emitted.
    /// </summary>
    protected int copperCoins;
    protected int silverCoins;
    protected int blueCoins;
    protected int baseCopper;
    protected int baseSilver;
    protected int baseBlue;
    /// <summary>
    /// Frames left of the white flash: 2 after each coin, 7 after a qualifying hit.
    /// </summary>
    protected int flashDelay;
    protected float minCoinSpeed;
    protected float randomCoinSpeed;

    #endregion

    #region Constructors

    protected ChestBase(Level level, TextureSprite self) : base(level, self)
    {
        // A sprite still using the 64x64 placeholder texture name is switched to the chest artwork
        // before its collision box is defined.
        if(self.Texture == "sprchest64x64")
            self.SetNewTexture(64, 64, "misc\\spr_treasureChest_64x64");
        // The 40x40 box runs from 20 px left to 20 px right of the origin and 40 px up from it.
        // The gravity detectors are rebuilt next so that they match this box.
        self.SetCollisionDefinition(-20, -40, 40, 40);
        grav.RecalculateDetectors(self, 0);
        // Minimum zOrder, the opposite extreme of the int.MaxValue given to the dust puffs in Pop.
        self.zOrder = int.MinValue;
        // This white full-colour shader is the effect that flashDelay switches on through
        // UseEffect.
        self.Shader = new FullColorShader(_spriteHandler, Color.White);
        self.Shader.LoadEffect();
        self.AddToEnemyList(level);

        anim = new TextureSpriteAnimator(level.sprites, 7);
        anim.setAnimationDetails(0, 1, 0, 0, 0.12f, -1);
        anim.setAnimationDetails(1, 2, 0, 0, 0.12f, 3);
        anim.setAnimationDetails(2, 4, 0, 0, 0.12f, 3);
        anim.setAnimationDetails(3, 3, 0, 0, 0.12f, 4);
        anim.setAnimationDetails(4, 3, -1, 1, 0.12f, -1);
        anim.setAnimationDetails(5, 1, -1, 0, 0.12f, -1);
        anim.setAnimationDetails(6, 1, -1, 0, 0.12f, -1);
        anim.setAnimation(1, true, 1);
        // The animator is prepared on animation 1 but left inactive here.
        anim.active = false;
        self.AddAnimator(anim);

        minCoinSpeed = 3f;
        randomCoinSpeed = 2f;

        baseCopper = 5;
        baseSilver = 5;
        baseBlue = 3;
        copperCoins = baseCopper;
        silverCoins = baseSilver;
        blueCoins = baseBlue;
    }

    #endregion

    /// <summary>
    /// These report the configured totals, not what is left, so they stay the same while coins are
    /// being paid out.
    /// </summary>
    public int NumCopper => baseCopper;

    public int NumSilver => baseSilver;

    public int NumBlue => baseBlue;

    public string FlagId => level.fileName + self.spriteID;

    /// <summary>
    /// The remaining counts are reset as well, so calling this during a payout refills the chest to
    /// the new totals.
    /// </summary>
    public void SetCoins(int copper, int silver, int blue)
    {
        baseCopper = copper;
        baseSilver = silver;
        baseBlue = blue;
        copperCoins = baseCopper;
        silverCoins = baseSilver;
        blueCoins = baseBlue;
    }

    public void SetCoinSpeed(float mSpeed, float rSpeed)
    {
        minCoinSpeed = mSpeed;
        randomCoinSpeed = rSpeed;
    }

    /// <summary>
    /// The flash counts down only while active. A delay of 7 gives six updates with the effect on,
    /// and it turns off on the update where the delay reaches 0.
    /// </summary>
    public override void Update(Sprite parent)
    {
        if(active && flashDelay > 0)
        {
            flashDelay--;
            self.UseEffect = flashDelay > 0;
        }
        base.Update(parent);
    }

    /// <summary>
    /// Emits one coin every 5 frames: blue first, then silver, then copper. With the defaults of 3
    /// blue, 5 silver and 5 copper, thirteen coins come out over thirteen ticks. The fourteenth
    /// tick finds every count at zero, stops offscreen updates, clears the timer and freezes the
    /// animation on frame 2.
    /// </summary>
    protected void UpdateMoneySpawn()
    {
        if(moneyTimer > 0)
        {
            moneyTimer--;
            if(moneyTimer <= 0)
            {
                moneyTimer = 5;
                AudioManager.PlaySound("ChestBaseSpawnMoney", "bolt");
                flashDelay = 2;

                if(blueCoins > 0)
                {
                    blueCoins--;
                    // Coins appear 5 px above the chest centre and use the configured minimum and
                    // random speeds.
                    level.CoinMaker.PlaceBlueCoin(this, self.CenterX, self.CenterY - 5, level.spriteLayer, true, minCoinSpeed, randomCoinSpeed);
                }
                else if(silverCoins > 0)
                {
                    silverCoins--;
                    level.CoinMaker.PlaceSilverCoin(this, self.CenterX, self.CenterY - 5, level.spriteLayer, true, minCoinSpeed, randomCoinSpeed);
                }
                else if(copperCoins > 0)
                {
                    copperCoins--;
                    level.CoinMaker.PlaceCopperCoin(this, self.CenterX, self.CenterY - 5, level.spriteLayer, true, minCoinSpeed, randomCoinSpeed);
                }
                else
                {
                    if(blueCoins <= 0 && silverCoins <= 0 && copperCoins <= 0)
                        self.UpdateOffscreen = false;
                    moneyTimer = 0;
                    anim.FreezeFrame = 2;
                }
            }
        }
    }

    public override void Pop()
    {
        base.Pop();
        // Six dust puffs are spread horizontally around the chest, near 32 px above its original
        // Y.
        for(int i = 0; i < 6; i++)
        {
            var dust = level.effects.CreateDustEffect(self.X + 32 - Utility.Randomize(64), OrigY - 32 + Utility.Randomize(8), 0, self.Layer);
            // The dust factory can return null, and in that case the puff is skipped.
            if (dust != null)
                dust.zOrder = int.MaxValue;
        }
    }

    public BulletCollisionType bulletCollision { get; private set; }
    /// <summary>
    /// Only Geddy bullets and the hero spin attack react; any other bullet, or a null one, does
    /// nothing. Even those two deal no damage: they only play a hit sound, shake the chest and
    /// start a 7-frame flash.
    /// </summary>
    public void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile,
        LightweightBullet newBullet = null)
    {
        if(bullet != null)
            if(bullet.GetBulletType == BulletType.GeddyBullet || bullet.GetBulletType == BulletType.HeroSpinAttack)
            {
                AudioManager.PlaySound("ChestBaseHit", "sndHit");
                ShakeMove.SetShakeAmount(3f, 0f, true);
                flashDelay = 7;
            }
    }

    /// <summary>
    /// Always reports that no damage was taken.
    /// </summary>
    public bool HurtEnemy(int damage, string action = null, SpriteAnimator otherMovement = null)
    {
        return false;
    }
}
