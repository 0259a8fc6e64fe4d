/*
 * Keeps a patrolling gun pirate riding a named ship sprite. LoadAdditionalContent looks the ship
 * up and records the vertical gap between them, and this must run before Update. Each Update makes
 * sure the ship has moved this frame, then puts the pirate at the ship's Y plus that gap.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;

namespace Owlboy.GameMovements.EnemyMovements
{
  public class ShipPatrollingGunPirate : PatrollingGunPirate
  {
    private TextureSprite ship;

    private string shipName;

    private int offsetY;

    public ShipPatrollingGunPirate(Level level, TextureSprite self, Arguments args) : base(level, self, args)
    {
      shipName = args.Get<string>("ship");
    }

    public override void LoadAdditionalContent()
    {
      base.LoadAdditionalContent();

      ship = (TextureSprite)level.storedSprites[shipName];

      offsetY = self.Y - ship.Y;
    }

    public override void Update(Sprite parent)
    {
      base.Update(parent);

      if (!ship.HasBeenUpdated)
      {
        var dt = 0d;

        ship.Update(dt);

        ship.HasBeenUpdated = true;
      }

      self.Y = ship.Y + offsetY;
    }
  }
}
