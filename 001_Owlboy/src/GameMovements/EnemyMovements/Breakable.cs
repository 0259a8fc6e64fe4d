/*
 * Abstract base for walls that shatter into pooled, masked debris. It can also start a level event
 * when it breaks. The constructor reads the optional event name, fills the particle queue and adds
 * the sprite to the level's enemy list. Adding it to that list lets other breakables look this one
 * up by name when they fill their wallParts. Subclasses decide which parts break together and call
 * DestroyWithRelatedSprites when the wall gives way.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.ItemMovements;
using System;
using System.Collections.Generic;

namespace Owlboy.GameMovements.EnemyMovements
{
  public abstract class Breakable : BaseEnemyMovement, IDestructible, IParticleCreator
  {
    private readonly Queue<IRecycler> parts;
    protected Breakable[] wallParts;
    protected int numParticles;
    private int partsPerMaskFrame;
    private int currentMaskFrame;
    private Option<string> eventName;

    protected Breakable(Level level, TextureSprite self, Arguments args, int? numParticles = null) : base(level, self)
    {
      // Uses three particles when the subclass passes no count.
      this.numParticles = numParticles.ToOption().OrElse(3);
      eventName = args.GetMaybe<string>("event");
      // The event is registered at construction but only started in DestroyWithRelatedSprites,
      // after the wall has broken.
      eventName.Try(AddEvent);

      // Starts out empty; subclasses fill it in LoadAdditionalContent.
      wallParts = new Breakable[0];
      // The iterator runs here while filling the queue, so partsPerMaskFrame must already be
      // positive.
      partsPerMaskFrame = PartsPerMaskFrame;
      parts = new Queue<IRecycler>(CreateParticles(this.numParticles));
      level.AddToEnemyList(self);
    }

    protected int PartsPerMaskFrame
    {
      get { return (int)Math.Ceiling(NumParticles / 4.0); }
    }

    protected virtual int NumParticles
    {
      get { return numParticles; }
    }

    private IEnumerable<IRecycler> CreateParticles(int count)
    {
      for (var i = 0; i < count; i++)
      {
        var splinter = TextureSprite.FromSameTexturedSprite(level, self, true);
        splinter.destroy();
        var particle = new MaskedSpriteParticle(level, splinter, this, currentMaskFrame);
        // Spreads particles over the mask frames in groups; with 3 particles the group size is 1,
        // so particles 0, 1 and 2 use frames 0, 1 and 2.
        if (--partsPerMaskFrame == 0)
        {
          partsPerMaskFrame = PartsPerMaskFrame;
          currentMaskFrame++;
        }
        splinter.AddAnimator(particle);
        yield return particle;
      }
    }

    #region IParticleCreator members
    public void Requeue(IRecycler part)
    {
      parts.Enqueue(part);
    }
    #endregion

    public void DestroyWithRelatedSprites()
    {
      foreach (var destroyable in wallParts)
      {
        destroyable.Destroy();
      }
      // A part list can include this wall itself, which the loop above will already have
      // destroyed, so checking ShouldDelete keeps the wall from being destroyed twice and spawning
      // a second burst of debris.
      if (!self.ShouldDelete())
        Destroy();
      eventName.Try(StartEvent);
    }

    #region IDestructible members
    public void Destroy()
    {
      self.destroy();
      for (var i = 0; i < NumParticles; i++)
        PlacePart();
    }
    #endregion

    private void PlacePart()
    {
      var maybePart = parts.GetMaybe();
      maybePart.Try(part =>
      {
        Rectangle rect;
        // When the sprite has defined rectangles, debris starts inside the first one instead of
        // the whole drawn area.
        if (self.definedRectangles != null)
          rect = self.definedRectangles[0];
        else
          rect = self.DestinationRect;
        part.self.SetRandomPosition(rect);
        part.self.Layer = self.Layer;
        part.self.Recover();
        part.Place();
      });
    }
  }
}
