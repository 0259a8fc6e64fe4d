using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements {
  /// <summary>
  /// Manages everything about the escaping air area.
  /// </summary>
  public class EscapingAirArea : SpriteAnimator {
    /// <summary>
    /// Angle of the particles that goes out.
    /// </summary>
    float particleAngle;
    /// <summary>
    /// Delay between spawning an air particle.
    /// </summary>
    int particleTimer;
    /// <summary>
    /// Delay for fade out before the tiles start fading.
    /// </summary>
    int fadeOutTilesDelay;
    /// <summary>
    /// Delay for fade in before the tiles start fading.
    /// </summary>
    int fadeInTilesDelay;
    /// <summary>
    /// Determines if the hero is inside the area that gets affected by the air speed.
    /// </summary>
    bool isHeroInside;
    /// <summary>
    /// Particles movement.
    /// </summary>
    Pool<ReuseSprite> particlePool;
    /// <summary>
    /// The list of tiles that fades out when this area is in use.
    /// </summary>
    List<TextureSprite> tilesToFadeOut;
    /// <summary>
    /// The list of tiles that fades in when this area is in use.
    /// </summary>
    List<TextureSprite> tilesToFadeIn;
    /// <summary>
    /// Delay between spawning rocks.
    /// </summary>
    int rockSpawnDelay;
    /// <summary>
    /// A list of y-positions for the rocks that spawns.
    /// </summary>
    List<int> rockSpawnYList;
    /// <summary>
    /// Needed to prevent the same rock from spawning twice, when it was just used
    /// </summary>
    int rockSpawnYIndex;
    /// <summary>
    /// The sound effect that plays while windy.
    /// </summary>
    GameCue sndWind;
    /// <summary>
    /// Determines if the sound effect is playing.
    /// </summary>
    bool isPlayingWind;
    /// <summary>
    /// Volume of the sound effect.
    /// </summary>
    float windVol;
    /// <summary>
    /// Pitch of the wind sound effect.
    /// </summary>
    float windPitch;
    public EscapingAirArea(Level level, TextureSprite self, Arguments args) : base(level, self) {
      // args[0] is the particle angle in degrees. args[1] is "true" to start active.
      particleAngle = Utility.ToRadians(Parse.AsInt(args[0]));
      particleTimer = 30;
      particlePool = Pool.SharedSprites<EscapeAirParticleLite>("airParticleLite", level, 50, "white", 1, 1);
      active = args[1] == "true";

      tilesToFadeOut = new List<TextureSprite>();
      tilesToFadeIn = new List<TextureSprite>();
      fadeOutTilesDelay = 1;
      fadeInTilesDelay = 320;

      isHeroInside = false;
      rockSpawnDelay = 1;
      // A new rock never uses the same row twice in a row. This list needs at least two entries,
      // or the reroll loop never ends.
      rockSpawnYList =  new List<int> { 1665, 1720, 1770 };

      // Wind starts quiet at -64 and ramps to -16 while playing.
      windVol = -64F;
      windPitch = 0F;
    }
    /// <summary>
    /// Called only by the tile if it's visible
    /// </summary>
    /// <param name="tileToFade"></param>
    public void AddTileToFadeOut(TextureSprite tileToFade) {
      tilesToFadeOut.Add(tileToFade);
    }
    /// <summary>
    /// Called only by the tile if it's visible
    /// </summary>
    /// <param name="tileToFade"></param>
    public void AddTileToFadeIn(TextureSprite tileToFade) {
      tilesToFadeIn.Add(tileToFade);
    }
    /// <summary>
    /// Needed if freeze scene or dread escape.
    /// </summary>
    /// <param name="play"></param>
    public void SetWindSound(bool play) {
      isPlayingWind = play;
    }
    public override void Update(Sprite parent) {
      if(isPlayingWind) {
        if(sndWind == null) {
          sndWind = new GameCue("d3Wind");
          sndWind.Play();
          sndWind.SetVolume(windVol);
          sndWind.SetPitch(windPitch);
        }
        else {
          // Volume rises 0.25 per frame toward -16.
          windVol = Utility.StepTowards(windVol, 0.25F, -16F);
          var r = self.definedRectangles[2];
          // Pitch goes from 1 at the left edge of rectangle 2 down to 0 at its center.
          windPitch = 1F - Geometry.GetFactor(r.Left, r.Center.X, level.hero.X);
          sndWind.SetPitch(windPitch);
          if(windPitch > 0F) {
            // The camera only shakes once the pitch is above 0.5, rising to strength 6 at pitch 1.
            float factor = Geometry.GetFactor(0.5F, 1F, windPitch) * 6;
            level.cam.SetWildShake((int)factor, 0.5F, 3);
          }
          sndWind.SetVolume(windVol);
        }
        
      }
      else if(sndWind != null) {
        // When stopped, pitch falls 0.005 per frame and volume follows it from -16 down to -64.
        // The cue stops at pitch 0, which takes at most 200 frames.
        windPitch = Utility.StepTowards(windPitch, 0.005F, 0F);
        windVol = Tween.ByFunction(-64F, -16F, windPitch, Tween.LinearTween);
        sndWind.SetPitch(windPitch);
        sndWind.SetVolume(windVol);
        if(windPitch <= 0F) {
          sndWind.Stop();
          sndWind = null;
        }
      }
      if(active) {
        UpdateFadeOutTiles();
        UpdateFadeInTiles();
        Rectangle rect = self.definedRectangles[0];
        rockSpawnDelay--;
        // Rocks spawn every 60 to 89 frames, but only while the hero is in rectangle 2.
        if(rockSpawnDelay <= 0 && level.hero.CollidesWith(self.definedRectangles[2])) {
          rockSpawnDelay = 60 + Utility.Randomize(30);
          var rockSpawnIndex = Utility.Randomize(rockSpawnYList.Count);
          while(rockSpawnIndex == rockSpawnYIndex) {
            rockSpawnIndex = Utility.Randomize(rockSpawnYList.Count);
          }
          var rockY = rockSpawnYList[rockSpawnIndex];
          rockSpawnYIndex = rockSpawnIndex;
          Vector2 initPos = new Vector2(10450F, rockY);
          var rock = TextureSprite.CreateSprite(level, "Levels\\Dungeon3\\spr_BridgeRock_54x50", 54, 50, initPos, level.spriteLayer);
          rock.AddAnimator(new BridgeRockDangerous(level, rock, 3F));
          rock.SetOrigin(27, 25);
          // Drawn above everything else on the sprite layer.
          rock.zOrder = int.MaxValue;
        }
        particleTimer--;
        if(particleTimer <= 0) {
          particleTimer = 2;
          int index = 0;
          // Each particle comes from rectangle 0 or rectangle 3 with equal chance.
          if(Utility.Randomize(100) < 50) {
            index = 3;
          }
          Rectangle r = self.definedRectangles[index];
          // Clamps the spawn strip to the camera's horizontal span, but keeps it at least 128
          // pixels wide.
          int x1 = Math.Max(r.Left, level.cam.Left());
          int x2 = Math.Min(r.Right, level.cam.Right());
          int w = x2 - x1;
          if(w < 128) {
            w = 128;
          }

          Rectangle borderedRect = new Rectangle(x1, r.Y, w, r.Height);
          var p = particlePool.PlaceParticle(borderedRect, self.Layer);
          if (p.HasValue) {
            var particle = p.Value.MustGetAnimator<EscapeAirParticleLite>();
            particle.SetManager(this);
            // Particles move faster as the wind pitch rises, up to 16 more.
            float spd = 0.25F + Utility.Randomize(0.25F) + windPitch * 16F;
            particle.SetVelocity(spd, particleAngle);
          }
        }
        if(level.hero.Intersects(self.definedRectangles[1])) {
          isHeroInside = true;
          float speedMax = 2.5F;
          float target = 0.1F;
          int anim = level.heroMove.animator.CurrentAnimation;
          // Two hero animations change the push. Animation 73 gets a weaker push of 1 and
          // animation 81 a stronger push of 4; otherwise the push is 2.5.
          if(anim == 73) {
            speedMax = 1F;
            target = 0.05F;
          }
          else if(anim == 81) {
            speedMax = 4F;
            target = 0.25F;
          }
          level.heroMove.additionalHSpeed = Utility.StepTowards(level.heroMove.additionalHSpeed, target, speedMax);
        }
        else if(isHeroInside) {
          // After the hero leaves, the push decays by 0.05 per frame. isHeroInside only clears
          // once the push is back at 0.
          level.heroMove.additionalHSpeed = Utility.StepTowards(level.heroMove.additionalHSpeed, 0.05F, 0F);
          if(level.heroMove.additionalHSpeed <= 0F) {
            isHeroInside = false;
          }
        }
      }
      base.Update(parent);
    }
    void UpdateFadeOutTiles() {
      if(fadeOutTilesDelay > 0) {
        fadeOutTilesDelay--;
        return;
      }
      if(tilesToFadeOut.Count > 0) {
        // Only the first tile's alpha is checked, so every tile fades out together and is
        // destroyed together at 0.001 per frame, about 1000 frames from full.
        if(tilesToFadeOut[0].Alpha > 0F) {
          foreach(TextureSprite tile in tilesToFadeOut) {
            tile.Alpha -= 0.001F;
          }
        }
        else {
          foreach(TextureSprite tile in tilesToFadeOut) {
            tile.destroy();
          }
          tilesToFadeOut.Clear();
        }
      }
    }
    void UpdateFadeInTiles() {
      if(fadeInTilesDelay > 0) {
        fadeInTilesDelay--;
        return;
      }
      if(tilesToFadeIn.Count > 0) {
        // Starts after 320 frames and raises every tile by 0.002 per frame, decided by the first
        // tile's alpha.
        if(tilesToFadeIn[0].Alpha < 1F) {
          foreach(TextureSprite tile in tilesToFadeIn) {
            tile.Alpha += 0.002F;
          }
        }
        else {
          tilesToFadeIn.Clear();
        }
      }
    }
  }
}
