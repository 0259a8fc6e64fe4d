/*
 * Positions an invisible sprite that the camera follows through ICameraTarget, recomputed on every
 * active Update. UpdateFocus first scans the registered focus points. If the hero is inside any of
 * them, the sprite is pulled toward the winning point and the camera's LayerScale eases toward
 * that point's zoom. Otherwise the sprite is placed by the hero, dive or launched routine chosen
 * by FocusType. The hero routine applies a debug camera mode, a Status-specific routine, or the
 * normal look-ahead built from offsetX/offsetY. LoadAdditionalContent must run before dive focus
 * is used, because it fetches the dive animator.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class FocusPointHero : SpriteAnimator, ICameraTarget
	{
		public enum Status
		{
			Normal,
			FocusDownwards,
			JumpCam,
			BorderCam,
			FocusRect,
			PlatformSpin,
			D3StairsCam,
			FocusCenter
		}

		/// <summary>
		/// Only consulted when no focus point has the hero in range; set through SetFocusType or
		/// StartLaunchedFocus.
		/// </summary>
		public enum FocusType
		{
			NormalFocus,
			DiveFocus,
			LaunchedFocus
		}

		/// <summary>
		/// Extra height added to the 120 px kept above the hero in PlatformSpin mode.
		/// </summary>
		private int platformSpinOffset;
		/// <summary>
		/// Applied shift of the camera sprite from the hero's center, added in GetPosition(true);
		/// targetOffsetX/Y are the values these step toward.
		/// </summary>
		private int offsetX;
		private int offsetY;
		private int targetOffsetX;
		private int targetOffsetY;
		/// <summary>
		/// Hero X from the previous frame, used for per-frame movement. Dive and launched focus
		/// also refresh it, so returning to normal focus does not see one large jump.
		/// </summary>
		private int lastHeroX;
		/// <summary>
		/// Frames of continuous walking left before offsetX starts easing; standing still resets it
		/// to 10.
		/// </summary>
		private int walkCooldown;
		/// <summary>
		/// Free position for the debug Move mode. Normal mode copies the sprite position here each
		/// frame, so debug movement starts from the current spot.
		/// </summary>
		private Vector2 pos;
		/// <summary>
		/// Progress of the launched rise, from 0 to 1.
		/// </summary>
		private float launchedFactor;
		private Status status;
		private FocusType focusType;
		private Owlboy.GameMovements.PlayerMovements.HeroCannonDive heroDive;
		private List<PointOfFocus> focusPoints;
		private Dictionary<string, TextureSprite> SharedFocusSprites;
		/// <summary>
		/// Number of focus points that had the hero in range during the last UpdateFocus.
		/// </summary>
		private int activeFocusPoints;
		/// <summary>
		/// Scales the horizontal look-ahead produced by TurnLeft/TurnRight.
		/// </summary>
		private float maxOffsetXFactor = 1f;
		/// <summary>
		/// Camera X weight in border modes: set to 2 on a change of direction, then stepped 0.03
		/// per frame toward xWeightTarget (0.5), which takes 50 frames.
		/// </summary>
		private float xWeight;
		private float xWeightTarget;
		private bool isFacingRight;
		/// <summary>
		/// Window the hero can move inside without the border modes moving the sprite horizontally;
		/// it is dragged along when the hero crosses an edge.
		/// </summary>
		private Rectangle playerBorder;
		private float currentDiveAngle;
		private float targetDiveAngle;
		/// <summary>
		/// Frames before a held arrow key starts repeating in debug Move mode.
		/// </summary>
		private int debugDelay;

		public FocusPointHero(Level level, TextureSprite self) : base(level, self)
		{
			this.focusPoints = new List<PointOfFocus>();

			self.UpdateOffscreen = true;
			self.X = level.hero.X;
			self.Y = level.hero.Y;
			self.canTalk = false;
			self.Visible = false;
			this.lastHeroX = self.X;

			// Spans 48 px either side of hero.X and the 128 px above hero.Y.
			this.playerBorder = new Rectangle(level.hero.X - 48, level.hero.Y - 128, 96, 128);
			this.SharedFocusSprites = new Dictionary<string, TextureSprite>();

			this.status = Status.Normal;

			this.xWeight = 1f;
			this.xWeightTarget = 1f;

			this.maxOffsetXFactor = 1f;
		}

		public void SetFocusType(FocusType ft)
		{
			this.focusType = ft;
		}

		public override void LoadAdditionalContent()
		{
			this.heroDive = this.level.hero.MustGetAnimator<Owlboy.GameMovements.PlayerMovements.HeroCannonDive>();
			base.LoadAdditionalContent();
		}

		public void SetMaxOffsetFactorX(float oX)
		{
			this.maxOffsetXFactor = oX;
		}

		public FocusPointHero.Status GetStatus()
		{
			return this.status;
		}

		public void SetStatus(Status newStatus)
		{
			this.status = newStatus;
		}

		/// <summary>
		/// CameraOffsetX/Y call GetPosition(false). That returns the hero's center without offsets,
		/// but it also clamps this sprite into the current room as a side effect.
		/// </summary>
		public int CameraX => this.self.X;
		public int CameraY => this.self.Y;
		public int CameraOffsetX => this.GetPosition(false).X;
		public int CameraOffsetY => this.GetPosition(false).Y;
		public int CameraCenterX => this.self.CenterX;
		public int CameraCenterY => this.self.CenterY;

		public int ActiveFocusPoints => this.activeFocusPoints;

		[Obsolete]
		public void AddSharedFocusSprite(string spriteName, int insideRadius)
		{
			Sprite sprite = this.level.storedSprites[spriteName];
			// A stored sprite that is not a TextureSprite is added as null; Dictionary.Add throws
			// on a name already present.
			this.SharedFocusSprites.Add(spriteName, sprite as TextureSprite);
		}

		[Obsolete]
		public void AddSharedFocusTextureSprite(TextureSprite sprite)
		{
			if (GamedevUtility.Utility.IsNull(sprite.spriteID))
			{
				throw new ArgumentException("No spriteID");
			}
			this.SharedFocusSprites.Add(sprite.spriteID, sprite);
		}

		[Obsolete]
		public void RemoveSharedFocusSprite(string spriteName)
		{
			this.SharedFocusSprites.Remove(spriteName);
		}

		[Obsolete]
		public void RemoveSharedFocusTextureSprite(TextureSprite sprite)
		{
			if (GamedevUtility.Utility.IsNull(sprite.spriteID))
			{
				throw new ArgumentException("No spriteID");
			}
			this.SharedFocusSprites.Remove(sprite.spriteID);
		}

		/// <summary>
		/// Duplicates are allowed: the same sprite can be added twice. A zoom of -1 (or lower)
		/// means the point sets no zoom of its own. The returned object is live, so callers can
		/// later change isActive, factor or insideRect.
		/// </summary>
		public PointOfFocus AddFocusPoint(TextureSprite sprite, int insideRadius, float factor, int priority, bool isActive, float zoom)
		{
			if (GamedevUtility.Utility.IsNull(sprite.spriteID))
			{
				throw new ArgumentException("No spriteID");
			}

			PointOfFocus pointOfFocus = new PointOfFocus
			{
				sprite = sprite,
				insideRadius = insideRadius,
				factor = factor,
				priority = priority,
				isActive = isActive,
				zoom = zoom
			};
			this.focusPoints.Add(pointOfFocus);
			return pointOfFocus;
		}

		public PointOfFocus AddFocusPointByName(string spriteName, int insideRadius, float factor, int priority, bool isActive)
		{
			TextureSprite sprite = this.level.storedSprites[spriteName] as TextureSprite;
			return this.AddFocusPoint(sprite, insideRadius, factor, priority, isActive, -1f);
		}

		/// <summary>
		/// Removes only the first entry for the sprite. The break is required, because a List
		/// enumerator throws on its next step after the list is modified.
		/// </summary>
		public void RemoveFocusPoint(TextureSprite sprite)
		{
			foreach (PointOfFocus current in this.focusPoints)
			{
				if (current.sprite == sprite)
				{
					this.focusPoints.Remove(current);
					break;
				}
			}
		}

		/// <summary>
		/// Activates every point whose sprite has this ID, not just the first.
		/// </summary>
		public void ActivateFocusPoint(string name)
		{
			foreach (PointOfFocus current in this.focusPoints)
			{
				if (current.sprite.spriteID == name)
				{
					current.isActive = true;
				}
			}
		}

		public void RemoveFocusPointByName(string spriteName)
		{
			TextureSprite sprite = this.level.storedSprites[spriteName] as TextureSprite;
			this.RemoveFocusPoint(sprite);
		}

		public void RegainFocus()
		{
			this.level.cam.setTarget(this);
		}

		/// <summary>
		/// Look-ahead grows with speed: factor is 10 times the hero's X movement this frame. Facing
		/// left and moving 2 px left gives (-48 - 20) * 1 = -68; standing still gives -48.
		/// </summary>
		private void TurnLeft(int factor)
		{
			this.targetOffsetX = (int)((-48 + factor) * this.maxOffsetXFactor);
		}

		private void TurnRight(int factor)
		{
			this.targetOffsetX = (int)((48 + factor) * this.maxOffsetXFactor);
		}

		/// <summary>
		/// Mouse: peekX = mouseX * 2 - width / 2. With a 640-wide resolution, mouse X 160 gives 0,
		/// and mouse X 320 gives 320, which is clamped to 150 and halved to a 75 px offset. Room
		/// sight limits of -1 keep the default 150. Stick: full deflection reaches 150 plus half of
		/// the extra room limit. With sightXMax 250 that is 200, giving an offset of 100. Stick Y
		/// is negated because XNA reports up as positive.
		/// </summary>
		private void UseMouseView(CameraMovement cam)
		{
			Vector2 mousePos = Input.mousePos;
			float screenWidth = GameInfo.GameResolution.X;
			float screenHeight = GameInfo.GameResolution.Y;
			float peekX = mousePos.X * 2f - screenWidth / 2f;
			float peekY = mousePos.Y * 2f - screenHeight / 2f;
			int sightXMin = 150;
			int sightYMin = 150;
			int sightXMax = 150;
			int sightYMax = 150;
			if (cam.currentRoom.SightXMin != -1)
			{
				sightXMin = cam.currentRoom.SightXMin;
			}
			if (cam.currentRoom.SightYMin != -1)
			{
				sightYMin = cam.currentRoom.SightYMin;
			}
			if (cam.currentRoom.SightXMax != -1)
			{
				sightXMax = cam.currentRoom.SightXMax;
			}
			if (cam.currentRoom.SightYMax != -1)
			{
				sightYMax = cam.currentRoom.SightYMax;
			}

			var input = Input.State;
			if (Input.mouseControl == false)
			{
				peekX = input.RightThumbstick.X * (150f + (sightXMax - 150) / 2f);
				peekY = input.RightThumbstick.Y * -(150f + (sightYMax - 150) / 2f);
			}
			peekX = GamedevUtility.Utility.Clamp(peekX, -(float)sightXMin, sightXMax);
			peekY = GamedevUtility.Utility.Clamp(peekY, -(float)sightYMin, sightYMax);
			this.targetOffsetX = (int)(peekX / 2f);
			this.targetOffsetY = (int)(peekY / 2f);
		}

		/// <summary>
		/// Ceil for negative values and Floor for positive ones both round toward zero, giving a
		/// dead band of 80 px around Y 150. Mouse Y 100 gives ceil(-0.625) = 0, so there is no
		/// peek. Mouse Y 300 gives floor(1.875) = 1, so the peek is 64 px.
		/// </summary>
		private void UseMouseViewY(CameraMovement cam, Vector2 mousePos, int moveFactor)
		{
			float mouseOffsetY = mousePos.Y - 150f;
			int peekStep;
			if (mouseOffsetY < 0f)
			{
				peekStep = GamedevUtility.Utility.Ceil(mouseOffsetY / 80f);
			}
			else
			{
				peekStep = GamedevUtility.Utility.Floor(mouseOffsetY / 80f);
			}
			peekStep = GamedevUtility.Utility.Clamp(peekStep, -1, 1);
			this.targetOffsetY = 64 * peekStep;
		}

		private void UpdateFocus()
		{
			TextureSprite hero = this.level.hero;
			CameraMovement cam = this.level.cam;
			int focusMinX = hero.X;
			int focusMaxX = focusMinX;
			int focusMinY = hero.collisionRect.Center.Y;
			int focusMaxY = focusMinY;
			// Deleted points are collected here and removed after the loop, since removing inside
			// the foreach would break enumeration.
			List<PointOfFocus> list = new List<PointOfFocus>();
			TextureSprite textureSprite = null;
			// bestPriority starts at -1, so the first in-range point is always taken.
			float bestDistance = 10000000f;
			int bestPriority = -1;
			float bestFactor = -1f;
			float targetZoom = -1f;
			this.activeFocusPoints = 0;
			foreach (PointOfFocus current in this.focusPoints)
			{
				TextureSprite sprite = current.sprite;
				if (current.sprite.ShouldDelete())
				{
					list.Add(current);
				}
				else if (current.isActive)
				{
					int centerX = sprite.CenterX;
					int centerY = sprite.CenterY;
					float distance = GamedevUtility.Geometry.PointDistance(GamedevUtility.Utility.AsVector2(hero.Center), sprite.Pos);
					int priority = current.priority;
					Rectangle insideRect = current.insideRect;
										// A negative insideRadius never matches, which leaves only
										// the rectangle; an empty rectangle is skipped.
										if (distance < current.insideRadius || (!insideRect.IsEmpty && insideRect.Contains(hero.Center)))
					{
						this.activeFocusPoints++;
						if (centerX < focusMinX)
						{
							focusMinX = centerX;
						}
						if (centerX > focusMaxX)
						{
							focusMaxX = centerX;
						}
						if (centerY < focusMinY)
						{
							focusMinY = centerY;
						}
						if (centerY > focusMaxY)
						{
							focusMaxY = centerY;
						}
						// A later point replaces the current choice if its priority is equal or
						// higher, or if it is closer at any priority. With equal priorities, the
						// last in-range point in list order therefore wins.
						if (priority >= bestPriority || distance < bestDistance)
						{
							bestPriority = priority;
							bestDistance = distance;
							textureSprite = sprite;
							bestFactor = current.factor;
							targetZoom = current.zoom;
						}
					}
				}
			}
			foreach (PointOfFocus current in list)
			{
				this.RemoveFocusPoint(current.sprite);
			}
			if (this.activeFocusPoints > 0)
			{
				// The pull moves 100/factor of the way, i.e. factor percent. With hero X 100,
				// sprite X 300 and factor 50, the result is 100 + 200 / 2 = 200; factor 25 gives
				// 150. Y starts from the hero's CenterY but uses the sprite's Y rather than its
				// CenterY.
				float x = hero.X + (textureSprite.X - hero.X) / (100f / bestFactor);
				float y = hero.CenterY + (textureSprite.Y - hero.CenterY) / (100f / bestFactor);
				this.self.SetPosition((int)x, (int)y);
				if (targetZoom > -1f)
				{
					CameraMovement cam2 = this.level.cam;
					// During cutscenes the zoom may change only when the chosen sprite is the hero
					// camera's own sprite.
					bool mayChangeZoom = !this.level.CutsceneIsPlaying || textureSprite == this.level.focusPointHero.self;
					if (mayChangeZoom && cam2.LayerScale != targetZoom)
					{
						// Raising LayerScale uses a fixed 0.05 step. Lowering it steps 1/15 of the
						// remaining gap, clamped to 0.001..0.5. From 1 to 0.75 the first step is
						// about 0.0167, and steps shrink as the gap closes. The 0.001 floor lets
						// it arrive.
						if (cam2.LayerScale < targetZoom)
						{
							cam2.LayerScale = GamedevUtility.Utility.StepTowards(cam2.LayerScale, 0.05f, targetZoom);
						}
						else
						{
							float zoomStep = cam2.LayerScale - targetZoom;
							zoomStep /= 15f;
							zoomStep = GamedevUtility.Utility.Clamp(zoomStep, 0.001f, 0.5f);
							cam2.LayerScale = GamedevUtility.Utility.StepTowards(cam2.LayerScale, zoomStep, targetZoom);
						}
					}
				}
				else
				{
					CameraMovement cam3 = this.level.cam;
					// Without a point zoom the target is 1, or cam.maxZoom while flying or when
					// alwaysZoomOut is set; both directions use the 1/15 easing. Zoom is only
					// eased while a point is in range; the branch below leaves LayerScale as it
					// is.
					targetZoom = 1f;
					if (this.level.heroMove.m_isFlying || cam3.alwaysZoomOut)
					{
						targetZoom = cam3.maxZoom;
					}
					if (cam3.LayerScale != targetZoom)
					{
						if (cam3.LayerScale < targetZoom)
						{
							float zoomStep = targetZoom - cam3.LayerScale;
							zoomStep /= 15f;
							zoomStep = GamedevUtility.Utility.Clamp(zoomStep, 0.001f, 0.5f);
							cam3.LayerScale = GamedevUtility.Utility.StepTowards(cam3.LayerScale, zoomStep, targetZoom);
						}
						else
						{
							float zoomStep = cam3.LayerScale - targetZoom;
							zoomStep /= 15f;
							zoomStep = GamedevUtility.Utility.Clamp(zoomStep, 0.001f, 0.5f);
							cam3.LayerScale = GamedevUtility.Utility.StepTowards(cam3.LayerScale, zoomStep, targetZoom);
						}
					}
				}
			}
			else
			{
				// No point in range: FocusType picks the routine, and each case returns.
				switch (this.focusType)
				{
					case FocusType.NormalFocus:
						this.UpdateHeroFocus();
						return;
					case FocusType.DiveFocus:
						this.UpdateHeroDiveFocus();
						return;
					case FocusType.LaunchedFocus:
						this.UpdateHeroLaunchedFocus();
						return;
					default:
						return;
				}
			}
		}

		/// <summary>
		/// Debug camera settings run first: FollowOtus pins the sprite to the hero center plus
		/// adjustable offsets (16 px steps in X, 8 in Y). Move mode drives a free position. Any
		/// setting other than Normal returns before the normal logic.
		/// </summary>
		public void UpdateHeroFocus()
		{
			var input = Input.State;
			Owlboy.GameMovements.PlayerMovements.PlatformMovement heroMove = this.level.heroMove;
			TextureSprite hero = this.level.hero;
			CameraMovement cam = this.level.cam;
			if (DebugInfo.CamSetting == DebugInfo.CameraSetting.FollowOtus)
			{
				cam.lockY = true;
				cam.lockY = true;
				cam.setWeightX(0f);
				cam.setWeightY(0f);
				if (input.KeyPressed(Keys.Left))
				{
					DebugInfo.followCamOffsetX -= 16;
				}
				if (input.KeyPressed(Keys.Right))
				{
					DebugInfo.followCamOffsetX += 16;
				}
				if (input.KeyPressed(Keys.Up))
				{
					DebugInfo.followCamOffsetY -= 8;
				}
				if (input.KeyPressed(Keys.Down))
				{
					DebugInfo.followCamOffsetY += 8;
				}
				this.pos = this.self.Pos;
				this.self.SetPosition(this.level.hero.CenterX + DebugInfo.followCamOffsetX, this.level.hero.CenterY + DebugInfo.followCamOffsetY);
			}
			if (DebugInfo.CamSetting == DebugInfo.CameraSetting.Move)
			{
				cam.lockY = true;
				cam.lockY = true;
				cam.setWeightX(0f);
				cam.setWeightY(0f);
				// A press moves 4 px and starts a 15-frame delay; once it runs out, held keys move
				// 8 px per frame. camSpeedX/Y add a constant drift of a tenth of their value per
				// frame.
				if (input.KeyPressed(Keys.Space))
				{
					this.pos = this.level.hero.Pos;
				}
				if (input.KeyPressed(Keys.Up))
				{
					this.pos.Y -= 4f;
					this.debugDelay = 15;
				}
				if (input.KeyPressed(Keys.Down))
				{
					this.pos.Y += 4f;
					this.debugDelay = 15;
				}
				if (input.KeyPressed(Keys.Right))
				{
					this.pos.X += 4f;
					this.debugDelay = 15;
				}
				if (input.KeyPressed(Keys.Left))
				{
					this.pos.X -= 4f;
					this.debugDelay = 15;
				}
				if (this.debugDelay > 0)
				{
					this.debugDelay--;
				}
				else
				{
					if (input.KeyHeld(Keys.Up))
					{
						this.pos.Y -= 8f;
					}
					if (input.KeyHeld(Keys.Down))
					{
						this.pos.Y += 8f;
					}
					if (input.KeyHeld(Keys.Right))
					{
						this.pos.X += 8f;
					}
					if (input.KeyHeld(Keys.Left))
					{
						this.pos.X -= 8f;
					}
				}
				this.pos.X += DebugInfo.camSpeedX / 10f;
				this.pos.Y += DebugInfo.camSpeedY / 10f;
				this.self.SetPosition(this.pos);
			}
			if (DebugInfo.CamSetting != DebugInfo.CameraSetting.Normal)
			{
				return;
			}
			cam.lockY = false;
			// Computed before the Status switch so lastHeroX stays current in every status.
			int heroDeltaX = hero.X - this.lastHeroX;
			this.lastHeroX = hero.X;
			int factor = 10 * heroDeltaX;
			if (this.status != Status.Normal)
			{
				switch (this.status)
				{
					case Status.FocusDownwards:
						cam.setWeightY(1f);
						// Moves 1 px per frame toward 80, and offsetY follows at once, so the
						// lowering is gradual.
						this.targetOffsetY = GamedevUtility.Utility.StepTowards(this.targetOffsetY, 1, 80);
						this.offsetY = this.targetOffsetY;
						this.self.SetPosition(this.GetPosition(true));
						return;
					case Status.FocusCenter:
						cam.setWeightX(1f);
						cam.setWeightY(1f);
						this.targetOffsetX = 0;
						this.targetOffsetY = 0;
						this.offsetX = this.targetOffsetX;
						this.offsetY = this.targetOffsetY;
						this.self.SetPosition(this.GetPosition(true));
						return;
					case Status.JumpCam:
						this.UpdateJumpCam();
						return;
					case Status.BorderCam:
						this.UpdateBorderCam();
						return;
					case Status.PlatformSpin:
						this.UpdatePlatfromSpinCam();
						return;
					case Status.FocusRect:
						this.UpdateFocusRectCam();
						return;
					case Status.D3StairsCam:
						this.UpdateD3StairsCam();
						return;
					default:
						return;
				}
			}
			// The right stick counts only beyond 0.25 on either axis and only without mouse
			// control, so with the mouse, free look opens only while carrying.
			bool stickIsPushed = false;
			if (Input.mouseControl == false)
			{
				if (GamedevUtility.Utility.Abs(input.RightThumbstick.X) > 0.25f || GamedevUtility.Utility.Abs(input.RightThumbstick.Y) > 0.25f)
				{
					stickIsPushed = true;
				}
			}

			// Carrying any of these sprite IDs switches to free look, exactly as a pushed stick
			// does.
			bool isRescuePhase = false;
			if (heroMove.CarryingSprite != null)
			{
				isRescuePhase = heroMove.CarryingSprite.spriteID == "Mechanic";
				isRescuePhase |= heroMove.CarryingSprite.spriteID == "Alphonse";
				isRescuePhase |= heroMove.CarryingSprite.spriteID == "Spiderguy";
				isRescuePhase |= heroMove.CarryingSprite.spriteID == "SecondPrisoner";
			}

			if (isRescuePhase || stickIsPushed)
			{
				this.UseMouseView(cam);
				cam.lockY = false;
				cam.setWeightY(1f);
				// Free look sets offsetX directly instead of easing it.
				this.offsetX = this.targetOffsetX;
			}
			else
			{
				cam.lockY = false;
				if (hero.IsFlipped)
				{
					this.TurnLeft(factor);
				}
				else
				{
					this.TurnRight(factor);
				}
				// While flying, up/down moves the vertical target 1 px per frame toward -48 or 48,
				// and it holds when neither is pressed. On foot it returns to 0 at 4 px per frame,
				// except while the hero's current animation is 5, when it is held.
				if (heroMove.IsFlying)
				{
					if (input.Up)
					{
						this.targetOffsetY = GamedevUtility.Utility.StepTowards(this.targetOffsetY, 1, -48);
					}
					else if (input.Down)
					{
						this.targetOffsetY = GamedevUtility.Utility.StepTowards(this.targetOffsetY, 1, 48);
					}
				}
				else if (heroMove.animator.CurrentAnimation != 5)
				{
					this.targetOffsetY = GamedevUtility.Utility.StepTowards(this.targetOffsetY, 4, 0);
				}
				// During cutscenes the weights and offsetX are left alone, so the horizontal
				// look-ahead freezes.
				if (!this.level.CutsceneIsPlaying)
				{
					if (heroMove.active)
					{
						if (heroMove.IsFlying)
						{
							cam.setWeightY(1f);
						}
						else
						{
							cam.setWeightY(0.75f);
						}
					}
					// Standing still refills walkCooldown to 10 and eases offsetX 2 px per frame
					// at full X weight. While moving, the cooldown drops 1 per frame, so easing
					// resumes on the 10th moving frame. It then moves 3 px per frame when offsetX
					// is on the opposite side of its target (a turn), else 2, with the X weight
					// lowered to 0.4.
					if (GamedevUtility.Utility.Abs(heroDeltaX) <= 0)
					{
						this.walkCooldown = 10;
						cam.setWeightX(1f);
						this.offsetX = GamedevUtility.Utility.StepTowards(this.offsetX, 2, this.targetOffsetX);
					}
					else
					{
						this.walkCooldown = GamedevUtility.Utility.StepTowards(this.walkCooldown, 1, 0);
						if (this.walkCooldown <= 0)
						{
														if ((this.targetOffsetX > 0 && this.offsetX < 0) || (this.targetOffsetX < 0 && this.offsetX > 0))
							{
								this.offsetX = GamedevUtility.Utility.StepTowards(this.offsetX, 3, this.targetOffsetX);
								cam.setWeightX(0.4f);
							}
							else
							{
								this.offsetX = GamedevUtility.Utility.StepTowards(this.offsetX, 2, this.targetOffsetX);
								cam.setWeightX(0.4f);
							}
						}
					}
				}
			}
			// offsetY always snaps to its target; vertical smoothing comes only from how
			// targetOffsetY is stepped.
			this.offsetY = this.targetOffsetY;
			this.self.SetPosition(this.GetPosition(true));
			this.pos = this.self.Pos;
		}

		public void SetTargetOffsetY()
		{
		}

		/// <summary>
		/// The returned point is the hero center plus the offsets when withOffset is true, and it
		/// is not clamped. Separately, the sprite's current X/Y is clamped against the room inset
		/// 32 px and the hero's X/Y. With the hero well inside the inset room, both X bounds become
		/// hero.X and both Y bounds hero.Y.
		/// </summary>
		private Point GetPosition(bool withOffset = true)
		{
			CameraMovement cam = this.level.cam;
			TextureSprite hero = this.level.hero;
			int x;
			int y;
			if (!withOffset)
			{
				x = hero.CenterX;
				y = hero.CenterY;
			}
			else
			{
				x = hero.CenterX + this.offsetX;
				y = hero.CenterY + this.offsetY;
			}
			if (!cam.IgnoreRooms && DebugInfo.CamSetting != DebugInfo.CameraSetting.FollowOtus)
			{
				Room resizingRoom = this.level.cam.resizingRoom;
				int minX = resizingRoom.minX + 32;
				int maxX = resizingRoom.maxX - 32;
				int minY = resizingRoom.minY + 32;
				int maxY = resizingRoom.maxY - 32;
				minX = GamedevUtility.Utility.Max(minX, hero.X);
				maxX = GamedevUtility.Utility.Min(maxX, hero.X);
				minY = GamedevUtility.Utility.Max(minY, hero.Y);
				maxY = GamedevUtility.Utility.Min(maxY, hero.Y);
				this.self.X = GamedevUtility.Utility.Clamp(this.self.X, minX, maxX);
				this.self.Y = GamedevUtility.Utility.Clamp(this.self.Y, minY, maxY);
			}
			return new Point(x, y);
		}

		/// <summary>
		/// Places the sprite 250 px from the hero center along the dive's FlyAngle with both camera
		/// axes locked; it needs heroDive from LoadAdditionalContent.
		/// </summary>
		public void UpdateHeroDiveFocus()
		{
			TextureSprite hero = this.level.hero;
			this.lastHeroX = hero.X;
			this.level.cam.lockX = true;
			this.level.cam.lockY = true;
			Vector2 vector = GamedevUtility.Geometry.ToVector(250f, this.heroDive.FlyAngle);
			this.self.SetPosition(hero.CenterX + (int)vector.X, hero.CenterY + (int)vector.Y);
		}

		/// <summary>
		/// Resets progress so the rise starts at the hero; call this rather than only SetFocusType
		/// when launching.
		/// </summary>
		public void StartLaunchedFocus()
		{
			this.launchedFactor = 0f;
			this.focusType = FocusType.LaunchedFocus;
		}

		public void UpdateHeroLaunchedFocus()
		{
			TextureSprite hero = this.level.hero;
			this.lastHeroX = hero.X;
			// Lift eases from 0 to 240 px with EaseOutSine. Progress gains 0.004 per frame, so it
			// reaches full height after 250 frames, along the 270-degree direction.
			float lift = Tween.ByFunction(0f, 240f, this.launchedFactor, Tween.EaseOutSine);
			this.launchedFactor = GamedevUtility.Utility.StepTowards(this.launchedFactor, 0.004f, 1f);
			Vector2 vector = GamedevUtility.Geometry.ToVector(lift, GamedevUtility.Geometry.Rad(270f));
			this.self.SetPosition(hero.CenterX + (int)vector.X, hero.CenterY + (int)vector.Y);
		}

		private void UpdateBorderCam()
		{
			this.UpdateBorderCamX();
			this.self.Y = this.level.hero.CenterY + this.offsetY;
		}

		/// <summary>
		/// Crossing the left edge first caps offsetX at 64, so a reversal from a right lead starts
		/// from 64 rather than up to 128. It then steps 4 px toward -128 and drags the window so
		/// its left edge sits on the hero; the right side mirrors this. Example: facing right with
		/// window X 100..196, the hero moving to 200 puts the window at 104..200 and the sprite at
		/// 200 + offsetX. Inside the window the sprite's X is left unchanged.
		/// </summary>
		private void UpdateBorderCamX()
		{
			if (this.level.hero.X < this.playerBorder.Left)
			{
				if (this.offsetX > 64)
				{
					this.offsetX = 64;
				}
				this.offsetX = GamedevUtility.Utility.StepTowards(this.offsetX, 4, -128);
				this.playerBorder.X = this.level.hero.X;
				if (this.isFacingRight)
				{
					this.xWeight = 2f;
					this.xWeightTarget = 0.5f;
				}
				this.isFacingRight = false;
			}
			if (this.level.hero.X > this.playerBorder.Right)
			{
				if (this.offsetX < -64)
				{
					this.offsetX = -64;
				}
				this.offsetX = GamedevUtility.Utility.StepTowards(this.offsetX, 4, 128);
				this.playerBorder.X = this.level.hero.X - this.playerBorder.Width;
				if (!this.isFacingRight)
				{
					this.xWeight = 2f;
					this.xWeightTarget = 0.5f;
				}
				this.isFacingRight = true;
			}
			if (this.isFacingRight)
			{
				if (this.level.hero.X >= this.playerBorder.Right)
				{
					this.self.X = this.level.hero.X + this.offsetX;
				}
			}
			else if (this.level.hero.X <= this.playerBorder.Left)
			{
				this.self.X = this.level.hero.X + this.offsetX;
			}
			// Same room clamp as GetPosition, applied after this mode's own placement.
			if (!this.level.cam.IgnoreRooms && DebugInfo.CamSetting != DebugInfo.CameraSetting.FollowOtus)
			{
				Room resizingRoom = this.level.cam.resizingRoom;
				int minX = resizingRoom.minX + 32;
				int maxX = resizingRoom.maxX - 32;
				int minY = resizingRoom.minY + 32;
				int maxY = resizingRoom.maxY - 32;
				minX = GamedevUtility.Utility.Max(minX, this.level.hero.X);
				maxX = GamedevUtility.Utility.Min(maxX, this.level.hero.X);
				minY = GamedevUtility.Utility.Max(minY, this.level.hero.Y);
				maxY = GamedevUtility.Utility.Min(maxY, this.level.hero.Y);
				this.self.X = GamedevUtility.Utility.Clamp(this.self.X, minX, maxX);
				this.self.Y = GamedevUtility.Utility.Clamp(this.self.Y, minY, maxY);
			}
			// Eases the direction-change weight back toward its target.
			this.xWeight = GamedevUtility.Utility.StepTowards(this.xWeight, 0.03f, this.xWeightTarget);
			this.level.cam.setWeightX(this.xWeight);
		}

		/// <summary>
		/// Keeps the sprite no more than 120 px of Y above the hero. In the air it holds its height
		/// while the hero rises and follows once the hero drops. On the ground, a sprite above the
		/// hero snaps to 120 above it; one below the hero climbs 3 px per frame. Example: hero Y
		/// 500, sprite Y 520 steps to 517, and once it passes 500 it snaps to 380.
		/// </summary>
		private void UpdateJumpCam()
		{
			this.UpdateBorderCamX();
			int heightAboveHero = 120;
			if (this.level.heroMove.gravity.BottomCollision)
			{
				if (this.self.Y < this.level.hero.Y - heightAboveHero)
				{
					this.self.Y = this.level.hero.Y - heightAboveHero;
				}
				else
				{
					this.self.Y = GamedevUtility.Utility.StepTowards(this.self.Y, 3, this.level.hero.Y - heightAboveHero);
					if (this.self.Y < this.level.hero.Y)
					{
						this.self.Y = this.level.hero.Y - heightAboveHero;
					}
				}
			}
			else if (this.self.Y < this.level.hero.Y - heightAboveHero)
			{
				this.self.Y = this.level.hero.Y - heightAboveHero;
			}
			// Same room clamp as GetPosition.
			if (!this.level.cam.IgnoreRooms && DebugInfo.CamSetting != DebugInfo.CameraSetting.FollowOtus)
			{
				Room resizingRoom = this.level.cam.resizingRoom;
				int minX = resizingRoom.minX + 32;
				int maxX = resizingRoom.maxX - 32;
				int minY = resizingRoom.minY + 32;
				int maxY = resizingRoom.maxY - 32;
				minX = GamedevUtility.Utility.Max(minX, this.level.hero.X);
				maxX = GamedevUtility.Utility.Min(maxX, this.level.hero.X);
				minY = GamedevUtility.Utility.Max(minY, this.level.hero.Y);
				maxY = GamedevUtility.Utility.Min(maxY, this.level.hero.Y);
				this.self.X = GamedevUtility.Utility.Clamp(this.self.X, minX, maxX);
				this.self.Y = GamedevUtility.Utility.Clamp(this.self.Y, minY, maxY);
			}
			this.level.cam.setWeightY(1f);
			this.targetOffsetY = 0;
			this.offsetY = 0;
		}

		private void UpdateFocusRectCam()
		{
		}

		public void SetPlatformSpinOffset(int newPlatformSpinOffset)
		{
			this.platformSpinOffset = newPlatformSpinOffset;
		}

		/// <summary>
		/// Like jump cam, but X is pinned to hero.X, the height adds platformSpinOffset, and the Y
		/// weight is 0.5.
		/// </summary>
		private void UpdatePlatfromSpinCam()
		{
			this.self.X = this.level.hero.X;
			int heightAboveHero = 120 + this.platformSpinOffset;
			if (this.level.heroMove.gravity.BottomCollision)
			{
				if (this.self.Y < this.level.hero.Y - heightAboveHero)
				{
					this.self.Y = this.level.hero.Y - heightAboveHero;
				}
				else
				{
					this.self.Y = GamedevUtility.Utility.StepTowards(this.self.Y, 3, this.level.hero.Y - heightAboveHero);
					if (this.self.Y < this.level.hero.Y)
					{
						this.self.Y = this.level.hero.Y - heightAboveHero;
					}
				}
			}
			else if (this.self.Y < this.level.hero.Y - heightAboveHero)
			{
				this.self.Y = this.level.hero.Y - heightAboveHero;
			}
			// Same room clamp as GetPosition.
			if (!this.level.cam.IgnoreRooms && DebugInfo.CamSetting != DebugInfo.CameraSetting.FollowOtus)
			{
				Room resizingRoom = this.level.cam.resizingRoom;
				int minX = resizingRoom.minX + 32;
				int maxX = resizingRoom.maxX - 32;
				int minY = resizingRoom.minY + 32;
				int maxY = resizingRoom.maxY - 32;
				minX = GamedevUtility.Utility.Max(minX, this.level.hero.X);
				maxX = GamedevUtility.Utility.Min(maxX, this.level.hero.X);
				minY = GamedevUtility.Utility.Max(minY, this.level.hero.Y);
				maxY = GamedevUtility.Utility.Min(maxY, this.level.hero.Y);
				this.self.X = GamedevUtility.Utility.Clamp(this.self.X, minX, maxX);
				this.self.Y = GamedevUtility.Utility.Clamp(this.self.Y, minY, maxY);
			}
			this.level.cam.setWeightY(0.5f);
			this.targetOffsetY = 0;
			this.offsetY = 0;
		}

		/// <summary>
		/// X follows the hero directly; Y is set 100 px above hero.Y only while grounded and keeps
		/// its last value in the air. Both weights are 0 and neither axis is locked.
		/// </summary>
		private void UpdateD3StairsCam()
		{
			CameraMovement cam = this.level.cam;
			TextureSprite hero = this.level.hero;
			Owlboy.GameMovements.PlayerMovements.PlatformMovement heroMove = this.level.heroMove;
			this.self.X = hero.X;
			if (heroMove.gravity.BottomCollision)
			{
				this.self.Y = hero.Y - 100;
			}
			cam.lockX = false;
			cam.lockY = false;
			cam.setWeightX(0f);
			cam.setWeightY(0f);
			// Same room clamp as GetPosition.
			if (!this.level.cam.IgnoreRooms && DebugInfo.CamSetting != DebugInfo.CameraSetting.FollowOtus)
			{
				Room resizingRoom = this.level.cam.resizingRoom;
				int minX = resizingRoom.minX + 32;
				int maxX = resizingRoom.maxX - 32;
				int minY = resizingRoom.minY + 32;
				int maxY = resizingRoom.maxY - 32;
				minX = GamedevUtility.Utility.Max(minX, hero.X);
				maxX = GamedevUtility.Utility.Min(maxX, hero.X);
				minY = GamedevUtility.Utility.Max(minY, hero.Y);
				maxY = GamedevUtility.Utility.Min(maxY, hero.Y);
				this.self.X = GamedevUtility.Utility.Clamp(this.self.X, minX, maxX);
				this.self.Y = GamedevUtility.Utility.Clamp(this.self.Y, minY, maxY);
			}
			this.targetOffsetY = 0;
			this.offsetY = 0;
		}

		/// <summary>
		/// The whole focus pipeline runs only while this animator is active.
		/// </summary>
		public override void Update(Sprite parent)
		{
			if (this.active)
			{
				this.UpdateFocus();
			}
		}
	}
}
