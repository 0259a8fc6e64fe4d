/*
 * Animates a spider NPC from its gravity state, mood and scripted calls. In the "DungeonVellie"
 * level the constructor moves the sprite according to saved game flags, and LoadAdditionalContent
 * looks up "Drum4", the object a thrown drum flies to. Each Update counts down a taunt, spawns the
 * drum at frame 2 of animation 17, plays landing effects, picks rising or falling animations while
 * airborne, and keeps spawned webs pinned above the sprite. The nested ThrownDrum arcs a drum
 * toward Drum4, then reveals Drum4 and destroys itself.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.SavedGames;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements
{
  public class SpiderAnimationController : AnimationController
  {
    private enum Mood
    {
      Normal,
      Worried,
    }

    private readonly TextureSpriteAnimator anims;
    private readonly List<TextureSprite> climbingWebs;
    private readonly Gravity gravity;
    /// <summary>
    /// Stays null unless the level has "Drum4"; ThrownDrum reads its position every update.
    /// </summary>
    private DestructableObjectMovement drumTarget;
    /// <summary>
    /// Set by CreateBox; Update only spawns a drum while this is null.
    /// </summary>
    private ThrownDrum drumMove;
    /// <summary>
    /// Update frames left before the laugh loop switches to its end animation.
    /// </summary>
    private int tauntDelay;
    private Mood mood;

        public SpiderAnimationController(SpriteHandler spriteHandler, TextureSprite self, TextureSpriteAnimator anims, Gravity gravity) : base(spriteHandler, self)
    {
      this.active = true;
      this.anims = anims;
      this.gravity = gravity;
      self.UpdateOffscreen = true;
      this.climbingWebs = new List<TextureSprite>();
      // Flags are checked in order and later matches override earlier ones; with both
      // scareOffTwig1 and openDoor1 set, Twig ends at (2992, 6170), and scareOffTwig2 moves it to
      // (0, 0).
      if (this.level.fileName == "DungeonVellie")
      {
        GameFlags gameFlags = this.level.CurrentPlayerInfo.gameFlags;
        if (self.spriteID == "Twig")
        {
          if (gameFlags.ContainsKey("DungeonVellie\\scareOffTwig1"))
            self.SetPosition(5480, 6500);
          if (gameFlags.ContainsKey("DungeonVellie\\openDoor1"))
            self.SetPosition(2992, 6170);
          if (gameFlags.ContainsKey("DungeonVellie\\scareOffTwig2"))
            self.SetPosition(0, 0);
        }
        if (self.spriteID == "Twig2" && gameFlags.ContainsKey("DungeonVellieDoor2OpenedOnce"))
          self.SetPosition(0, 0);
      }
    }

    public override void LoadAdditionalContent()
    {
      if (this.level.npcList.ContainsKey("Drum4"))
      {
        this.drumTarget = this.level.npcList["Drum4"].MustGetAnimator<DestructableObjectMovement>();
        // Drum4 stays hidden until the scareOffTwig1 flag is positive; ThrownDrum makes it visible
        // on impact.
        if (this.level.Flags["DungeonVellie\\scareOffTwig1"] <= 0)
          this.drumTarget.self.Visible = false;
      }
      base.LoadAdditionalContent();
    }

    public void SetMood(string newMood)
    {
      // Case-insensitive, and any other string leaves the mood unchanged.
      switch (newMood.ToLowerInvariant())
      {
        case "normal":
          this.mood = Mood.Normal;
          break;
        case "worried":
          this.mood = Mood.Worried;
          break;
      }
    }

    public void DestroyWebs()
    {
      foreach (Sprite climbingWeb in this.climbingWebs)
        climbingWeb.destroy();
      this.climbingWebs.Clear();
    }

    public void TrapInWeb(int x, int y, int x2, int y2) => MovementCreator.TrapSpriteInWeb(this.self, x, y, x2, y2);

    public void Taunt(bool forceOffscreen = false)
    {
      // Taunting is allowed only from animation indices 2, 0, 30, 13 or 17.
      bool canTaunt = this.anims.CurrentAnimation == 2 || this.anims.CurrentAnimation == 0 || this.anims.CurrentAnimation == 30 || this.anims.CurrentAnimation == 13 || this.anims.CurrentAnimation == 17;
      if (!canTaunt)
        return;
      // forceOffscreen skips the on-screen check that the other branch needs.
      if (forceOffscreen)
      {
        this.anims.setAnimation("laughLoop", false);
        this.tauntDelay = 60;
        AudioManager.PlaySound("SpiderAnimationControllerLaugh", "sndSpiderguyLaugh");
      }
      else
      {
        if (!this.self.IsInsideView(this.level))
          return;

        this.anims.setAnimation("laughLoop", false);
        this.tauntDelay = 60;
        AudioManager.PlaySound("SpiderAnimationControllerLaugh", "sndSpiderguyLaugh");
      }
    }

    public override void Update(Sprite parent)
    {
      base.Update(parent);
      if (!this.active)
        return;
      if (this.tauntDelay > 0)
      {
        // When the 60-frame laugh runs out, the end-of-laugh animation plays once.
        --this.tauntDelay;
        if (this.tauntDelay <= 0)
          this.anims.setAnimation("laughLoopEnd", false);
      }
      if (this.anims.CurrentAnimation == 17)
      {
        // Frame 2 of animation 17 spawns the drum, dust, camera shake and sound, only while no
        // drum exists.
        if (this.anims.CurrentFrame == 2 && this.drumMove == null)
        {
          this.CreateBox();
          this.level.effects.CreateLandingDust(this.self.X, this.self.Y - 70, this.self.Layer);
          this.level.cam.SetWildShake(6, 0.5f, 3);
          AudioManager.PlaySound("twigThrow", "click");
        }

        // At frame 6 the spider's gravity switches on and the drum moves into the level's sprite
        // layer.
        if (this.drumMove != null && this.anims.ChangedFrameTo(6))
        {
          this.gravity.active = true;
          this.drumMove.self.Layer = this.level.spriteLayer;
          this.drumMove.self.zOrder = int.MinValue;
        }
      }
      if (this.anims.CurrentAnimation == 8 && this.anims.ChangedFrameTo(3))
        AudioManager.PlaySound("TwigBag", "bag1");
      // Slot 3 of the gravity collisions acts as ground contact: landing from animation 1 or 2
      // returns to idle with dust and a sound when in view.
      if (this.gravity.collision[3])
      {
        int animation = this.anims.CurrentAnimation;
        if (animation == 1 || animation == 2)
        {
          if (this.level.fileName != "dungeon1")
          {
            this.anims.setAnimation(0, false);
            if (parent.IsInsideView(this.level))
            {
              this.CreateLandingDust(parent.X, parent.Y - 8, 0.0f);
              AudioManager.PlaySound("SpiderAnimationControllerLand", "sndOtusLand");
            }
          }
          else
          {
            // In "dungeon1" the landing instead loops animation 7 starting from frame 5.
            this.anims.setAnimation(7, true);
            this.anims.CurrentFrame = 5;
          }
        }
      }
      // Rising (negative force) while airborne plays animation 1 or dejectedUp; any other airborne
      // state plays 2 or dejectedDown.
      if (!this.gravity.collision[3] && (double) this.gravity.force < 0.0 && this.gravity.active)
      {
        if (this.mood == Mood.Worried)
          this.anims.setAnimation("dejectedUp", false);
        else
          this.anims.setAnimation(1, false);
      }
      else if (!this.gravity.collision[3] && this.gravity.active)
      {
        if (this.mood == Mood.Worried)
          this.anims.setAnimation("dejectedDown", false);
        else
          this.anims.setAnimation(2, false);
      }
      // When animation 8 finishes, a fading web sprite is spawned and tracked so it can follow the
      // spider and be destroyed later.
      if (this.anims.animationJustFinished && this.anims.CurrentAnimation == 8)
      {
        TextureSprite self = new TextureSprite(this._spriteHandler, 63, 179, "spiderweb");
        self.SpriteRenderer.loadTexture();
        TextureSpriteAnimator anim = AnimationCreator.CreateOneAnimation(this.level.sprites, self, 12, 0, 0, 0.05f);
        self.AddAnimator(anim);
        FadeInSprite fadeInSprite = new FadeInSprite(this._spriteHandler, 0.1f, self);
        self.AddAnimator(fadeInSprite);
        self.X = parent.X - 40;
        self.Y = parent.Y - 258;
        self.AddToLayer(this.level.spriteLayer);
        this.climbingWebs.Add(self);
      }
      // Animation 4 chains into 5 once it completes.
      if (this.anims.CurrentAnimation == 4 && this.anims.AnimationFinished)
        this.anims.setAnimation(5, false);
      foreach (Sprite climbingWeb in this.climbingWebs)
      {
        climbingWeb.X = parent.X - 40;
        climbingWeb.Y = parent.Y - 258;
      }
    }

    public void ThrowBoulder()
    {
      // The boulder starts 64 pixels above the spider and is registered as both an NPC and an
      // enemy.
      TextureSprite textureSprite = TextureSprite.CreateSprite(this.level, "levels\\dungeon2\\boulderRolling_81x83", 81, 83, this.self.X, this.self.Y - 64, this.self.Layer);
      textureSprite.UpdateOffscreen = true;
      BoulderRollingMovement boulderMovement = new BoulderRollingMovement(this.level, textureSprite, null);
      boulderMovement.SetVelocityInstant(2);
      textureSprite.AddAnimator(boulderMovement);
      textureSprite.AddAnimator(new FocusPointMovement(this._spriteHandler, textureSprite, 800, false, 35));
      textureSprite.spriteID = "TwigBoulder";
      this.level.AddToNpcList(textureSprite);
      this.level.AddToEnemyList(textureSprite);
    }

    public void CreateBox()
    {
      TextureSprite self = TextureSprite.CreateSprite(this.level, "destructables\\spr_drum1_36x36", 36, 36, this.self.X, this.self.Y - 70);
      self.spriteID = "Twig's Companion Box";
      // The drum is set 10 above int.MinValue and the spider to int.MinValue, so the two have a
      // fixed zOrder relative to each other.
      self.zOrder = int.MinValue + 10;
      this.drumMove = new ThrownDrum(this.level, self, this.drumTarget);
      this.drumMove.AddTo(self);
      this.self.zOrder = int.MinValue;
    }

    public void CreateLandingDust(int x, int y, float rotation)
    {
      TextureSprite textureSprite = new TextureSprite(this._spriteHandler, "sprLandingDust_79x50_strip8", 79, 50);
      textureSprite.SpriteRenderer.loadTexture();
      textureSprite.setOriginBottom();
      this.level.spriteLayer.AddSprite( textureSprite);
      textureSprite.X = x;
      textureSprite.Y = y;
      // Rotation is given in degrees and converted with Geometry.Rad.
      textureSprite.angle = Geometry.Rad(rotation);
      TextureSpriteAnimator textureSpriteAnimator = new TextureSpriteAnimator(this._spriteHandler, 1);
      textureSpriteAnimator.setAnimationDetails(0, 8, 0, 0, 0.12f, -1, "");
      textureSpriteAnimator.active = true;
      textureSpriteAnimator.setAnimation(0, true);
      textureSprite.AddAnimator( textureSpriteAnimator);
      float alphaSpeed = 0.015f;
      // The dust plays 8 frames while its alpha falls 0.015 per update until it is destroyed.
      FadeOutAndDestroy fadeOutAndDestroy = new FadeOutAndDestroy(this._spriteHandler, alphaSpeed,  textureSprite);
      textureSprite.AddAnimator( fadeOutAndDestroy);
    }

    /// <summary>
    /// Flies a drum from its spawn point to the Drum4 object in a spinning arc, then hands off to
    /// Drum4.
    /// </summary>
    private class ThrownDrum:SpriteAnimator
        {
            private float throwFactor;
            private float grav;
            private Vector2 origPos;
            private Vector2 pos;
            private readonly DestructableObjectMovement drumTarget;

    public ThrownDrum(Level level, TextureSprite self, DestructableObjectMovement drumTarget) : base(level, self)
      {
        self.setOriginMiddle();
        this.origPos = self.Pos;
        this.pos = self.Pos;
        this.throwFactor = 0.0f;
        this.drumTarget = drumTarget;
        this.grav = -6f;
      }

    public override void Update(Sprite parent)
      {
        // Climbs 0.015 per update to 1, about 67 updates, during which the drum makes one full
        // turn.
        this.throwFactor = Utility.StepTowards(this.throwFactor, 0.015f, 1f);
        this.self.angle = this.throwFactor * Geometry.Rad(360f);
        this.pos.X = Tween.ByFunction(this.origPos.X, this.drumTarget.self.X, this.throwFactor, Tween.EaseOutSine);
        // Vertical speed starts at -6 (upward) and grows 0.2 per update up to 12, so the drum
        // peaks after about 30 updates.
        if ( this.grav < 12.0)
          this.grav += 0.2f;
        this.pos.Y += this.grav;
        this.self.SetPosition(this.pos);
        // On reaching 24 pixels above Drum4, the target is shown, gets its collision and obstacle
        // shapes, and the thrown drum is destroyed.
        if ( this.pos.Y > this.drumTarget.self.Y - 24.0)
        {
          this.drumTarget.RotateSpeed = 1f;
          this.drumTarget.RotateSpeed = 0.0f;
          this.drumTarget.self.Visible = true;
          this.drumTarget.self.SetCollisionDefinition(-5, -20, 10, 20);
          this.drumTarget.self.SetObstacleRect(-7, -30, 14, 30);
          this.drumTarget.grav.RecalculateDetectors(this.drumTarget.self);
          this.self.destroy();
        }
        base.Update(parent);
      }
    }
  }
}
