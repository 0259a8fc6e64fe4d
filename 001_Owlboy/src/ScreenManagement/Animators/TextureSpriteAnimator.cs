/*
 * Drives frame-by-frame sprite-sheet animation for a TextureSprite. By default each animation
 * index is a sheet row and each frame a column, unless an advanced animation supplies explicit row
 * and column cells. Animations are configured into animDetails and reached by number or by name
 * through three lookups: plain names, named freeze frames and advanced animations. setAnimation
 * and the Play methods select one and reset frame, loop count and timer. Update then advances
 * frames once enough time has elapsed, handles looping, finish actions and jump-to chains, and
 * finally repositions the renderer's source rectangle. Per-step signals such as LastFrame,
 * justLooped and animationJustFinished are reset at the start of each active Update, so callers
 * must read them between updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Action = Owlboy.GameMovements.EnemyMovements.Action;

namespace Owlboy.ScreenManagement.Animators
{
	[System.Diagnostics.DebuggerDisplay("TextureSpriteAnimator: {currentAnim}, {active}")]
	public class TextureSpriteAnimator : SpriteAnimator
	{
		/// <summary>
		/// Names an (animation, frame) pair, used for named freeze frames and automatic
		/// transitions.
		/// </summary>
		protected struct AnimationFrame
		{
			public int anim;

			public int frame;

			public AnimationFrame(int anim, int frame)
			{
				this.anim = anim;
				this.frame = frame;
			}
		}

		/// <summary>
		/// Holds the explicit cell list for an advanced animation, plus the animDetails index whose
		/// timing and loop settings it shares.
		/// </summary>
		protected class AnimationAdvanced
		{
			private List<AnimFrameAdvanced> framesList;

			public int animIndex
			{
				get;
				private set;
			}

			public AnimationAdvanced(int animIndex, List<AnimFrameAdvanced> frameList)
			{
				this.animIndex = animIndex;
				framesList = frameList;
			}

			public AnimFrameAdvanced GetFrame(int index)
			{
				return framesList[index];
			}
		}

		protected struct AnimFrameAdvanced
		{
			public int row;

			public int column;
		}

		public bool animationJustFinished;

		public bool justLooped;

		public bool animationJumped;

		/// <summary>
		/// Set when the last loop ends; blocks further advancing until a new animation is selected
		/// or CurrentFrame is assigned.
		/// </summary>
		protected bool isDone;

		/// <summary>
		/// Per-animation settings indexed by animation number; the sheet row equals that number
		/// unless an advanced animation is selected.
		/// </summary>
		protected AnimationDetails[] animDetails;

		protected int currentAnim;

		protected int currentFrame;

		protected int previousAnim = -1;

		protected float defaultSpeed;

		protected bool useDefaultSpeed;

		protected bool animationChangedThisStep;

		/// <summary>
		/// Case-insensitive name-to-index map filled by setAnimationDetails and AddAnimationAlias.
		/// </summary>
		protected Dictionary<string, int> storedAnims;

		/// <summary>
		/// Names that select an animation and hold it on one frame.
		/// </summary>
		protected Dictionary<string, AnimationFrame> storedFreezeFrames;

		/// <summary>
		/// Created lazily on the first advanced animation and keyed case-sensitively, unlike the
		/// other two maps.
		/// </summary>
		protected Dictionary<string, AnimationAdvanced> storedAdvancedAnims;

		/// <summary>
		/// Keyed by the animation being left; when setAnimation switches from it to the stored
		/// animation, playback starts at the stored frame.
		/// </summary>
		protected Option<Dictionary<int, AnimationFrame>> autoFrameTransitions;

		public int CurrentLoop;

		/// <summary>
		/// Active updates left before frames may advance; counted down once per active Update.
		/// </summary>
		private int delaySteps;

		public int LastAddedAnimation = -1;

		/// <summary>
		/// When set, the next finish that would jump to another animation stays on its last frame
		/// instead, and the flag is cleared.
		/// </summary>
		public bool SuppressJumpTo;

		/// <summary>
		/// Non-null only while an advanced animation chosen by name is playing; UpdateSourceRect
		/// then reads cells from it instead of the row and column grid.
		/// </summary>
		private AnimationAdvanced CurrentAdvancedAnim;

		/// <summary>
		/// LastFrame and LastAnimation are captured at the start of each active Update before any
		/// advance, so comparing them with the current values shows a change made during that step.
		/// </summary>
		public int LastFrame
		{
			get;
			protected set;
		}

		public int LastAnimation
		{
			get;
			protected set;
		}

		/// <summary>
		/// CustomMaxFrame, when set, caps playback below the configured frame count; setAnimation
		/// clears it.
		/// </summary>
		public int CurrentMaxFrame
		{
			get
			{
				int? customMaxFrame = CustomMaxFrame;
				if (!customMaxFrame.HasValue)
				{
					return animDetails[currentAnim].frames;
				}
				return customMaxFrame.GetValueOrDefault();
			}
		}

		public int RepeatFrame
		{
			get
			{
				return animDetails[currentAnim].repeatframe;
			}
			set
			{
				animDetails[currentAnim].repeatframe = value;
			}
		}

		/// <summary>
		/// -1 means no freeze; any other value pins the frame in Update and forces setAnimation to
		/// run even for the same animation.
		/// </summary>
		public int FreezeFrame
		{
			get;
			set;
		}

		public int? CustomMaxFrame
		{
			get;
			set;
		}

		/// <summary>
		/// Plays frames downward and, when looping, wraps to the last frame instead of the repeat
		/// frame.
		/// </summary>
		public bool Reversed
		{
			get;
			set;
		}

		/// <summary>
		/// Throws KeyNotFoundException for unknown names, like GetAnimNum.
		/// </summary>
		public int this[string anim]
		{
			get
			{
				return storedAnims[anim];
			}
		}

		public bool AnimationFinished
		{
			get
			{
				return isDone;
			}
		}

		public SpriteHandler SpriteHandler
		{
			get
			{
				return _spriteHandler;
			}
			set
			{
				_spriteHandler = value;
			}
		}

		public bool IsFinished
		{
			get
			{
				return isDone;
			}
		}

		public int NumberOfAnimations
		{
			get
			{
				return animDetails.Length;
			}
		}

		public int CurrentAnimation
		{
			get
			{
				return currentAnim;
			}
		}

		public int PreviousAnimation
		{
			get
			{
				return previousAnim;
			}
		}

		public bool AnimationChangedThisStep
		{
			get
			{
				return animationChangedThisStep;
			}
			set
			{
				animationChangedThisStep = value;
			}
		}

		public float DefaultSpeed
		{
			get
			{
				return defaultSpeed;
			}
			set
			{
				defaultSpeed = value;
			}
		}

		/// <summary>
		/// Setting restarts the frame timer and clears isDone, so the new frame shows for a full
		/// delay even after a finished animation.
		/// </summary>
		public virtual int CurrentFrame
		{
			get
			{
				return currentFrame;
			}
			set
			{
				StartSeconds = _spriteHandler.CurrentElapsedTime;
				currentFrame = value;
				isDone = false;
				if (self != null)
				{
					UpdateSourceRect(self);
					OnFrameChange();
				}
			}
		}

		public string AnimationPlaying
		{
			get
			{
				return animDetails[currentAnim].animId;
			}
		}

		public TextureSpriteAnimator(SpriteHandler spriteHandler, int maxAnims = 1)
			: base(spriteHandler)
		{
			Initialize(maxAnims);
		}

		public TextureSpriteAnimator(SpriteHandler spriteHandler, TextureSprite self, int maxAnims)
			: base(spriteHandler, self)
		{
			Initialize(maxAnims);
		}

		public TextureSpriteAnimator(Level level, TextureSprite self, int maxAnims)
			: base(level.sprites, self)
		{
			Initialize(maxAnims);
		}

		private void Initialize(int maxAnims)
		{
			active = false;
			isDone = false;
			currentFrame = 0;
			currentAnim = 0;
			CurrentLoop = 0;
			useDefaultSpeed = true;
			movementType = "Animations";
			FreezeFrame = -1;
			Stationary = true;
			animDetails = new AnimationDetails[maxAnims];
			storedAnims = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
			storedFreezeFrames = new Dictionary<string, AnimationFrame>(StringComparer.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Grows animDetails, keeping existing entries, and returns the first new index; with three
		/// animations and growth 2 the array holds five and 3 is returned.
		/// </summary>
		public int IncreaseAnimationCapacity(int growth)
		{
			int oldLength = animDetails.Length;
			AnimationDetails[] dest = new AnimationDetails[oldLength + growth];
			Array.Copy(animDetails, 0, dest, 0, oldLength);
			animDetails = dest;
			return oldLength;
		}

		public void SetActionOnFinish(int anim, Action action)
		{
			animDetails[anim].ActionOnFinish = action;
		}

		public void SetDelaySteps(int steps)
		{
			delaySteps = steps;
		}

		/// <summary>
		/// Changes the frame without resetting the timer or isDone and without firing
		/// OnFrameChange; unlike CurrentFrame it does not check self for null.
		/// </summary>
		public void SetFrameSilent(int val)
		{
			currentFrame = val;
			UpdateSourceRect(self);
		}

		public int GetAnimNum(string anim)
		{
			return storedAnims[anim];
		}

		public AnimationDetails GetAnimationDetails(int animation)
		{
			return animDetails[animation];
		}

		public void SetAnimationDetailsAt(int animation, AnimationDetails details)
		{
			animDetails[animation] = details;
		}

		public bool IsAnimationPlaying(string animName)
		{
			return currentAnim == storedAnims[animName];
		}

		public bool CheckAnimationFinished(string animName)
		{
			if (AnimationFinished)
			{
				return IsAnimationPlaying(animName);
			}
			return false;
		}

		public bool CheckAnimationFinished(int anim)
		{
			if (AnimationFinished)
			{
				return CurrentAnimation == anim;
			}
			return false;
		}

		/// <summary>
		/// True only on the step where the frame became this value, because LastFrame holds the
		/// frame from before the latest advance.
		/// </summary>
		public bool ChangedFrameTo(int frame)
		{
			if (currentFrame == frame)
			{
				return LastFrame != frame;
			}
			return false;
		}

		/// <summary>
		/// Returns the new frame index, or -1 when the frame did not change this step.
		/// </summary>
		public int CurrentChangedFrame()
		{
			if (currentFrame != LastFrame)
			{
				return currentFrame;
			}
			return -1;
		}

		public bool CheckFrameChange()
		{
			return CurrentFrame != LastFrame;
		}

		public bool ChangedFrameTo(params int[] frame)
		{
			int count = frame.Length;
			for (int i = 0; i < count; i++)
			{
				int target = frame[i];
				if (currentFrame == target && LastFrame != target)
				{
					return true;
				}
			}
			return false;
		}

		public void restoreAnimationSpeed()
		{
			useDefaultSpeed = true;
		}

		/// <summary>
		/// The custom delay survives Update until restoreAnimationSpeed, since Update reloads the
		/// per-animation speed only while useDefaultSpeed is true.
		/// </summary>
		public void setCustomSpeed(float newSpeed)
		{
			DelaySeconds = newSpeed;
			useDefaultSpeed = false;
		}

		public float GetAnimationSpeed(int anim)
		{
			return animDetails[anim].speed;
		}

		/// <summary>
		/// animationJumped is set on every finish, whether or not a jump happened, and is cleared
		/// at the next active Update.
		/// </summary>
		public bool AnimationJumpedTo(int animNum)
		{
			if (animationJumped)
			{
				return animNum == currentAnim;
			}
			return false;
		}

		public void SetFrameToJumpTo(int animIndex, int frameToJumpTo)
		{
			animDetails[animIndex].frameToJumpTo = frameToJumpTo;
		}

		public void AddNamedFreezeFrame(string name, int anim, int frame)
		{
			storedFreezeFrames[name] = new AnimationFrame(anim, frame);
		}

		/// <summary>
		/// Stores one target per start animation; a later call for the same start replaces it.
		/// </summary>
		public void AddFrameTransition(int startAnim, int targetAnim, int targetFrame)
		{
			if (!autoFrameTransitions.HasValue)
			{
				autoFrameTransitions = new Dictionary<int, AnimationFrame>();
			}
			Dictionary<int, AnimationFrame> dictionary = autoFrameTransitions.Value;
			dictionary[startAnim] = new AnimationFrame(targetAnim, targetFrame);
		}

		public void AddAnimationAlias(string animName, int animNum)
		{
			storedAnims[animName] = animNum;
		}

		/// <summary>
		/// Registers the name only if it is unused, so the first animation given a name keeps it,
		/// while animId is still stored on this entry; jumpToAnimation -1 means stay on the last
		/// frame when done.
		/// </summary>
		public void setAnimationDetails(int animNum, int maxFrames, int numLoops, int repeatFrame, float frameDelay, int jumpToAnimation = -1, string animId = "", int frameToJumpTo = 0, Action actionOnEnd = null)
		{
			animDetails[animNum].frames = maxFrames;
			animDetails[animNum].loops = numLoops;
			animDetails[animNum].repeatframe = repeatFrame;
			animDetails[animNum].speed = frameDelay;
			animDetails[animNum].jumpToAnimation = jumpToAnimation;
			animDetails[animNum].frameToJumpTo = frameToJumpTo;
			animDetails[animNum].ActionOnFinish = actionOnEnd;
			if (!string.IsNullOrEmpty(animId))
			{
				animDetails[animNum].animId = animId;
				if (!storedAnims.ContainsKey(animId))
				{
					storedAnims.Add(animId, animNum);
				}
			}
			LastAddedAnimation = animNum;
			animationJustFinished = false;
		}

		/// <summary>
		/// Same as the longer overload, but always disables the jump and leaves frameToJumpTo as it
		/// was.
		/// </summary>
		public void setAnimationDetails(int animNum, int maxFrames, int numLoops, int repeatFrame, float frameDelay, string animId, Action actionOnEnd = null)
		{
			animDetails[animNum].frames = maxFrames;
			animDetails[animNum].loops = numLoops;
			animDetails[animNum].repeatframe = repeatFrame;
			animDetails[animNum].speed = frameDelay;
			animDetails[animNum].jumpToAnimation = -1;
			animDetails[animNum].ActionOnFinish = actionOnEnd;
			if (!string.IsNullOrEmpty(animId))
			{
				animDetails[animNum].animId = animId;
				if (!storedAnims.ContainsKey(animId))
				{
					storedAnims.Add(animId, animNum);
				}
			}
			LastAddedAnimation = animNum;
			animationJustFinished = false;
		}

		public void setAnimationSpeed(int animNum, float speed)
		{
			animDetails[animNum].speed = speed;
		}

		public void setAnimationSpeed(string animName, float speed)
		{
			// Unknown names are ignored rather than throwing.
			if (storedAnims.TryGetValue(animName, out int animIndex) && animIndex != -1)
			{
				animDetails[animIndex].speed = speed;
			}
		}

		public void setAnimLoops(int animNum, int numLoops)
		{
			animDetails[animNum].loops = numLoops;
		}

		public int GetAnimLoops(int animNum)
		{
			return animDetails[animNum].loops;
		}

		/// <summary>
		/// Builds an animation whose frames all lie on one sheet row at the given columns; row 2
		/// with columns 0, 3, 4 gives three frames at those cells. Its cell list is used only when
		/// it is selected by name, and Dictionary.Add throws if the name is already taken.
		/// </summary>
		public void AddAdvancedAnimation(string animName, int animIndex, int loops, int repeatFrame, float speed, int goToAnimAtEnd, int row, params int[] frames)
		{
			List<AnimFrameAdvanced> list = new List<AnimFrameAdvanced>();
			foreach (int column in frames)
			{
				AnimFrameAdvanced animFrameAdvanced = default(AnimFrameAdvanced);
				animFrameAdvanced.row = row;
				animFrameAdvanced.column = column;
				AnimFrameAdvanced item = animFrameAdvanced;
				list.Add(item);
			}
			AnimationAdvanced advanced = new AnimationAdvanced(animIndex, list);
			if (storedAdvancedAnims == null)
			{
				storedAdvancedAnims = new Dictionary<string, AnimationAdvanced>();
			}
			storedAdvancedAnims.Add(animName, advanced);
			animDetails[animIndex].loops = loops;
			animDetails[animIndex].speed = speed;
			animDetails[animIndex].frames = list.Count;
			animDetails[animIndex].repeatframe = repeatFrame;
			animDetails[animIndex].jumpToAnimation = goToAnimAtEnd;
			animDetails[animIndex].isAdvanced = true;
			animDetails[animIndex].animId = animName;
			animDetails[animIndex].frameToJumpTo = 0;
			LastAddedAnimation = animIndex;
		}

		/// <summary>
		/// Reads rowsAndFrames as row, column pairs, so 1, 0, 1, 1, 2, 5 gives three frames; unlike
		/// AddAdvancedAnimation it leaves animId, frameToJumpTo and LastAddedAnimation unchanged.
		/// </summary>
		public void AddAdvancedAnimationExtreme(string animName, int animIndex, int loops, int repeatFrame, float speed, int goToAnimAtEnd, params int[] rowsAndFrames)
		{
			List<AnimFrameAdvanced> list = new List<AnimFrameAdvanced>();
			for (int i = 0; i < rowsAndFrames.Length; i += 2)
			{
				AnimFrameAdvanced animFrameAdvanced = default(AnimFrameAdvanced);
				animFrameAdvanced.row = rowsAndFrames[i];
				animFrameAdvanced.column = rowsAndFrames[i + 1];
				AnimFrameAdvanced item = animFrameAdvanced;
				list.Add(item);
			}
			AnimationAdvanced advanced = new AnimationAdvanced(animIndex, list);
			if (storedAdvancedAnims == null)
			{
				storedAdvancedAnims = new Dictionary<string, AnimationAdvanced>();
			}
			storedAdvancedAnims.Add(animName, advanced);
			animDetails[animIndex].loops = loops;
			animDetails[animIndex].speed = speed;
			animDetails[animIndex].frames = list.Count;
			animDetails[animIndex].repeatframe = repeatFrame;
			animDetails[animIndex].jumpToAnimation = goToAnimAtEnd;
			animDetails[animIndex].isAdvanced = true;
		}

		public void setAnimation(int animNum)
		{
			setAnimation(animNum, false, 0);
		}

		public virtual void setAnimation(int animNum, bool force = false, int frame = 0)
		{
			// Runs on force, on a different animation, or while a freeze frame is held, so leaving
			// a freeze restarts even the same animation.
			if (force || animNum != currentAnim || FreezeFrame != -1)
			{
				CustomMaxFrame = null;
				animationChangedThisStep = true;
				previousAnim = currentAnim;
				CurrentLoop = 0;
				currentAnim = animNum;
				currentFrame = frame;
				isDone = false;
				// The timer is reset only when starting from frame 0.
				if (frame == 0)
				{
					StartSeconds = _spriteHandler.CurrentElapsedTime;
				}
				// An advanced entry keeps CurrentAdvancedAnim, which setAnimation(string) assigns
				// before calling here.
				if (!animDetails[animNum].isAdvanced)
				{
					CurrentAdvancedAnim = null;
				}
				DelaySeconds = animDetails[animNum].speed;
				FreezeFrame = -1;
				animationJustFinished = false;
				if (self != null)
				{
					UpdateSourceRect(self);
					OnFrameChange();
				}
				OnAnimationChange();
				OnFrameChange();
				// Transitions are looked up by the animation just left and applied only when the
				// new animation matches the stored target.
				if (!autoFrameTransitions.HasValue)
				{
					return;
				}
				Dictionary<int, AnimationFrame> transitions = autoFrameTransitions.Value;
				Option<AnimationFrame> maybe = Option.GetMaybe(transitions, previousAnim);
				if (maybe.HasValue)
				{
					AnimationFrame transition = maybe.Value;
					if (transition.anim == currentAnim)
					{
						CurrentFrame = transition.frame;
					}
				}
			}
		}

		public bool HasAnimation(string animName)
		{
			if (storedAnims != null && storedAnims.ContainsKey(animName))
			{
				return true;
			}
			if (storedFreezeFrames != null && storedFreezeFrames.ContainsKey(animName))
			{
				return true;
			}
			if (storedAdvancedAnims != null)
			{
				return storedAdvancedAnims.ContainsKey(animName);
			}
			return false;
		}

		public int setAnimation(string animName, bool force = false, int frame = 0)
		{
			if (storedAnims.TryGetValue(animName, out int index))
			{
				setAnimation(index, force, frame);
				return index;
			}
			// Freeze frames force the switch, then set FreezeFrame afterwards because setAnimation
			// resets it to -1.
			if (storedFreezeFrames.TryGetValue(animName, out AnimationFrame freezeFrame))
			{
				int freezeFrameIndex = freezeFrame.frame;
				index = freezeFrame.anim;
				setAnimation(index, true, freezeFrameIndex);
				FreezeFrame = freezeFrameIndex;
				return index;
			}
			// CurrentAdvancedAnim is set first so the source rectangle computed inside
			// setAnimation already uses the advanced cells.
			if (storedAdvancedAnims != null && storedAdvancedAnims.TryGetValue(animName, out AnimationAdvanced advanced))
			{
				index = advanced.animIndex;
				CurrentAdvancedAnim = advanced;
				setAnimation(index, force, frame);
				return index;
			}
			// Names found in none of the three lookups throw ArgumentException.
			throw new ArgumentException("There is no animation called " + animName);
		}

		/// <summary>
		/// Acts only when switching to a different animation; it pins the frame through FreezeFrame
		/// but leaves previousAnim, OnAnimationChange and frame transitions untouched.
		/// </summary>
		public void SetAnimationFrame(int animNum, int freezeFrame)
		{
			if (animNum != currentAnim)
			{
				CustomMaxFrame = null;
				CurrentLoop = 0;
				currentAnim = animNum;
				isDone = false;
				StartSeconds = _spriteHandler.CurrentElapsedTime;
				DelaySeconds = animDetails[animNum].speed;
				FreezeFrame = freezeFrame;
				currentFrame = FreezeFrame;
				animationJustFinished = false;
				if (self != null)
				{
					UpdateSourceRect(self);
					OnFrameChange();
				}
			}
		}

		/// <summary>
		/// CustomMaxFrame is set last because setAnimation clears it; a maxFrame of 4 plays frames
		/// 0 to 3 before looping or finishing.
		/// </summary>
		public void PlayCutOffAnimation(int anim, int maxFrame, bool force = false, int startFrame = 0)
		{
			PlayAnimation(anim, force);
			CurrentFrame = startFrame;
			CustomMaxFrame = maxFrame;
		}

		public int PlayCutOffAnimation(string animName, int maxFrame, bool force = false, int startFrame = 0)
		{
			int result = PlayAnimation(animName, force, startFrame);
			CustomMaxFrame = maxFrame;
			return result;
		}

		/// <summary>
		/// setAnimation alone does not set active; the Play methods do, and Update only advances
		/// frames while active.
		/// </summary>
		public int PlayAnimation(string animName, bool force = false, int frame = 0)
		{
			int result = setAnimation(animName, force, frame);
			active = true;
			return result;
		}

		public void PlayAnimName(string animName)
		{
			PlayAnimation(animName, false, 0);
		}

		public void PlayAnimNum(int animNum)
		{
			PlayAnimation(animNum);
		}

		public void PlayAnimation(int animNum)
		{
			setAnimation(animNum, false, 0);
			active = true;
		}

		public void PlayAnimation(int animNum, bool force)
		{
			setAnimation(animNum, force, 0);
			active = true;
		}

		/// <summary>
		/// Compares against animId with exact string equality, unlike the single-name overload,
		/// which goes through the case-insensitive map and throws on unknown names.
		/// </summary>
		public bool IsAnimationPlaying(params string[] animsToCheck)
		{
			return Enumerable.Any(animsToCheck, (string str) => AnimationPlaying == str);
		}

		public bool IsAnimationPlaying(params int[] animsToCheck)
		{
			int count = animsToCheck.Length;
			for (int i = 0; i < count; i++)
			{
				if (animsToCheck[i] == CurrentAnimation)
				{
					return true;
				}
			}
			return false;
		}

		public override void Update(Sprite parent)
		{
			// Reloads the per-animation delay on every update unless a custom speed is set.
			if (useDefaultSpeed)
			{
				DelaySeconds = animDetails[currentAnim].speed;
			}
			TextureSprite textureSprite = parent as TextureSprite;
			if (active)
			{
				// With SetDelaySteps(3), the counter reaches zero on the third active Update, the
				// first one allowed to advance.
				if (delaySteps > 0)
				{
					delaySteps--;
				}
				// Elapsed time is divided by FPS.Milliseconds over 16.666666; at 33.333332 the
				// ratio is 2, so twice the elapsed time is needed to reach DelaySeconds.
				float frameScale = GameInfo.FPS.Milliseconds / 16.666666f;
				double elapsedFrames = (_spriteHandler.CurrentElapsedTime - StartSeconds) / (double)frameScale;
				// The per-step flags are cleared here, so they read true only until the next
				// active Update.
				if (animationJustFinished)
				{
					animationJustFinished = false;
				}
				if (animationJumped)
				{
					animationJumped = false;
				}
				justLooped = false;
				LastFrame = currentFrame;
				LastAnimation = currentAnim;
				if (delaySteps <= 0 && elapsedFrames >= (double)DelaySeconds && !isDone)
				{
					if (FreezeFrame == -1)
					{
						isDone = false;
						if (!Reversed)
						{
							currentFrame++;
						}
						else
						{
							currentFrame--;
						}
						OnFrameChange();
						if (currentFrame >= CurrentMaxFrame || (Reversed && currentFrame <= 0))
						{
							// Negative loops repeat forever; loops of 2 restarts twice and
							// finishes at the third end, as CurrentLoop goes 0, 1, 2.
							if (CurrentLoop < animDetails[currentAnim].loops || animDetails[currentAnim].loops < 0)
							{
								if (!Reversed)
								{
									currentFrame = animDetails[currentAnim].repeatframe;
									OnFrameChange();
								}
								else
								{
									currentFrame = CurrentMaxFrame - 1;
									OnFrameChange();
								}
								justLooped = true;
								CurrentLoop++;
							}
							else
							{
								isDone = true;
								// The finish action may switch animation; if it did, the clamp and
								// jump below are skipped so the new animation is left as started.
								int finishedAnim = currentAnim;
								Action actionOnFinish = animDetails[currentAnim].ActionOnFinish;
								if (actionOnFinish != null)
								{
									actionOnFinish();
								}
								if (finishedAnim == currentAnim)
								{
									currentFrame = CurrentMaxFrame - 1;
									OnFrameChange();
									int jumpToAnimation = animDetails[finishedAnim].jumpToAnimation;
									if (SuppressJumpTo && jumpToAnimation != -1)
									{
										SuppressJumpTo = false;
									}
									else if (jumpToAnimation != -1)
									{
										// The target frame is read before setAnimation changes
										// currentAnim; assigning CurrentFrame afterwards restarts
										// the timer and clears isDone.
										int frame = animDetails[currentAnim].frameToJumpTo;
										setAnimation(animDetails[currentAnim].jumpToAnimation);
										CurrentFrame = frame;
									}
								}
								animationJustFinished = true;
								animationJumped = true;
							}
						}
						// Restarting the timer after each advance makes the next delay count from
						// this frame.
						StartSeconds = _spriteHandler.CurrentElapsedTime;
					}
					else
					{
						// A held freeze frame is reapplied each time the delay elapses, skipping
						// loop and finish handling.
						currentFrame = FreezeFrame;
						OnFrameChange();
					}
					if (animationChangedThisStep)
					{
						animationChangedThisStep = false;
					}
				}
			}
			// Runs even when inactive, so direct frame or animation changes still reach the
			// renderer.
			UpdateSourceRect(textureSprite);
		}

		protected virtual void OnFrameChange()
		{
		}

		protected virtual void OnAnimationChange()
		{
		}

		/// <summary>
		/// By default columns are frames and rows are animations: frame 3 of animation 2 on a 16x24
		/// sprite starts at (48, 48). Advanced animations take the column and row from their cell
		/// list instead.
		/// </summary>
		protected virtual void UpdateSourceRect(TextureSprite parent)
		{
			Renderers.TextureSpriteRenderer textureSpriteRenderer = parent.SpriteRenderer as Renderers.TextureSpriteRenderer;
			if (CurrentAdvancedAnim == null)
			{
				textureSpriteRenderer.SetSourceRectPos(currentFrame * parent.Width, currentAnim * parent.Height);
				return;
			}
			AnimFrameAdvanced frame = CurrentAdvancedAnim.GetFrame(currentFrame);
			textureSpriteRenderer.SetSourceRectPos(frame.column * parent.Width, frame.row * parent.Height);
		}
	}
}
