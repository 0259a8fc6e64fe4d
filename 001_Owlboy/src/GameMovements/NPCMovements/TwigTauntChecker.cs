/*
 * Invisible trigger, with alpha 0 and no knockback or bullet collision, that makes a spider
 * controller taunt. It fires when the hero overlaps it and presses X, RT or the right mouse button
 * while no game events are queued, or when a non-projectile hit lands while a flag equals a given
 * value.
 */
using GamedevUtility;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;

namespace Owlboy.GameMovements.NPCMovements
{
  public class TwigTauntChecker : BaseEnemyMovement
  {
    private SpiderAnimationController twigMove;
    private string flag;
    private int flagValue;
    private string twigId = "Twig";

    /// <summary>
    /// args holds the flag name, the flag value and an optional sprite ID that defaults to "Twig".
    /// </summary>
    public TwigTauntChecker(Level level, TextureSprite self, string[] args) : base(level, self)
    {
      this.flag = args[0];
      this.flagValue = args[1].AsInt();
      if (args.Length > 2)
        this.twigId = args[2];
      this.self.Visible = true;
      this.self.Alpha = 0.0f;
      this.knockBackAmount = 0.0f;
      this.bulletCollision = BulletCollisionType.Nothing;
      this.IgnoreThrownItems = true;
    }

    public override void LoadAdditionalContent()
    {
      // Looked up here rather than in the constructor, which needs the NPC list to already hold
      // the target sprite.
      this.twigMove = this.level.npcList[this.twigId].MustGetAnimator<SpiderAnimationController>();
      base.LoadAdditionalContent();
    }

    public override void Update(Sprite parent)
    {
      if (this.level.hero.CollidesWith(this.self))
      {
        Input state = Input.State;
        if (this.level.gameEvents.isEmpty() && (state.XPressed || state.RTPressed || state.RightMousePressed))
          this.twigMove.Taunt();
      }
      base.Update(parent);
    }

    public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
    {
      // Projectile hits are ignored entirely, including the base damage handling.
      if (!isProjectile)
      {
        int currentValue = this.level.Flags[this.flag];
        if (currentValue == this.flagValue)
          this.twigMove.Taunt();
        base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
      }
    }
  }
}
