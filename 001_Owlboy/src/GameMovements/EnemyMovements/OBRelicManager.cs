/*
 * Owns three coloured relic sprites (red, green, blue) placed around the stored owlboy sprite and
 * drives them as a group. Each relic is an OBRelic animator attached to its own sprite. Callers
 * show, fade, remove, float, fan out or spin them through this class. RelicsShown is set when
 * relics spawn and cleared when their power is used.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
  public class OBRelicManager : SpriteAnimator
  {
    private readonly TextureSprite owlboy;
    public readonly OBRelic[] relics;

    public OBRelicManager(Level level, TextureSprite self, TextureSprite owlboy)
      : base(level, self)
    {
      this.owlboy = owlboy;
      // Slot order is Red, Green, Blue. HitRelic and HasRelicColor index by (int)color, so they
      // match only if each enum value equals its slot number here.
      relics = new OBRelic[3];
      relics[0] = CreateRelic(RelicColor.Red);
      relics[1] = CreateRelic(RelicColor.Green);
      relics[2] = CreateRelic(RelicColor.Blue);

      level.AddToInteractors(this);
    }

    public override void LoadAdditionalContent()
    {
      foreach (var relic in relics)
        relic.LoadAdditionalContent();
    }

    private OBRelic CreateRelic(RelicColor color)
    {
      var path = "Items\\Relics\\";

      switch (color)
      {
        case RelicColor.Red:
          path += "RedRelic_45x45_strip24";
          break;
        case RelicColor.Blue:
          path += "BlueRelic_45x45_strip24";
          break;
        case RelicColor.Green:
          path += "GreenRelic_45x45_strip24";
          break;
        default:
          // Any colour without a texture path stops relic creation with an exception.
          throw new System.Exception("Unhandled Relic color.");
      }

      // The relic is both created for and attached to the new sprite, so it updates with that
      // sprite.
      var spawnRelicAnim = TextureSprite.CreateSprite(level, path, 45, 45, self.Layer, true);
      var spawnRelic = new OBRelic(level, spawnRelicAnim, color, owlboy);
      spawnRelicAnim.AddAnimator(spawnRelic);
      return spawnRelic;
    }

    public bool RelicsShown { get; set; }

    public void FadeRelics()
    {
      foreach (var r in relics)
        r.FadeOut();
    }

    public void RemoveRelics()
    {
      foreach (var r in relics)
        r.Remove();
    }

    public void SpawnRelics()
    {
      foreach (var r in relics)
        r.Show(true);

      level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.6f, 0.05f);
      RelicsShown = true;
    }

    public void SpawnRelicsAt(int x, int y)
    {
      foreach (var r in relics)
      {
        r.Show(false);
        r.SetPos(new Vector2(x, y));
      }

      level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.6f, 0.05f);
      RelicsShown = true;
    }

    public void FloatRelicTo(int index, int x, int y)
    {
      var relic = relics[index];
      relic.FloatTo(new Vector2(x, y));
    }

    public void SplitRelics()
    {
      relics[0].TargetRotation = Rad.FromDeg(-135);
      relics[1].TargetRotation = Rad.FromDeg(-90);
      relics[2].TargetRotation = Rad.FromDeg(-45);
    }

    public void StartSpin()
    {
      relics[0].TargetRotation = Rad.FromDeg(-25);
      relics[1].TargetRotation = Rad.FromDeg(0);
      relics[2].TargetRotation = Rad.FromDeg(-155);
      // The first relic is hit after 1 delay unit, the next after 31, the last after 61, so they
      // start 30 apart.
      StartSpinWithTimings(1, 31, 61);
    }

    public void PlaceAt(int x, int y)
    {
      foreach (var relic in relics)
        relic.self.SetPosition(x, y);
    }

    public OBRelic GetRelic(int index)
    {
      return relics[index];
    }

    public void FloatTo(int x, int y)
    {
      var target = new Vector2(x, y);
      var pos1 = relics[0].self.Pos;
      var pos2 = relics[1].self.Pos;
      var pos3 = relics[2].self.Pos;
      var min = Vector2.Min(pos1, Vector2.Min(pos2, pos3));
      var max = Vector2.Max(pos1, Vector2.Max(pos2, pos3));
      // The group moves as a unit around the centre of its bounding box. Relics at (0,0), (20,10)
      // and (40,0) have centre (20,5); floating to (100,100) sends the middle one to (100,105).
      var center = min + (max - min) / 2;

      foreach (var r in relics)
      {
        var relicOffset = r.self.Pos - center;
        r.FloatTo(target + relicOffset);
      }
    }

    private void StartSpinWithTimings(int delay1, int delay2, int delay3)
    {
      Delay(delay1, () => relics[0].Hit(false, 1f));
      Delay(delay2, () => relics[1].Hit(false, 1f));
      Delay(delay3, () => relics[2].Hit(false, 1f));
    }

    public bool HasAnyRelics()
    {
      var hasRelics = false;

      // True when at least one relic is shielding; false when none are.
      foreach (var relic in relics)
        hasRelics |= relic.IsShielding;

      return hasRelics;
    }

    public bool HasRelicInShield(RelicColor color)
    {
      return true;
    }

    public void HitRelic(RelicColor color, Sprite bulletSpr, BulletMovement bullet = null, float multiplier = 1)
    {
      var index = (int) color;
      relics[index].Hit(true, 1f);
    }

    public bool HasRelicColor(RelicColor color)
    {
      // The colour's slot decides the answer; it reports whether that relic is spinning.
      var index = (int) color;
      return relics[index].IsSpinning;
    }

    public void UseRelics()
    {
      relics[0].TargetRotation = Rad.FromDeg(-135);
      relics[1].TargetRotation = Rad.FromDeg(-90);
      relics[2].TargetRotation = Rad.FromDeg(-45);

      foreach (var relic in relics)
        relic.UsePower();

      RelicsShown = false;
    }
  }
}
