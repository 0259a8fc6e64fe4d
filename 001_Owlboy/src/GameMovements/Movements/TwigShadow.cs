/*
 * Drives a scripted character that stays hidden until it jumps, leaving from bushes and landing at
 * scene positions. Each Update runs hero-triggered jumps from defined rectangles (skipped once the
 * "Vellie/webScene" flag is 1). It also counts down a random timer that shakes the current bush
 * while idle. It then moves either along a list of nodes by linear interpolation or through a
 * gravity-driven manual jump. Callers start motion with SetJumpPosition, Jump, JumpDownwards,
 * JumpSide, SetJumpNodes or TurnUp; a landing either hides the sprite or, after JumpDownwards,
 * advances the numbered sequence held in currentJump.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements;

public class TwigShadow : SpriteAnimator
{
	private int bushCooldown;

	private TwigBush currentBush;

	private float jumpTopY;

	private float jumpFactor;

	private Vector2 origJumpPos;

	private Vector2 pos;

	private Vector2 targetJumpPos;

	private bool jumping;

	private float upFactor;

	private float downFactor;

	private float jumpSpeedX;

	private Gravity grav;

	private bool slowDownJumpX;

	/// <summary>
	/// -1 means no limit is set. Otherwise collisions stay ignored, and the landing check is
	/// skipped, until Y passes this value.
	/// </summary>
	private int lowestY = -1;

	private int currentJump;

	/// <summary>
	/// Fractional position along jumpNodes; maxNode of -1 means no node path is active.
	/// </summary>
	private float currentNode;

	private int maxNode;

	private List<Vector2> jumpNodes;

	/// <summary>
	/// True hides the sprite when it lands. JumpDownwards clears it so that landings run the
	/// currentJump sequence instead.
	/// </summary>
	private bool dissapearOnLand;

	private bool alreadyJumped;

	public TwigShadow(Level level, TextureSprite self)
		: base(level, self)
	{
		alreadyJumped = (level.Flags.ContainsKey("Vellie/webScene") && level.Flags["Vellie/webScene"] == 1);
		self.AddTextures(level, "Characters\\TwigShadow\\", "jumpStart_strip2", "jumpUp_strip2", "jumpDown_strip3", "land_strip2");
		self.CreateAnimations(level, 5, active: true);
		self.DefineAnimation(1, -1, 0, 0.12f, -1, "idle");
		self.DefineAnimation(2, 0, 0, 0.08f, -1, "jumpStart");
		self.DefineAnimation(2, -1, 0, 0.12f, -1, "jumpUp");
		self.DefineAnimation(3, -1, 1, 0.12f, -1, "jumpDown");
		self.DefineAnimation(2, 0, 0, 0.08f, -1, "land");
		// The delay between idle bush shakes is 180 frames plus a random extra.
		bushCooldown = 180 + Utility.Randomize(60);
		self.Visible = false;
		pos = self.Pos;
		self.SetCollisionDefinition(-25, -50, 50, 50);
		grav = MovementCreator.CreateGravityMovement(level, self, 0);
		grav.FloatingPointPrecision = true;
		self.AddAnimator(grav);
		self.UpdateOffscreen = true;
		jumpNodes = new List<Vector2>();
		maxNode = -1;
		dissapearOnLand = true;
	}

	public override void LoadAdditionalContent()
	{
		currentBush = level.npcList["bush1"].GetAnimator<TwigBush>();
		base.LoadAdditionalContent();
	}

	/// <summary>
	/// Launches toward (x, y). The x distance, the absolute y distance and the 0.4 gravity pull go
	/// into Geometry.ThrowTowards, whose result supplies the horizontal speed and the starting
	/// gravity force. UpdateManualJump turns collisions back on and slows the sprite once it nears
	/// x.
	/// </summary>
	public void SetJumpPosition(int x, int y, int topY, float upFactor, float downFactor)
	{
		jumping = true;
		targetJumpPos = new Vector2(x, y);
		pos = self.Position.AsVector2();
		self.Visible = true;
		slowDownJumpX = false;
		int distanceX = x - self.X;
		int distanceY = y - self.Y;
		grav.MaxPull = (grav.PullDelay = 0.4f);
		Vector2 vector = Geometry.ThrowTowards(distanceX, Math.Abs(distanceY), grav.MaxPull, -14f);
		jumpSpeedX = vector.X;
		grav.force = vector.Y;
		self.Animator.setAnimation("jumpUp");
		jumping = true;
		AudioManager.PlaySound("TwigShadowJump", "sndOtusJump");
		// Leaving a bush gives it one strong shake (4, with leaves) and detaches it, which stops
		// the idle shakes.
		if (currentBush != null)
		{
			currentBush.Shake(4);
			currentBush = null;
		}
	}

	public void SetJumpNodes(params int[] nodes)
	{
		currentNode = 0f;
		// Values must come in x, y pairs, so (459, 2908, 452, 2894) gives two nodes and maxNode 2.
		// New nodes are appended; UpdateNodeJump clears the list when the path ends.
		for (int i = 0; i < nodes.Length; i += 2)
		{
			Vector2 item = new Vector2(nodes[i], nodes[i + 1]);
			jumpNodes.Add(item);
		}
		maxNode = jumpNodes.Count;
	}

	public void JumpFromMandolynsHouse()
	{
		// Sixteen nodes. At 0.1 node per update the path ends once currentNode reaches 15, about
		// 150 updates.
		SetJumpNodes(459, 2908, 452, 2894, 432, 2880, 410, 2880, 399, 2892, 393, 2909, 388, 2935, 385, 2971, 384, 3001, 383, 3049, 383, 3110, 383, 3176, 383, 3227, 384, 3270, 383, 3313, 382, 3337);
	}

	/// <summary>
	/// Also sets active, so it can revive a stopped shadow. Collisions stay off with no limit set
	/// here.
	/// </summary>
	public void Jump(float force, float xSpeed = 0f)
	{
		grav.force = force;
		self.Animator.setAnimation("jumpUp");
		jumping = true;
		AudioManager.PlaySound("TwigShadowJump", "sndOtusJump");
		grav.IgnoreCollisions = true;
		self.Visible = true;
		pos = self.Position.AsVector2();
		jumpSpeedX = xSpeed;
		active = true;
		if (currentBush != null)
		{
			currentBush.Shake(4);
			currentBush = null;
		}
	}

	/// <summary>
	/// Makes the landing advance the sequence in UpdateManualJump instead of hiding the sprite.
	/// Collisions stay off until Y passes lowestY, with a 0.3 gravity pull and falling capped at
	/// 16.
	/// </summary>
	public void JumpDownwards(float force, float xSpeed, int lowestY, int jumpId)
	{
		this.lowestY = lowestY;
		grav.force = force;
		jumping = true;
		AudioManager.PlaySound("TwigShadowJump", "sndOtusJump");
		grav.IgnoreCollisions = true;
		self.Visible = true;
		pos = self.Position.AsVector2();
		jumpSpeedX = xSpeed;
		if (currentBush != null)
		{
			currentBush.Shake(4);
			currentBush = null;
		}
		dissapearOnLand = false;
		currentJump = jumpId;
		grav.PullDelay = (grav.MaxPull = 0.3f);
		grav.MaxFallSpeed = 16f;
		self.Animator.setAnimation("jumpUp");
	}

	/// <summary>
	/// Leaves collisions, visibility and the bush as they are, so case 10 sets lowestY and
	/// IgnoreCollisions itself after calling this.
	/// </summary>
	public void JumpSide(float force, float xSpeed)
	{
		grav.force = force;
		self.Animator.setAnimation("jumpUp");
		jumping = true;
		pos = self.Position.AsVector2();
		jumpSpeedX = xSpeed;
	}

	public void SetCurrentBush(string bushName)
	{
		// "none" or "null" detach the bush; any other name must be a key in npcList.
		if (bushName != "none" && bushName != "null")
		{
			currentBush = level.npcList[bushName].GetAnimator<TwigBush>();
		}
		else
		{
			currentBush = null;
		}
	}

	public override void Update(Sprite parent)
	{
		if (!active)
		{
			return;
		}
		if (!alreadyJumped)
		{
			CheckDefinedRects();
		}
		if (currentBush != null && !jumping)
		{
			// Idle shakes use the default amount of 2, which skips the leaf burst.
			bushCooldown--;
			if (bushCooldown <= 0)
			{
				bushCooldown = 180 + Utility.Randomize(60);
				currentBush.Shake();
			}
		}
		// An active node path takes priority over manual jump physics.
		if (maxNode != -1)
		{
			UpdateNodeJump();
		}
		else
		{
			UpdateManualJump();
		}
		base.Update(parent);
	}

	public void UpdateNodeJump()
	{
		// For example, currentNode 3.4 puts the sprite 40% of the way from node 3 to node 4.
		currentNode += 0.1f;
		int nodeIndex = Utility.Floor(currentNode);
		if (nodeIndex < maxNode - 1)
		{
			Vector2 startPos = jumpNodes[nodeIndex];
			Vector2 nextNode = jumpNodes[nodeIndex + 1];
			float progress = currentNode - nodeIndex;
			pos = Tween.ByFunction(startPos, nextNode, progress, Tween.LinearTween);
			self.SetPosition(pos);
			return;
		}
		// At the end the last node is stored in pos and the landing animation plays. Clearing the
		// list and setting maxNode to -1 hands control back to UpdateManualJump.
		pos = jumpNodes[nodeIndex];
		self.Animator.setAnimation("land");
		jumpNodes.Clear();
		maxNode = -1;
	}

	public void UpdateManualJump()
	{
		pos.X += jumpSpeedX;
		self.X = (int)pos.X;
		if (slowDownJumpX)
		{
			jumpSpeedX = Utility.StepTowards(jumpSpeedX, 0.25f, 0f);
		}
		// The target counts as reached within |jumpSpeedX + 1| pixels of its x, so speed 6 gives 7
		// pixels. Collisions return, the speed eases to 0 by 0.25 per update, and targetJumpPos
		// becomes Vector2.Zero to mark the target as used.
		if (jumping && targetJumpPos != Vector2.Zero && Geometry.Distance(self.X, (int)targetJumpPos.X) < Utility.Abs(jumpSpeedX + 1f))
		{
			grav.IgnoreCollisions = false;
			slowDownJumpX = true;
			targetJumpPos = Vector2.Zero;
		}
		if (self.Animator.AnimationPlaying == "jumpUp" && grav.force > 0f)
		{
			self.Animator.setAnimation("jumpDown");
		}
		if (lowestY != -1)
		{
			if (self.Y > lowestY)
			{
				lowestY = -1;
				grav.IgnoreCollisions = false;
			}
		}
		else if (jumping && grav.force >= 0f && grav.CheckBottom(self))
		{
			jumping = false;
			jumpSpeedX = 0f;
			if (currentBush != null)
			{
				currentBush.Shake(4);
			}
			// The landing animation plays only in view, the sprite is hidden, and the idle-shake
			// timer restarts at 120 frames plus a random extra.
			if (dissapearOnLand)
			{
				if (self.IsInsideView(level))
				{
					self.Animator.setAnimation("land");
				}
				self.Visible = false;
				if (targetJumpPos != Vector2.Zero)
				{
					self.SetPosition(targetJumpPos);
				}
				bushCooldown = 120 + Utility.Randomize(60);
			}
			else
			{
				ReuseSprite dust = level.effects.CreateLandingDust(self.X, self.Y, self.Layer);
				// Landing from jump 10 plays a crush sound, shakes the camera and flashes white.
				// It then leaps sideways as jump 11, flipped, with collisions off until Y passes
				// 4020. The hero and the stored "Mechanic" sprite are eased 24 pixels apart and
				// set to "scared". Landing from jump 11 hides and stops the shadow; other ids only
				// make dust.
				switch (currentJump)
				{
				case 10:
				{
					AudioManager.PlaySound("TwigShadowSideJump", "crush");
					level.cam.SetShakeAmount(3f, 0.2f);
					level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.5f, 0.025f);
					currentJump = 11;
					JumpSide(-7f, -5f);
					lowestY = 4020;
					grav.IgnoreCollisions = true;
					self.IsFlipped = true;
					TextureSprite hero = level.hero;
					hero.AddAnimator(new TweenToPositionEaseOut(level, hero, new Vector2(hero.X - 24, hero.Y), 0.05f));
					level.heroMove.animator.setAnimation("scared");
					TextureSprite textureSprite = level.storedSprites["Mechanic"] as TextureSprite;
					textureSprite.AddAnimator(new TweenToPositionEaseOut(level, textureSprite, new Vector2(textureSprite.X + 24, textureSprite.Y), 0.05f));
					TextureSpriteAnimator animator = textureSprite.MustGetAnimator<TextureSpriteAnimator>();
					animator.setAnimation("scared");
					break;
				}
				case 11:
					self.Visible = false;
					active = false;
					break;
				}
			}
		}
		// Once jump 2 rises above y 4200, the shadow, its gravity and its updates stop. Setting
		// currentJump to 3 matches no case in CheckDefinedRects.
		if (self.Y < 4200 && currentJump == 2)
		{
			self.Visible = false;
			active = false;
			grav.active = false;
			currentJump = 3;
		}
	}

	public void CheckDefinedRects()
	{
		TextureSprite hero = level.hero;
		switch (currentJump)
		{
		// Step 0 fires when the hero enters rectangle 0, throwing the shadow toward (3300, 4529)
		// and making "bush2" the current bush. Step 1 also needs grav.collision[3] before it jumps
		// straight up with force -20.
		case 0:
			if (hero.collisionRect.Intersects(self.definedRectangles[0]))
			{
				self.IsFlipped = true;
				SetJumpPosition(3300, 4529, 4405, 12.0f / 1000f, 0.015f);
				SetCurrentBush("bush2");
				currentJump++;
			}
			break;
		case 1:
			if (grav.collision[3] && hero.collisionRect.Intersects(self.definedRectangles[1]))
			{
				self.IsFlipped = false;
				Jump(-20f);
				currentJump++;
			}
			break;
		}
	}

	/// <summary>
	/// pos is resynced from the sprite so that the next manual update does not snap back to an old
	/// position.
	/// </summary>
	public void TurnUp()
	{
		self.Visible = true;
		active = true;
		grav.active = true;
		grav.force = 0f;
		jumpSpeedX = 0f;
		pos = self.Position.AsVector2();
	}

	/// <summary>
	/// Moves along a tweened arc whose peak sits at jumpTopY, halfway between origJumpPos and
	/// targetJumpPos in x. jumpFactor runs from 0 to 1: the first half drives the rise with
	/// ease-out, the second half the fall with ease-in. For example, jumpFactor 0.75 is halfway
	/// down.
	/// </summary>
	public void UpdateJump()
	{
		if (jumpFactor < 1f)
		{
			Vector2 jumpPeak = new Vector2(targetJumpPos.X + (origJumpPos.X - targetJumpPos.X) / 2f, jumpTopY);
			if (jumpFactor <= 0.5f)
			{
				jumpFactor += upFactor;
				pos.X = Tween.ByFunction(origJumpPos.X, jumpPeak.X, jumpFactor * 2f, Tween.LinearTween);
				pos.Y = Tween.ByFunction(origJumpPos.Y, jumpPeak.Y, jumpFactor * 2f, Tween.EaseOutSine);
			}
			else
			{
				jumpFactor += downFactor;
				pos.X = Tween.ByFunction(jumpPeak.X, targetJumpPos.X, jumpFactor * 2f - 1f, Tween.LinearTween);
				pos.Y = Tween.ByFunction(jumpPeak.Y, targetJumpPos.Y, jumpFactor * 2f - 1f, Tween.EaseInSine);
				if (self.Animator.AnimationPlaying == "jumpUp")
				{
					self.Animator.setAnimation("jumpDown");
				}
				if (jumpFactor >= 1f)
				{
					self.Animator.setAnimation("land");
					jumping = false;
					self.Visible = false;
					bushCooldown = 120 + Utility.Randomize(60);
					if (currentBush != null)
					{
						currentBush.Shake();
					}
				}
			}
		}
		self.SetPosition(pos);
	}
}
