/*
 * Runs a timed elevator escape. After StartSequence, Update advances a tick clock and moves
 * through the Progress stages as the clock reaches each stage's tick constant. Each frame the
 * boulder spawner and the nested audio helper receive the current tick. The last stage schedules a
 * loading screen that moves the player to another map. LoadAdditionalContent must run before the
 * first active Update, because the start stage sets the camera manager it looks up.
 */
namespace Owlboy.GameMovements.EnemyMovements {
using System;
using System.Collections.Generic;
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Screens;

public class D3Elevator : LevelInfo {
	/// <summary>
	/// Ticks per second. The event times below are frame counts, so Crescendo is 2*60*60 = 7200.
	/// </summary>
	public const int Second = 60;

	// Events [ticks]:
	public const int Start = 0;
	public const int Mystery = 10*Second;
	public const int SecondMystery = 28*Second;
	public const int FirstVerse = 40*Second;
	public const int FirstVerseOver = 60*Second;
	public const int CrescendoBuildup = 90*Second;
	public const int Crescendo = 2*60*Second;
	public const int CrescendoOver = 160*Second;

	public readonly NonCullingSpriteList ParticleLayer;

	private readonly D3Elevator.D3ElevAudio audio;
	private readonly D3ElevatorTowerCollapse towercollapse;
	private readonly D3ElevBoulderSpawner spawner;
	private readonly MusicPlayer musicPlayer;
	public uint ticks;
	private int shakeTimer;
	private D3Elevator.Progress progress;
	private D3ElevatorCamManager camManager;

	public bool musicPlayerStarted;

	public D3Elevator(Level level, TextureSprite self) : base(level, self) {
		this.ParticleLayer = (NonCullingSpriteList)level.layerDictionary["frontLayer"];
		this.spawner = new D3ElevBoulderSpawner(level, self);
		this.audio = new D3Elevator.D3ElevAudio(level, self);
		this.towercollapse = new D3ElevatorTowerCollapse(level, self);
		this.musicPlayer = MainGameFrame.MusicPlayer;
		this.musicPlayer.PlaySong(this.CurrentLoadHandle, "musicDungeon3", 0.6f);
		// Update returns early until StartSequence sets active.
		this.active = false;

		level.heroMove.DeactivateHurtScreen = true;
		self.AddAnimators(this.spawner, this.towercollapse);
		level.AddToInteractors(this);

		this.progress = Progress.None;
	}

	public override void LoadAdditionalContent() {
		base.LoadAdditionalContent();
		this.camManager = this.level.Interactors.Is<D3ElevatorCamManager>();
	}

	public bool FireOnScreen {
		get;
		set;
	}

	public void StartSequence() {
		this.active = true;
	}

	public void StartRubble() {
		this.spawner.active = true;
	}

	public void FloatGeddy(int origX, int origY) {
		TextureSprite geddySprite = (TextureSprite)this.level.storedSprites["Mechanic"];
		D3GeddyFloat anim = new D3GeddyFloat(this.level, geddySprite, origX, origY);
		geddySprite.AddAnimator(anim);
	}

	public void FloatHero(int origX, int origY) {
		D3HeroFloat anim = new D3HeroFloat(this.level, this.level.hero, 46, 55);
		this.level.hero.AddAnimator(anim);
	}

	public bool ShortVersionCutscene {
		get;
		set;
	}

