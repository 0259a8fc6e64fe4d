/*
 * Sets up Bomboman's animations and plays a scripted drum sequence. StartSong arms a tick counter,
 * and each Update advances it and switches to the listed drum animation when a scheduled tick is
 * reached. Whenever a drum animation reaches its hit frame, a bongo sound plays unless
 * DisableDrumSounds is set. Update returns early while the animator is inactive.
 */
namespace Owlboy.GameMovements.NPCMovements
{
  using System.Collections.Generic;
  using GamedevUtility;
  using GameMovements.EnemyMovements;
  using Microsoft.Xna.Framework;
  using Owlboy.ScreenManagement;
  using Owlboy.ScreenManagement.Animators;

  public class Bomboman : SpriteAnimator
  {
    /// <summary>
    /// The schedule of hits is kept in ascending tick order, and Update reads it strictly in
    /// sequence.
    /// </summary>
    private List<DrumValue> drumList;

    private int drumIndex;

    /// <summary>
    /// A value of -1 means no song is playing.
    /// </summary>
    private int drumStep;

    public Bomboman(Level level, TextureSprite self) : base(level, self)
    {
      self.CreateAnimations(level, 8);
      self.DefineAnimation(1, -1, 0, .12f, -1, "idle");
      self.DefineAnimation(5, 0, 0, .12f, -1, "crossArms");
      self.DefineAnimation(10, -1, 0, .12f, -1, "drum");
      self.DefineAnimation(10, -1, 0, .12f, -1, "crossArmsTalk");
      self.DefineAnimation(11, -1, 0, .12f, -1, "talk");
      self.DefineAnimation(3, 0, 0, .12f, -1, "uncrossArms");
      self.DefineAnimation(7, 0, 0, .12f, -1, "drumRight");
      self.DefineAnimation(7, 0, 0, .12f, -1, "drumLeft");
      self.Animator.AddFrameTransition(3, 1, 4);
      self.Animator.AddNamedFreezeFrame("crossArmsIdle", 3, 3);
      self.Animator.setAnimation("drum", false, 0);
      drumStep = -1;
      // Hits come every 45 ticks starting at tick 1, seven in all, ending at tick 270.
      AddDrumValue(1, "drumRight", 0f);
      AddDrumValue(45, "drumLeft", .5f);
      AddDrumValue(90, "drumRight", 0f);
      AddDrumValue(135, "drumRight", 0f);
      AddDrumValue(180, "drumRight", 0f);
      AddDrumValue(225, "drumLeft", .5f);
      AddDrumValue(270, "drumRight", 0f);
    }

    public bool DisableDrumSounds;

    private void AddDrumValue(int step, string drumAnim, float pitch)
    {
      if (drumList == null)
      {
        drumList = new List<DrumValue>();
      }

      var drum = default(DrumValue);
      drum.tickToDrum = step;
      drum.drumAnim = drumAnim;
      drumList.Add(drum);
    }

    public void StartSong()
    {
      drumStep = 0;
      drumIndex = 0;
    }

    public override void Update(Sprite parent)
    {
      base.Update(parent);
      if (!active)
      {
        return;
      }

      // Ticks count from 1 after StartSong, so the first entry fires on the update where drumStep
      // reaches 1. When the last entry fires, both counters go back to -1 and the song stops.
      if (drumStep > -1)
      {
        drumStep++;
        var drumValue = drumList[drumIndex];
        if (drumValue.tickToDrum == drumStep)
        {
          self.Animator.setAnimation(drumValue.drumAnim, true, 0);
          drumIndex++;
          if (drumIndex >= drumList.Count)
          {
            drumIndex = -1;
            drumStep = -1;
          }
        }
      }

      if (!DisableDrumSounds)
      {
        var animationPlaying = self.Animator.AnimationPlaying;
        if (animationPlaying == "drum" || animationPlaying == "drumRight" || animationPlaying == "drumLeft")
        {
          switch (animationPlaying)
          {
            case "drum":
              // The looping drum animation sounds on frames 4, 6 and 8; the one-shot right and
              // left hits sound only on frame 4.
              if (self.Animator.ChangedFrameTo(4, 6, 8))
              {
                MakeDrumSound();
              }

              return;
            case "drumRight":
              if (self.Animator.ChangedFrameTo(4)) MakeDrumSoundRight();
              return;
          }

          if (animationPlaying == "drumLeft")
          {
            if (self.Animator.ChangedFrameTo(4))
            {
              MakeDrumSoundLeft();
            }
          }
        }
      }
    }

    /// <summary>
    /// The sound plays only within 400 units of the hero. Volume falls by 1 per 10 units from 6 and
    /// is clamped to the range -32 to 3, so it is 1 at distance 50 and -32 at distance 380.
    /// </summary>
    private void MakeDrumSound()
    {
      var hearingRange = 400f;
      var heroDistance = Geometry.PointDistance(self.Pos, level.hero.Pos);
      if (heroDistance < hearingRange)
      {
        var drumVolume = 6f - heroDistance / 10f;
        drumVolume = Utility.Clamp(drumVolume, -32f, 3f);
        AudioManager.PlayRandomSound("bombomanDrum", drumVolume, "sndBongoDrum1", "sndBongoDrum2", "sndBongoDrum3");
      }
    }

    private void MakeDrumSoundRight()
    {
      AudioManager.PlaySound("bombomanDrum", "sndBongoDrum2", 3f);
    }

    private void MakeDrumSoundLeft()
    {
      AudioManager.PlaySound("bombomanDrum", "sndBongoDrum1", 3f);
    }

    private struct DrumValue
    {
      public int tickToDrum;

      public string drumAnim;

      public float pitch;
    }
  }
}
