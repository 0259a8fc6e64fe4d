/*
 * Breaks a sprite apart the first time the hero touches it. The host sprite and the sprites named
 * in its unnamed arguments are destroyed, and red masked debris bursts from each. Debris particles
 * are built once in the constructor and kept in a queue. Destroy takes particles from that queue,
 * and each particle puts itself back through Requeue when it is destroyed. LoadAdditionalContent
 * must run before the first Update, because it builds the list of parts that the touch destroys.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement.Animators;
using System;
using System.Collections.Generic;
using GamedevUtility;

namespace Owlboy.GameMovements.EnemyMovements
{
  public class BreakOnTouch : SpriteAnimator, IDestructible, IParticleCreator
  {
    /// <summary>
    /// Pool of debris particles that are not in use. Destroy dequeues from it, and
    /// MaskedSpriteParticle.OnDestroy returns particles through Requeue.
    /// </summary>
    private readonly Queue<IRecycler> parts;
    private readonly int numParticles;
    private readonly string[] otherParts;
    protected IDestructible[] wallParts;
    private int partsPerMaskFrame;
    private int currentMaskFrame;
    private bool destroyed;

    public BreakOnTouch(Level level, TextureSprite self, Arguments args) : base(level, self)
    {
      numParticles = args.GetMaybe<int>("num").OrElse(2);
      otherParts = args.UnnamedArgs;
      // When no collision box is set, one covering the whole sprite is added, so the hero's touch
      // test has an area to hit.
      if (self.collisionDefinition == Rectangle.Empty)
        self.SetCollisionDefinition(0, 0, self.DestinationRect.Width, self.DestinationRect.Height);

      // The Queue constructor enumerates CreateParticles completely, so every particle exists
      // before the first frame.
      parts = new Queue<IRecycler>(CreateParticles(numParticles));
    }

    public override void LoadAdditionalContent()
    {
      base.LoadAdditionalContent();
      // Without named parts, only this sprite breaks. With names, the array holds only the named
      // sprites' Breakable animators and not this sprite, so a touch destroys just those parts.
      if (otherParts.Length == 0)
      {
        wallParts = new IDestructible[1];
        wallParts[0] = this;
        return;
      }
      wallParts = new IDestructible[otherParts.Length];
      for (var i = 0; i < otherParts.Length; i++)
      {
        var wallPartName = otherParts[i];
        wallParts[i] = level.enemyList[wallPartName].MustGetAnimator<Breakable>();
      }
    }

    public override void Update(Sprite parent)
    {
      base.Update(parent);
      if (destroyed)
        return;

      // The destroyed flag makes the touch fire only once, even while the hero keeps overlapping
      // the sprite.
      if (level.hero.CollidesWith(self) && !destroyed)
      {
        DestroyWithRelatedSprites();
        destroyed = true;
      }
    }

    protected int PartsPerMaskFrame
    {
      // Debris is split across the four frames of the particle mask strip; with the default of 2
      // particles this gives 1 per frame, so frames 0 and 1 are used.
      get { return (int)Math.Ceiling(NumParticles / 4.0); }
    }

    protected virtual int NumParticles
    {
      get { return numParticles; }
    }

    private IEnumerable<IRecycler> CreateParticles(int count)
    {
      partsPerMaskFrame = PartsPerMaskFrame;
      for (var i = 0; i < count; i++)
      {
        var splinter = TextureSprite.FromSameTexturedSprite(level, self, true);
        // Each splinter is destroyed as soon as it is created, so it stays out of play until
        // PlacePart calls Recover on it.
        splinter.destroy();
        var particle = new MaskedSpriteParticle(level, splinter, this, currentMaskFrame);
        if (--partsPerMaskFrame == 0)
        {
          partsPerMaskFrame = PartsPerMaskFrame;
          currentMaskFrame++;
        }
        splinter.AddAnimator(particle);
        yield return particle;
      }
    }

    public void Requeue(IRecycler part)
    {
      parts.Enqueue(part);
    }

    public void DestroyWithRelatedSprites()
    {
      foreach (var destroyable in wallParts)
      {
        destroyable.Destroy();
      }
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
      // When the queue is empty, GetMaybe yields nothing and no particle is placed, so a second
      // burst right after the first can show less debris.
      parts.GetMaybe().Try(part =>
      {
        part.self.SetRandomPosition(self.DestinationRect);
        part.self.Layer = self.Layer;
        part.self.Recover();
        part.Place();
      });
    }

  }
}