	public override void Update(Sprite parent) {
		base.Update(parent);
		if (!this.active)
			return;

		// Because this is an else-if chain, at most one stage change happens per frame.
		if (this.ReachedTime(Start, Progress.Started)) {
			GameInfo.WarningText = "THIS ENTIRE SEQUENCE IS A PLACEHOLDER. IT NEEDS ASSETS.";
			this.Delay(3*Second, this.RemoveWarningText);
			this.camManager.TargetSpeed = 7f;
			this.camManager.Accel = 0.02f;
			this.progress = Progress.Started;
		} else if (this.ReachedTime(CrescendoBuildup, Progress.WallsCracking)) {
			this.progress = Progress.WallsCracking;
		} else if (this.ReachedTime(Crescendo, Progress.TowerSplode)) {
			GameInfo.WarningText = "THE TOWER SHOULD EXPLODE HERE.";
			this.towercollapse.Explode();
			this.spawner.NoMoreBoulders();
			this.Delay(3*Second, this.RemoveWarningText);
			this.progress = Progress.TowerSplode;
		} else if (this.ReachedTime(CrescendoOver, Progress.Ended)) {
			GameInfo.WarningText = "NOW WE SHOULD BE LANDING, AND THEN PROCEEDING TO OWLBOY";
			this.Delay(100, this.CreateLoadingScreen);
			this.progress = Progress.Ended;
		}

		if (this.progress == Progress.WallsCracking) {
			// shakeTimer starts at 0, so the walls shake on the first WallsCracking frame. By then
			// ticks is past 5400, well over 20*Second, so each shake uses power 6 and the next
			// comes one second later.
			this.shakeTimer--;
			if(this.shakeTimer <= 0) {
				int power = this.ticks > 20*Second ? 6 : 3;
				this.towercollapse.ShakeWalls(power);
				this.shakeTimer = this.ticks > 20*Second ? Second : Second/2;
			}
		}

		// Both helpers receive the clock before it advances, so they see the same tick that the
		// stage checks used.
		this.spawner.UpdateAt(this.ticks);
		this.audio.UpdateAt(this.ticks);

		uint nextTicks = this.GetTicks();
		// Math.Max stops the clock from going backwards when the audio position reads earlier, so
		// past stages and exact-tick audio cues are not replayed.
		this.ticks = Math.Max(nextTicks, this.ticks);
	}

	private uint GetTicks() {
		// Once the music has started, every tenth level tick the clock is replaced by the audio
		// play position. If there is no position, OrElse returns the current ticks, so that frame
		// does not advance.
		if (this.musicPlayerStarted && this.level.ticks%10 == 0)
			return (uint)AudioManager.PlayPositionInTicks.OrElse((int)this.ticks);
		return this.ticks + 1;
	}

	private void RemoveWarningText() {
		GameInfo.WarningText = null;
	}

	/// <summary>
	/// Returns false if the stage is already current. If the clock has jumped past target while
	/// progress is still earlier, it returns true so the stage catches up. Otherwise it fires
	/// within one tick of target, for example at ticks 5399 for a target of 5400.
	/// </summary>
	private bool ReachedTime(int target, Progress wanted) {
		if (this.progress == wanted)
			return false;
		if(this.ticks > target && this.progress < wanted)
			return true;
		return target-1 <= this.ticks && this.ticks <= target+1;
	}

	private void CreateLoadingScreen() {
		LoadingScreen.Load(GameInfo.ScreenManager, GoToOwlboy, true);
	}

	private void GoToOwlboy(object o, System.EventArgs e) {
		LevelCreator.MoveToMap("OwlboyLibrary", this.level.CurrentPlayerInfo, null, null, null, null, false, null, Transitions.ColorFade, 1f, null, false);
	}

	class D3ElevAudio : SpriteAnimator {
		private readonly Dictionary<string, FadeableSound> sounds;

		public D3ElevAudio(Level level, TextureSprite self)
			: base(level, self) {
			this.sounds = new Dictionary<string, FadeableSound>();
			this.AddSound("sndLavaLoop");
		}

		public void UpdateAt(uint ticks) {
			foreach (FadeableSound f in this.sounds.Values)
				f.Update();

			// Only an exact match triggers a fade, so the lava loop fades in at tick 600 and out
			// at tick 7200.
			switch(ticks) {
				case D3Elevator.Mystery:
					this.sounds["sndLavaLoop"].FadeIn();
					return;
				case D3Elevator.Crescendo:
					this.sounds["sndLavaLoop"].FadeOut();
					return;
			}
		}

		/// <summary>
		/// Each name gets one entry; adding the same name again replaces the earlier sound.
		/// </summary>
		private void AddSound(string sndName, float minVol = -40, float maxVol = 10) {
			var sound = new FadeableSound(sndName, minVol, maxVol);
			this.sounds[sndName] = sound;
		}
	}

	private enum Progress {None, Started, WallsCracking, TowerSplode, Ended};
}
}
