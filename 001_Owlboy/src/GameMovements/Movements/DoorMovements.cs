/*
 * Door animators that send the hero to another map. BaseDoor registers the sprite in
 * level.allDoors. GoToMap records a DoorTarget, moves a carried gunner's saved position to the
 * destination, marks the hero as exiting and closes the screen. When the screen closes,
 * LoadNextMap shows a loading screen whose callback, LoadGameplayScreen, calls
 * LevelCreator.MoveToMap. Check doors, StandardCheckDoor and its subclasses, are listed in
 * doorListCheck and open through an event. Touch doors are listed in doorListTouch and pick a
 * spawn point from the hero's position. Subclasses change flags, music continuation, sounds or
 * whether opening is allowed.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.SavedGames;
using System;
using System.Collections.Generic;

namespace Owlboy.GameMovements.Movements
{
	/// <summary>
	/// Destination map, spawn coordinates and screen transition handed to GoToMap and read later by
	/// LoadGameplayScreen.
	/// </summary>
	internal struct DoorTarget
	{
		public string targetMapName;
		public int targetX;
		public int targetY;
		public Owlboy.ScreenManagement.Transitions transition;

		public DoorTarget(string targetMapName, int targetX, int targetY, Owlboy.ScreenManagement.Transitions transition)
		{
			this.targetMapName = targetMapName;
			this.targetX = targetX;
			this.targetY = targetY;
			this.transition = transition;
		}
	}

	internal abstract class BaseDoor : Owlboy.ScreenManagement.Animators.SpriteAnimator
	{
		readonly Owlboy.ScreenManagement.GameScreen currentScreen;
		/// <summary>
		/// Stays null until AddBlockedGunner first runs. A null list is treated as nothing blocked.
		/// </summary>
		List<string> blockedGunners;

		DoorTarget doorTarget;
		protected bool willContinueMusic;

		protected BaseDoor(Level level, TextureSprite self)
			: base(level, self)
		{
			currentScreen = level.MainGameFrame;

			level.allDoors.Add(self.spriteID, self);
		}

		public void AddBlockedGunner(string gunnerName)
		{
			if (blockedGunners == null) {
				blockedGunners = new List<string>();
			}
			blockedGunners.Add(gunnerName);
		}
		public void GoToMap(DoorTarget target)
		{
			doorTarget = target;

			Sprite carryingSprite = level.heroMove.CarryingSprite;
			if (level.heroMove.IsFlying && carryingSprite != null) {

				// Only when the hero is flying, carrying a sprite with saved gunner data, and that
				// sprite is not blocked, the record's map and coordinates are set to the
				// destination and written back under the same key.
				Option<GunnerData> gunnerDataOption = level.CurrentPlayerInfo.gunnerData.GetMaybe(carryingSprite.spriteID);
				if (gunnerDataOption.HasValue) {
					bool isGunnerNotBlocked = blockedGunners == null || !blockedGunners.Contains(carryingSprite.spriteID);
					if (isGunnerNotBlocked) {
						GunnerData gunnerData = gunnerDataOption.Value;
						gunnerData.mapName = target.targetMapName;
						gunnerData.x = target.targetX;
						gunnerData.y = target.targetY;
						level.CurrentPlayerInfo.gunnerData[carryingSprite.spriteID] = gunnerData;
					}
				}
			}

			// isExiting lets StandardCheckDoor.MoveToNewScreen ignore further requests once a
			// transition has started.
			level.heroMove.isExiting = true;
			currentScreen.transitionType = doorTarget.transition;
			currentScreen.ExitScreen();
			currentScreen.OnClose += LoadNextMap;
		}

		private void LoadNextMap()
		{
			Owlboy.ScreenManagement.LoadingScreen.Load(GameInfo.ScreenManager,
				LoadGameplayScreen,
				true,
				false,
				false,
				default(Color?),
				!level.heroMove.ContinueMusicOnDeath);
		}

		private void LoadGameplayScreen(object sender, EventArgs e)
		{
			string mapName = doorTarget.targetMapName;
			int x = doorTarget.targetX;
			int y = doorTarget.targetY;

			string newCarryingSpriteName = level.heroMove.CarryingSprite != null ? level.heroMove.CarryingSprite.spriteID : null;
			// A blocked gunner is dropped here, so the hero arrives without it even though it was
			// carried through the door.
			bool isGunnerBlocked = blockedGunners != null && blockedGunners.Contains(newCarryingSpriteName);
			if (isGunnerBlocked) {
				newCarryingSpriteName = null;
			}


			// This door's spriteID is passed as doorToSpawnAt. willContinueMusic is false unless a
			// subclass sets it.
			LevelCreator.MoveToMap(mapName, level.CurrentPlayerInfo, x: x, y: y, doorToSpawnAt: self.spriteID,
					flying: level.heroMove.IsFlying, carryingSprite: newCarryingSpriteName, continueMusic: willContinueMusic);
		}
	}

	internal class StandardCheckDoor : BaseDoor
	{
		readonly int targetX;
		readonly int targetY;
		readonly string targetMapName;
		readonly Owlboy.ScreenManagement.Transitions transition;
		protected bool stopAllSounds;
		/// <summary>
		/// Default event name. The Arguments constructor replaces it with "openevent" when that
		/// argument is given.
		/// </summary>
		private readonly string openDoorEvent = "enterStandardCheckDoor";
		private bool openedDoor;

		public StandardCheckDoor(Level level, TextureSprite self)
			: base(level, self)
		{
			// Map-editor constructor: the target comes from the sprite's alterable values, the
			// transition is always CircleFade, and no collision definition is set here.
			this.targetMapName = self.AlterableStrings["mapFileName"];
			this.targetX = self.AlterableValues["newX"];
			this.targetY = self.AlterableValues["newY"];
			this.transition = Owlboy.ScreenManagement.Transitions.CircleFade;
			active = false;
			this.AddEvent(openDoorEvent);
			level.doorListCheck.Add(self.spriteID, self);
		}
		public StandardCheckDoor(Level level, TextureSprite self, Arguments args)
			: base(level, self)
		{
			openDoorEvent = args.GetMaybe<string>("openevent")
				.OrElse(openDoorEvent);

			this.targetMapName = args.Get<string>("map");
			this.targetX = args.Get<int>("x");
			this.targetY = args.Get<int>("y");
			Option<string> transitionOption = args.GetMaybe<string>("transition");
			if (transitionOption.HasValue) {
				// Enum.Parse throws if the text names no Transitions member.
				this.transition = (Owlboy.ScreenManagement.Transitions)Enum.Parse(typeof(Owlboy.ScreenManagement.Transitions), transitionOption.Value);
			}
			else {
				this.transition = Owlboy.ScreenManagement.Transitions.CircleFade;
			}
			active = false;

			this.AddEvent(openDoorEvent);

			// Turns the first defined rectangle from level coordinates into coordinates relative
			// to the sprite. For example, a rect at (500,300) on a sprite at (480,280) becomes
			// (20,20).
			Rectangle collisionDefinition = self.definedRectangles[0].WithOffset(-self.Pos);
			self.SetCollisionDefinition(collisionDefinition);

			self.AlterableValues["active"] = 1;
			level.doorListCheck.Add(self.spriteID, self);
		}

		public virtual void PlayOpenSound()
		{
			// Plays nothing unless stopAllSounds is true. OpenDoor sets it to false, and
			// DoorKeepMusic and DoorVellie override this method.
			if (stopAllSounds) {
				Owlboy.ScreenManagement.AudioManager.StopAllSounds();
				Owlboy.ScreenManagement.AudioManager.PlaySound("StandardCheckDoorOpen", "open1");
			}
		}

		public virtual void Open()
		{
			// The sprite is moved onto the main sprite layer before the opening event starts.
			self.Layer = level.spriteLayer;
			LevelCreator.StartEvent(level, openDoorEvent, self);
		}

		public void PlayOpenAnimation()
		{
			// openedDoor makes the linked IDoor animators open only once, however often this is
			// called.
			if (!openedDoor) {
				List<Sprite> linkedSprites = self.GetLinkedSprites();
				if (linkedSprites != null) {
					foreach (Sprite subSprite in linkedSprites) {
						Option<IDoor> doorAnimator = subSprite.TryGetAnimator<IDoor>();
						if (doorAnimator.HasValue) {
							doorAnimator.Value.OpenDoor();
						}
					}
				}
				openedDoor = true;
			}
		}

		public void MoveToNewScreen()
		{
			if (level.heroMove.isExiting) {
				return;
			}

			// Pins the camera target at its current position so it stops following the hero during
			// the exit.
			level.cam.setTarget(new CameraPoint((int)level.cam.x, (int)level.cam.y));

			// A mapFileName alterable string, if present, overrides the map chosen in the
			// constructor.
			GoToMap(new DoorTarget(self.AlterableStrings.GetMaybe("mapFileName").OrElse(targetMapName), targetX, targetY, transition));

			Owlboy.ScreenManagement.AudioManager.PlaySound("MapZoom", "mapZoom");
		}
	}

	internal class StandardCheckFlagSetterDoor : StandardCheckDoor
	{
		private string flagToSet;
		private int flagValueToSet;

		public StandardCheckFlagSetterDoor(Level level, TextureSprite self, Arguments args)
			: base(level, self, args)
		{
			flagToSet = args.GetMaybe<string>("flag").OrElse("");
			flagValueToSet = args.GetMaybe<int>("value").OrElse(-1);
		}

		public override void Open()
		{
			if (Utility.IsNotNull(flagToSet)) {
				// The flag is written before base.Open starts the event, so the event sees the new
				// value.
				level.Flags[flagToSet] = flagValueToSet;
			}
			base.Open();
		}
	}

	internal class StandardTouchDoor : BaseDoor
	{
		readonly int targetX;
		readonly int targetY;
		readonly int minX, maxX, minY, maxY;
		readonly string targetMapName;

		public StandardTouchDoor(Level level, TextureSprite self, Arguments args)
			: base(level, self)
		{
			this.targetMapName = args.Get<string>("map");
			this.targetX = args.Get<int>("x");
			this.targetY = args.Get<int>("y");
			// Each bound defaults to the fixed target, so a door given no range always spawns at
			// x,y.
			minX = args.GetMaybe<int>("minX").OrElse(this.targetX);
			maxX = args.GetMaybe<int>("maxX").OrElse(this.targetX);
			minY = args.GetMaybe<int>("minY").OrElse(this.targetY);
			maxY = args.GetMaybe<int>("maxY").OrElse(this.targetY);

			self.AlterableValues["active"] = 1;

			Rectangle collisionDefinition = self.definedRectangles[0].WithOffset(-self.Pos);
			self.SetCollisionDefinition(collisionDefinition);

			this.active = false;
			level.doorListTouch.Add(self.spriteID, self);
		}
		public StandardTouchDoor(Level level, TextureSprite self)
			: base(level, self)
		{
			this.targetMapName = self.AlterableStrings["mapFileName"];
			// The chained assignment gives min, max and target the same value, so Open takes the
			// fixed-target branch.
			this.minX = maxX = this.targetX = self.AlterableValues["newX"];
			this.minY = maxY = this.targetY = self.AlterableValues["newY"];
			this.active = false;
			level.doorListTouch.Add(self.spriteID, self);
		}

		public void Open()
		{
			int doorTargetX, doorTargetY;
			// A degenerate range uses the fixed target. Otherwise the hero's place across the
			// collision rectangle, clamped to 0..1, picks the same place in the range. For
			// example, Left 100, Right 300 and hero X 150 give ratio 0.25, and minX 0 with maxX
			// 400 gives 100.
			if (maxX == minX && maxY == minY) {
				doorTargetX = targetX;
				doorTargetY = targetY;
			}
			else {
				Rectangle collision = self.collisionRect;

				float ratioX = Utility.Clamp((level.hero.X - collision.Left) / (float)(collision.Right - collision.Left), 0f, 1f);
				float ratioY = Utility.Clamp((level.hero.Y - collision.Top) / (float)(collision.Bottom - collision.Top), 0f, 1f);

				doorTargetX = (int)(minX + (maxX - minX) * ratioX);
				doorTargetY = (int)(minY + (maxY - minY) * ratioY);
			}

			level.cam.setTarget(new CameraPoint((int)level.cam.x, (int)level.cam.y));
			GoToMap(new DoorTarget(self.AlterableStrings.GetMaybe("mapFileName").OrElse(targetMapName), doorTargetX, doorTargetY, Owlboy.ScreenManagement.Transitions.CircleFade));
		}
	}

	internal class OpenDoor : StandardCheckFlagSetterDoor
	{
		public OpenDoor(Level level, TextureSprite self, Arguments args)
			: base(level, self, args)
		{
			// With stopAllSounds false, the inherited PlayOpenSound plays nothing.
			this.stopAllSounds = false;
		}
	}

	internal class DoorDungeonVellie : OpenDoor
	{
		private string pirateAttackEvent;

		public DoorDungeonVellie(Level level, TextureSprite self, Arguments args)
			: base(level, self, args)
		{
			this.pirateAttackEvent = "Vellie\\PirateAttack\\dontEnterDVellie";
			AddEvent(this.pirateAttackEvent);
		}

		public override void Open()
		{
			// While labProgress is exactly 2, the pirate-attack event (registered in the
			// constructor) plays instead and the door does not open.
			if (level.Flags["labProgress"] == 2) {
				StartEvent(this.pirateAttackEvent);
				return;
			}

			base.Open();
		}
	}

	internal class DoorDungeon3 : OpenDoor
	{
		private string openEvent;

		public DoorDungeon3(Level level, TextureSprite self, Arguments args)
			: base(level, self, args)
		{
		}

		/// <summary>
		/// Empty, so Open never starts the door event or sets the flag for this door.
		/// </summary>
		public override void Open()
		{
		}
	}
	internal class OpenDoorKeepMusic : OpenDoor
	{
		public OpenDoorKeepMusic(Level level, TextureSprite self, Arguments args)
			: base(level, self, args)
		{
			// Passed to MoveToMap so the current music carries into the next map.
			this.willContinueMusic = true;
		}

		public override void Open()
		{
			// Setting ContinueMusicOnDeath also makes LoadNextMap pass false as the loading
			// screen's last argument.
			level.heroMove.ContinueMusicOnDeath = true;
			base.Open();
		}
	}

	internal class DoorKeepMusic : StandardCheckDoor
	{
		public DoorKeepMusic(Level level, TextureSprite self, Arguments args)
			: base(level, self, args)
		{
			this.willContinueMusic = true;
		}

		public override void PlayOpenSound()
		{
			// Unlike the base method, this always plays the opening sound, whatever stopAllSounds
			// holds.
			level.heroMove.ContinueMusicOnDeath = true;
			Owlboy.ScreenManagement.AudioManager.PlaySound("StandardCheckDoorOpen", "open1");
		}
	}

	internal class DoorVellie : OpenDoor
	{
		public DoorVellie(Level level, TextureSprite self, Arguments args)
			: base(level, self, args)
		{
			// VellieProgress is checked here for willContinueMusic and again in Open for
			// ContinueMusicOnDeath, so both depend on the value at those two moments.
			if (level.Flags["VellieProgress"] >= 15) {
				this.willContinueMusic = true;
			}
		}

		public override void PlayOpenSound()
		{
			Owlboy.ScreenManagement.AudioManager.stopSound("wind1");
			Owlboy.ScreenManagement.AudioManager.PlaySound("DoorVellieOpen", "open1");
		}

		public override void Open()
		{
			if (level.Flags["VellieProgress"] >= 15) {
				level.heroMove.ContinueMusicOnDeath = true;
			}
			base.Open();

		}
	}

	internal class DoorWithEvent : OpenDoor
	{
		string openEvent;
		public DoorWithEvent(Level level, TextureSprite self, Arguments args)
			: base(level, self, args)
		{
			this.openEvent = args.Get<string>("event");
			this.AddEvent(this.openEvent);
		}

		/// <summary>
		/// Left empty so the base Update never runs for this door.
		/// </summary>
		public override void Update(Sprite parent)
		{
			//never uses update
		}

		public override void Open()
		{
			// Only the configured event runs. base.Open is skipped, so no flag is set and the
			// layer is not changed.
			StartEvent(openEvent);
		}
	}

	internal class TrapDoorTwigHouse : OpenDoor
	{
		bool hasOpened = false;
		public TrapDoorTwigHouse(Level level, TextureSprite self, Arguments args)
			: base(level, self, args)
		{
		}

		public override void LoadAdditionalContent()
		{
			// hasOpened is only set here at load. Until StratoShortcutOpened is set and the level
			// loads again, the trigger rectangle and collision sit far outside the map, and Open
			// does nothing.
			if (level.Flags["StratoShortcutOpened"] > 0) {
				hasOpened = true;
			}
			else {
				self.definedRectangles[0] = new Rectangle(-1000, -1000, 1, 1);
				self.SetCollisionDefinition(-10000, -10000, 1, 1);
			}
			base.LoadAdditionalContent();
		}

		public override void Open()
		{
			if (hasOpened) {
				base.Open();
			}
		}
	}
}
