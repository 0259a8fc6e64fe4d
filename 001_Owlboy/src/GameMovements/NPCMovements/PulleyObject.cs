/*
 * Base for grabbable objects that the hero pulls. Interact marks the object grabbed, attaches a
 * HeroPullMove to the hero and points the camera at it; ReleaseGrab undoes the carry and camera
 * changes. Pop, called when the pull points run out, turns on gravity with an upward kick and
 * makes the object non-interactive. Update watches for the first landing after that and counts
 * down a white flash. The offsets and pull flags have protected setters for derived types.
 */
namespace Owlboy.GameMovements.NPCMovements
{
  using GameMovements.EnemyMovements;
  using GameMovements.ItemMovements;
  using GameMovements.Movements;
  using Owlboy.ScreenManagement;
  using Owlboy.ScreenManagement.Animators;
  using Shaders;
  using Microsoft.Xna.Framework;

  public class PulleyObject : BaseNPCMovement, ICanGrab
  {
    public PulleyObject(Level level, TextureSprite self) : base(level, self)
    {
      Tooltip = "grab";
      // Gravity stays off until Pop, so the object hangs in place while being pulled.
      grav = MovementCreator.CreateGravityMovement(level, self, 0);
      grav.active = false;
      grav.MaxFallSpeed = 12f;
      var pull = grav.PullDelay = .5f;
      grav.MaxPull = pull;
      grav.FloatingPointPrecision = false;
      self.AddAnimator(grav);
      ShakeMove = new ShakerMovement(level, self);
      self.AddAnimator(ShakeMove);
      OrigY = self.Y;
      // The object gets three pull points by default, and each pull lifts it by 8 pixels.
      MaxPullHp = 3;
      CurrentPullHp = MaxPullHp;
      PullHeight = 8;
      IsFlyingInteraction = false;
      AdjustAngleOnGrab = false;
      flashShader = new FullColorShader(_spriteHandler, Color.White);
      self.Shader = flashShader;
      self.Shader.LoadEffect();
    }

    /// <summary>
    /// These are the coin counts spent by DropCoins: copper, silver and blue, in that order.
    /// </summary>
    protected int mp;

    protected int mq;

    protected int mr;

    protected bool grabbed;

    protected bool landed;

    /// <summary>
    /// The flash countdown is in updates; while it is above zero, the shader effect is on.
    /// </summary>
    protected int ms;

    protected Gravity grav;

    protected TextureSpriteAnimator anim;

    protected FullColorShader flashShader;

    public int MaxPullHp { get; protected set; }

    public int CurrentPullHp { get; set; }

    public int PullHeight { get; protected set; }

    public int OrigY { get; private set; }

    public int HeroOffsetX { get; protected set; }

    public int HeroOffsetY { get; protected set; }

    public ShakerMovement ShakeMove { get; private set; }

    public bool ShakeOnPull { get; protected set; }

    public bool RotateOnPull { get; protected set; }

    public bool FollowHeroOffset { get; protected set; }

    public bool AdjustAngleOnGrab { get; set; }

    public override void Update(Sprite parent)
    {
      // Interact disables any Consumable on the sprite, and the next update turns it back on.
      var option = self.TryGetAnimator<Consumable>();
      if (option.HasValue)
      {
        option.Value.disabled = false;
      }

      // Land runs once, on the first update in which the switched-on gravity finds ground.
      if (!landed && grav.active)
      {
        if (grav.CheckBottom(self))
        {
          Land();
        }
      }

      if (ms > 0)
      {
        ms--;
        self.UseEffect = ms > 0;
        // When the flash ends, the shader colour is reset to white.
        if (ms <= 0)
        {
          flashShader.SetColor(Color.White);
        }
      }

      base.Update(parent);
    }

    protected virtual void Land()
    {
      landed = true;
    }

    public override void Interact()
    {
      var option = self.TryGetAnimator<Consumable>();
      if (option.HasValue)
      {
        option.Value.disabled = true;
      }

      grabbed = true;
      // From now on, the pull move reads this object's pull points, offsets and flags on every
      // update.
      level.hero.AddAnimator(new HeroPullMove(level, level.heroMove, this));
      AudioManager.PlaySound("PulleyObjectInteract", "sndHit");
      var textureSprite = EffectCreator.CreateSpriteAnimationEffect(level,
        @"Effects\sprPickupEffect_67x26_strip7", level.hero.X, level.hero.Y - 32, .08f, level.spriteLayer);
      textureSprite.zOrder = 100000000;
      textureSprite.setOriginMiddle();
      level.cam.setTarget(new CameraPoint(self.X, self.Y - self.Height));
      level.heroMove.CarryingSprite = self;
      base.Interact();
    }

    public virtual void ReleaseGrab()
    {
      level.heroMove.CarryingSprite = null;
      level.cam.setTarget(level.hero);
      grabbed = false;
    }

    public bool IsGrabbed()
    {
      return grabbed;
    }

    public virtual void Pop()
    {
      AudioManager.PlaySound("PulleyObjectPop", "crush");
      grav.active = true;
      grav.force = -6f;
      self.angle = 0f;
      // The camera is handed back only if the hero is still carrying this sprite, which leaves
      // another carried sprite alone.
      if (level.heroMove.CarryingSprite == self)
      {
        level.heroMove.CarryingSprite = null;
        level.cam.setTarget(level.heroMove.focusPoint);
        level.cam.setWeightX(0f);
        level.cam.EaseIn = false;
      }

      IsInteractable = false;
    }

    public virtual void CreatePullEffect()
    {
    }

    /// <summary>
    /// Each counter is drained to zero, placing one coin per unit 8 pixels above the given point,
    /// so a second call drops nothing until the counters are set again.
    /// </summary>
    protected void DropCoins(ICoinSpawner spawner, int x, int y, SpriteList layer, bool landBeforePickup)
    {
      while (mp > 0)
      {
        mp--;
        level.CoinMaker.PlaceCopperCoin(spawner, x, y - 8, layer, landBeforePickup);
      }

      while (mq > 0)
      {
        mq--;
        level.CoinMaker.PlaceSilverCoin(spawner, x, y - 8, layer, landBeforePickup);
      }

      while (mr > 0)
      {
        mr--;
        level.CoinMaker.PlaceBlueCoin(spawner, x, y - 8, layer, landBeforePickup);
      }
    }
  }
}
