/*
 * Runs a drifting fleet of background pirate ships. The BackgroundShips constructor reads a height
 * limit from its first argument and adds six ships to each of two layers: the host sprite's own
 * layer and the layer three indexes above it. Each ship sprite gets its own Ship animator. Ship
 * steers toward a random nearby target and scales its speed and height limit by its layer's scroll
 * factor. When a ship leaves the camera view for its layer, Ship moves it to the opposite edge, so
 * the ships stay on screen.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;
using System.Linq;


namespace Owlboy.GameMovements.EnemyMovements
{
  public class BackgroundShips : SpriteAnimator
  {
    /// <summary>
    /// Holds the two-by-six ships built in the constructor; the list only keeps a reference to each
    /// animator.
    /// </summary>
    private List<Ship> ships;

    public BackgroundShips(Level level, TextureSprite self, Arguments args) : base(level, self)
    {
      ships = new List<Ship>();
      var maxY = Parse.AsInt(args[0]);
      var index = _spriteHandler.GetLayerIndex(self.Layer);
      var depths = new[] { 0, 3, 5 };
      // k selects both the layer offset from depths and the ship size in CreateShip, so ships on
      // the first layer use the small texture and ships three layers up use the medium one.
      for (var k = 0; k < 2; k++)
      {
        var depth = depths[k];
        var layer = _spriteHandler.GetLayer(index + depth);
        for (var i = 0; i < 6; i++)
        {
          var ship = CreateShip(layer, maxY, k);
          ships.Add(ship);
        }
      }
    }

    /// <summary>
    /// Picks a texture path and its pixel size from the size index, then builds the sprite on the
    /// given layer and attaches a new Ship to it; the width and height must match the texture named
    /// in the path.
    /// </summary>
    private Ship CreateShip(SpriteList layer, int maxY, int i)
    {
      var name = "pirateship25_57x49";
      var w = 57;
      var h = 49;
      if (i == 1)
      {
        name = "pirateship50_93x80";
        w = 93;
        h = 80;
      }
      if (i == 2)
      {
        name = "pirateship75_184x158";
        w = 184;
        h = 158;
      }
      var uri = "Levels\\AdventAttack\\ScaledShips\\" + name;
      var sprite = TextureSprite.CreateSprite(level, uri, w, h, 0, 0, layer, true);
      var self = new Ship(level, sprite, maxY);
      sprite.AddAnimator(self);
      return self;
    }

    private class Ship : SpriteAnimator
    {
      private int width;
      private int height;
      private Vector2 velocity;
      private Vector2 pos;
      private Vector2 target;
      private Rectangle viewRect;
      private int maxY;
      private int rw;
      private int rh;

      public Ship(Level level, TextureSprite self, int maxY) : base(level, self)
      {
        // The height limit is multiplied by the layer's vertical scroll factor, so every check
        // against maxY below works in the same coordinates as this layer.
        this.maxY = (int)(maxY * self.Layer.scrollingCoeff.Y);
        width = self.DestinationRect.Width;
        height = self.DestinationRect.Height;
        viewRect = level.cam.MaxCameraViewHere(self.Layer);
        var scrolling = self.Layer.scrollingCoeff;
        var vec = GameInfo.GameResolution;
        rw = (int)vec.X;
        rh = (int)vec.Y;
        // The ship starts within one screen width of the hero's position projected onto this
        // layer; if that start is below maxY, it is moved to a random height above maxY instead.
        var x = level.hero.X * scrolling.X - rw / 2 + (Utility.Randomize(rw));
        var y = level.hero.Y * scrolling.Y - rw / 2 + (Utility.Randomize(rw));
        if (y > this.maxY)
          y = this.maxY - Utility.Randomize(rw);
        pos = new Vector2(x, y);
        self.SetPosition(pos);
        target = GetRandomTarget();
        var speed = 3 * self.Layer.scrollingCoeff.X;
        velocity = Geometry.ToVector(speed, Geometry.PointDirection(pos, target));
        // With offscreen updates on, ships keep moving and wrapping while they are out of view.
        self.UpdateOffscreen = true;
      }

      public override void Update(Sprite parent)
      {
        base.Update(parent);
        // Each frame, a pull of one three-hundredth of the layer speed is added toward the target,
        // and the result is passed through Clamp with the full layer speed. On a layer with a
        // scroll factor of 0.5, that is a pull of about 0.0017 against a speed of 0.5, so turns
        // happen slowly.
        var speed = 1 * self.Layer.scrollingCoeff.X;
        var xspeed = speed / 300;
        var dir = Geometry.PointDirection(pos, target);
        var bias = Geometry.ToVector(xspeed, dir);
        velocity += bias;
        velocity = velocity.Clamp(speed);
        pos += velocity;
        self.SetPosition(pos);
        // A new target is picked once the ship is close by squared distance, or once it has passed
        // to the left of its target.
        if (Geometry.DistanceSquared(pos, target) < rw / 2 || pos.X < target.X)
          target = GetRandomTarget();

        // The view is fetched again every frame because the camera moves, and each edge test uses
        // a 10 pixel margin so a ship is fully out of view before it wraps.
        viewRect = level.cam.MaxCameraViewHere(self.Layer);
        var shipRight = self.DestinationRect.Right;
        var shipLeft = self.DestinationRect.Left;
        var shipTop = self.DestinationRect.Top;
        var shipBottom = self.DestinationRect.Bottom;
        if (shipRight + 10 < viewRect.X)
        {
          var x_ = viewRect.Right;
          var y_ = RandomYPosition();
          pos = new Vector2(x_, y_);
          self.SetPosition(pos);
          target = GetRandomTarget();
        }
        if (shipLeft - 10 > viewRect.Right)
        {
          var x_ = viewRect.Left - width;
          var y_ = RandomYPosition();
          pos = new Vector2(x_, y_);
          self.SetPosition(pos);
          target = GetRandomTarget();
        }
        if (shipTop - 10 > viewRect.Bottom)
        {
          var x_ = RandomXPosition();
          var y_ = viewRect.Top - height;
          if (y_ > maxY)
            y_ = maxY - Utility.Randomize(rw);
          pos = new Vector2(x_, y_);
          self.SetPosition(pos);
          target = GetRandomTarget();
        }
        if (shipBottom + 10 < viewRect.Top)
        {
          var x_ = RandomXPosition();
          var y_ = viewRect.Bottom;
          if (y_ > maxY)
            y_ = maxY - Utility.Randomize(rw);
          if (y_ > viewRect.Top)
            y_ = viewRect.Top - Utility.Randomize(rw);
          pos = new Vector2(x_, y_);
          self.SetPosition(pos);
          target = GetRandomTarget();
        }
      }

      private Vector2 GetRandomTarget()
      {
        // The heading is 150 degrees plus a random amount up to 60 degrees, and the distance is 20
        // plus Randomize(50), so every new target stays near the current position.
        Rad mainDir = new Rad(Geometry.Rad(150) + Utility.Rand(Geometry.Rad(60)));
        int r = 20 + Utility.Randomize(50);
        var vector = pos + Geometry.ToVector(r, mainDir);
        vector.Y = Utility.Max(vector.Y, maxY);
        return vector;
      }

      private int RandomXPosition()
      {
        // A 20 pixel margin is kept on each side; in a view 320 wide, the result starts at Left+20
        // and goes up by Randomize(280).
        return viewRect.Left + 20 + Utility.Randomize(viewRect.Width - 40);
      }

      private int RandomYPosition()
      {
        // Uses the same 20 pixel margin, but if the chosen height is below maxY it falls back to a
        // random height above maxY.
        var y = viewRect.Top + 20 + Utility.Randomize(viewRect.Height - 40);
        if (y > maxY)
          return maxY - Utility.Randomize(rw);
        return y;
      }
    }
  }
}
