/*
 * Defines steps that an EventQueue runs for scripted game events. Each step derives from GameEvent
 * and does its work in createEvent; most then raise onFinish and call destroy at once.
 * SetDodgeTutorialEvent instead waits in update for a dodge press, and ShowSpeechBubble finishes
 * when the bubble's animators tear it down. The steps write to level.CurrentPlayerInfo,
 * level.guiRender, sprites looked up by name through the queue, or GameInfo.CloudService.
 * ShowSpeechBubble takes its look and timing from a SpeechBubbleConfig, which a
 * SpeechBubbleConfigOverride can patch field by field.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy;
using Owlboy.GameMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.SavedGames;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using GamedevUtility;

namespace Owlboy.GameEvents.EventClasses
{
	/// <summary>
	/// Writes one integer game flag in the player's save info, either replacing it or adding to it.
	/// </summary>
	public class SetFlag : GameEvent
	{
		[EventDebuggerDisplay]
		protected string key;

		[EventDebuggerDisplay]
		protected int value;

		/// <summary>
		/// When true, value is added to the stored flag instead of overwriting it; the
		/// three-argument constructor leaves it false.
		/// </summary>
		protected bool add;

		public override event EventFinishedHandler onFinish;

		public SetFlag(EventQueue thisQueue, string key, int value)
			: base(thisQueue)
		{
			this.key = key;
			this.value = value;
		}

		public SetFlag(EventQueue thisQueue, string key, int value, bool add)
			: base(thisQueue)
		{
			this.key = key;
			this.value = value;
			this.add = add;
		}

		public override void createEvent()
		{
			base.createEvent();
			// A missing key is first inserted as 0 so the += below has an entry to read. For
			// example, with add true, value 3 and no entry, the flag ends at 3; with add false it
			// is just set to value.
			if (!base.level.CurrentPlayerInfo.gameFlags.ContainsKey(key))
			{
				base.level.CurrentPlayerInfo.gameFlags.Add(key, 0);
			}
			if (add)
			{
				base.level.CurrentPlayerInfo.gameFlags[key] += value;
			}
			else
			{
				base.level.CurrentPlayerInfo.gameFlags[key] = value;
			}
			// The flag change is immediate, so the step finishes in the same call and lets the
			// queue move on.
			onFinish(this, new EventFinishedArgs());
			destroy();
		}
	}
	/// <summary>
	/// Pushes a stat value for an achievement to GameInfo.CloudService, naming both by their enum
	/// member names.
	/// </summary>
	public class SetSteamStat : GameEvent
	{
		private readonly string achievementID;

		private readonly string statID;

		private readonly int value;

		/// <summary>
		/// Inverted before the SetStat call, so the default false passes true for the last
		/// argument.
		/// </summary>
		private readonly bool noIndicator;

		public override event EventFinishedHandler onFinish;

		public SetSteamStat(EventQueue thisQueue, string achievementID, string statID, int value, bool noIndicator = false)
			: base(thisQueue)
		{
			this.achievementID = achievementID;
			this.statID = statID;
			this.value = value;
			this.noIndicator = noIndicator;
		}

		public override void createEvent()
		{
			base.createEvent();
			// With no cloud service, nothing is sent, but the event still finishes so the queue is
			// not held up.
			if (GameInfo.CloudService != null)
			{
				// Enum.Parse throws ArgumentException when the string is not a member name of the
				// enum, so achievementID and statID must match Achievements and Stat exactly
				// (case-sensitive).
				Achievements achievement = (Achievements)Enum.Parse(typeof(Achievements), achievementID);
				Stat stat = (Stat)Enum.Parse(typeof(Stat), statID);
				GameInfo.CloudService.SetStat(achievement, stat, value, !noIndicator);
			}
			onFinish(this, new EventFinishedArgs());
			destroy();
		}
	}
	public class UnlockSteamAchievement : GameEvent
	{
		private readonly string achievementID;

		public override event EventFinishedHandler onFinish;

		public UnlockSteamAchievement(EventQueue thisQueue, string achievementID)
			: base(thisQueue)
		{
			this.achievementID = achievementID;
		}

		public override void createEvent()
		{
			base.createEvent();
			// As in SetSteamStat, the unlock is skipped without a cloud service and the event
			// still finishes.
			if (GameInfo.CloudService != null)
			{
				Achievements achievement = (Achievements)Enum.Parse(typeof(Achievements), achievementID);
				GameInfo.CloudService.UnlockAchievement(achievement);
			}
			onFinish(this, new EventFinishedArgs());
			destroy();
		}
	}
	/// <summary>
	/// Moves a known gunner's saved location to a map name and x/y coordinates in the player's
	/// gunner data.
	/// </summary>
	public class SetGunnerDataEvent : GameEvent
	{
		protected string gunnerName;

		protected int x;

		protected int y;

		protected string mapName;

		public override event EventFinishedHandler onFinish;

		public SetGunnerDataEvent(EventQueue thisQueue, string gunnerName, string mapName, int x, int y)
			: base(thisQueue)
		{
			this.gunnerName = gunnerName;
			this.mapName = mapName;
			this.x = x;
			this.y = y;
		}

		public override void createEvent()
		{
			base.createEvent();
			// Gunner names with no entry are ignored; nothing is added, and the event still
			// finishes.
			if (base.level.CurrentPlayerInfo.gunnerData.ContainsKey(gunnerName))
			{
				GunnerData gunnerData = base.level.CurrentPlayerInfo.gunnerData[gunnerName];
				gunnerData.mapName = mapName;
				gunnerData.x = x;
				gunnerData.y = y;
				// The edited local is stored back under the same key, so the dictionary holds the
				// new map and position whether GunnerData is a class or a struct.
				base.level.CurrentPlayerInfo.gunnerData[gunnerName] = gunnerData;
			}
			onFinish(this, new EventFinishedArgs());
			destroy();
		}
	}
	public class SetHintEvent : GameEvent
	{
		private string hint;

		public override event EventFinishedHandler onFinish;

		public SetHintEvent(EventQueue thisQueue, string hint)
			: base(thisQueue)
		{
			this.hint = hint;
		}

		/// <summary>
		/// Replaces the player's current hint text; a later SetHintEvent overwrites it.
		/// </summary>
		public override void createEvent()
		{
			base.createEvent();
			base.level.CurrentPlayerInfo.txtHint = hint;
			onFinish(this, new EventFinishedArgs());
			destroy();
		}
	}
	/// <summary>
	/// Shows or hides a tutorial prompt that passes true as the last SetTutorial argument, the
	/// value named showHeroTooltip in SetDodgeTutorialEvent.
	/// </summary>
	public class SetTutorialEvent : GameEvent
	{
		private string tutorialText;

		private string keyAnimName;

		private string buttonAnimName;

		private string keyName;

		public override event EventFinishedHandler onFinish;

		/// <summary>
		/// buttonAnimId holds two comma-separated ids: the keyboard/mouse one first, the controller
		/// one second. For "keySpace,A", keyAnimName becomes "key", keyName becomes "space" and
		/// buttonAnimName becomes "A". If tutorialText fails the IsNotNull check, nothing is parsed
		/// and the three fields keep their defaults.
		/// </summary>
		public SetTutorialEvent(EventQueue thisQueue, string tutorialText, string buttonAnimId)
			: base(thisQueue)
		{
			this.tutorialText = tutorialText;
			if (Utility.IsNotNull(tutorialText))
			{
				string[] array = buttonAnimId.Split(',');
				if (array.Length < 1 && !Utility.IsNull(array[0]))
				{
					throw new ArgumentException("No button defined for xbox controller in event " + thisQueue.EventFileName);
				}
				keyAnimName = array[0];
				buttonAnimName = array[1];
				// Remove(3) keeps only the first three characters, "key". Substring(3) takes the
				// rest, lower-cased, as the key label.
				if (keyAnimName.StartsWith("key"))
				{
					keyAnimName = keyAnimName.Remove(3);
					keyName = array[0].Substring(3).ToLowerInvariant();
				}
			}
		}

		/// <summary>
		/// The prompt changes only when tooltips are enabled, but the event finishes either way.
		/// </summary>
		public override void createEvent()
		{
			base.createEvent();
			if (DebugInfo.TooltipsEnabled)
			{
				// A set controller id shows the prompt; otherwise the prompt is hidden. This lets
				// an event with no tutorial text act as a "clear tutorial" step.
				if (Utility.IsNotNull(buttonAnimName))
				{
					// Mouse control shows the keyboard animation plus key label. A controller
					// shows the button animation with an empty label.
					if (GameMovements.Input.mouseControl)
					{
						base.level.guiRender.SetTutorial(tutorialText, keyAnimName, keyName, true);
					}
					else
					{
						base.level.guiRender.SetTutorial(tutorialText, buttonAnimName, "", true);
					}
				}
				else
				{
					base.level.guiRender.HideTutorial();
				}
			}
			onFinish(this, new EventFinishedArgs());
			destroy();
		}
	}
	/// <summary>
	/// Same parsing and display as SetTutorialEvent, but it passes false as the last SetTutorial
	/// argument (showHeroTooltip).
	/// </summary>
	public class SetTutorialNoHeroEvent : GameEvent
	{
		private string tutorialText;

		private string keyAnimName;

		private string buttonAnimName;

		private string keyName;

		public override event EventFinishedHandler onFinish;

		public SetTutorialNoHeroEvent(EventQueue thisQueue, string tutorialText, string buttonAnimId)
			: base(thisQueue)
		{
			this.tutorialText = tutorialText;
			if (Utility.IsNotNull(tutorialText))
			{
				string[] array = buttonAnimId.Split(',');
				if (array.Length < 1 && !Utility.IsNull(array[0]))
				{
					throw new ArgumentException("No button defined for xbox controller in event " + thisQueue.EventFileName);
				}
				keyAnimName = array[0];
				buttonAnimName = array[1];
				if (keyAnimName.StartsWith("key"))
				{
					keyAnimName = keyAnimName.Remove(3);
					keyName = array[0].Substring(3).ToLowerInvariant();
				}
			}
		}

		public override void createEvent()
		{
			base.createEvent();
			if (DebugInfo.TooltipsEnabled)
			{
				if (Utility.IsNotNull(buttonAnimName))
				{
					if (GameMovements.Input.mouseControl)
					{
						base.level.guiRender.SetTutorial(tutorialText, keyAnimName, keyName, false);
					}
					else
					{
						base.level.guiRender.SetTutorial(tutorialText, buttonAnimName, "", false);
					}
				}
				else
				{
					base.level.guiRender.HideTutorial();
				}
			}
			onFinish(this, new EventFinishedArgs());
			destroy();
		}
	}
	/// <summary>
	/// Shows a fixed dodge prompt and blocks the queue until the player presses dodge.
	/// </summary>
	public class SetDodgeTutorialEvent : GameEvent
	{
		public override event EventFinishedHandler onFinish;

		public SetDodgeTutorialEvent(EventQueue thisQueue)
			: base(thisQueue)
		{
		}

		/// <summary>
		/// onFinish is not raised here. The event stays alive, and update decides when it ends.
		/// </summary>
		public override void createEvent()
		{
			base.createEvent();
			if (DebugInfo.TooltipsEnabled)
			{
				if (GameMovements.Input.mouseControl)
				{
					base.level.guiRender.SetTutorial("space", "key", "", showHeroTooltip: true);
				}
				else
				{
					base.level.guiRender.SetTutorial("roll", "B", "", showHeroTooltip: true);
				}
			}
		}

		/// <summary>
		/// Polls the input state each frame. On the first frame DodgeBtnPressed is set, it hides
		/// the prompt, finishes and destroys itself. It waits for the press even when tooltips are
		/// off and no prompt was shown.
		/// </summary>
		public override void update(GameTime gameTime)
		{
			base.update(gameTime);
			GameMovements.Input state = GameMovements.Input.State;
			if (state.DodgeBtnPressed)
			{
				base.level.guiRender.HideTutorial();
				onFinish(this, new EventFinishedArgs());
				destroy();
			}
		}
	}
	/// <summary>
	/// Points every SearchShipMovement animator on a named ship sprite at a target sprite.
	/// </summary>
	public class ShipTargetEvent : GameEvent
	{
		private string npcid;

		private string shipid;

		public override event EventFinishedHandler onFinish;

		public ShipTargetEvent(EventQueue thisQueue, string shipid, string npcid)
			: base(thisQueue)
		{
			// An empty npc id defaults to the "hero" sprite.
			if (npcid == "")
			{
				npcid = "hero";
			}
			this.shipid = shipid;
			this.npcid = npcid;
		}

		public override void createEvent()
		{
			base.createEvent();
			Sprite shipSprite = thisQueue.GetSprite(shipid);
			Sprite targetSprite = thisQueue.GetSprite(npcid);
			// Every animator is checked, so a ship with several search movements retargets all of
			// them; other animator types are left alone.
			foreach (SpriteAnimator spriteAnimator in shipSprite.SpriteAnimators)
			{
				SearchShipMovement searchShipMovement = spriteAnimator as SearchShipMovement;
				if (searchShipMovement != null)
				{
					// The as-cast yields null when the target is not a TextureSprite, and that
					// null is what SetTargetSprite receives.
					searchShipMovement.SetTargetSprite(targetSprite as TextureSprite);
				}
			}
			onFinish(this, new EventFinishedArgs());
			destroy();
		}
	}
	public class SetMood : GameEvent
	{
		public SetMood(EventQueue thisQueue, string one, string two)
			: base(thisQueue)
		{
		}
	}
	/// <summary>
	/// Builds a speech bubble sprite for a speaker and keeps the queue waiting until the bubble is
	/// destroyed, unless config.noStop lets it continue.
	/// </summary>
	public class ShowSpeechBubble : GameEvent
	{
		/// <summary>
		/// Public struct field. Callers change it in place (for example via config.Override);
		/// changing a copy would not reach this event.
		/// </summary>
		public SpeechBubbleConfig config;

		/// <summary>
		/// One entry per text line: a single entry normally, or one per random alternative, matched
		/// by index to randomText.
		/// </summary>
		private readonly PrintInformation[] printInfos;

		/// <summary>
		/// Alternative lines; createEvent picks one at random each time the event runs.
		/// </summary>
		private readonly string[] randomText;

		/// <summary>
		/// Per-gunner lines indexed by gunner sprite id in createEvent: slots 0 to 3, with slot 0
		/// also the fallback.
		/// </summary>
		private readonly string[] gunnerTexts;

		/// <summary>
		/// Optional animation numbers for the gunner, using the same slot indexes as gunnerTexts.
		/// </summary>
		private readonly int[] animNums;

		private readonly bool gunnerDialogue;

		/// <summary>
		/// Zero means no timer: the bubble gets the SpeechBubbleDestroyer built from the hero
		/// sprite alone. Nonzero switches to timed destruction and a one-unit character delay.
		/// </summary>
		private readonly int speechTimer;

		private string spriteName;

		private string displayText;

		public override event EventFinishedHandler onFinish;

		public ShowSpeechBubble(EventQueue thisQueue, string spriteName, string text)
			: base(thisQueue)
		{
			this.spriteName = spriteName;
			displayText = text;
			printInfos = new PrintInformation[1]
			{
				new PrintInformation()
			};
		}

		public ShowSpeechBubble(EventQueue thisQueue, string spriteName, string text, Dictionary<int, int> pauseValues, Dictionary<int, int> longPauses)
			: base(thisQueue)
		{
			this.spriteName = spriteName;
			displayText = text;
			printInfos = new PrintInformation[1]
			{
				new PrintInformation(pauseValues, longPauses, null)
			};
		}

		public ShowSpeechBubble(EventQueue thisQueue, string spriteName, string text, Dictionary<int, int> pauseValues, Dictionary<int, int> longPauses, int[] colorSwitches)
			: base(thisQueue)
		{
			this.spriteName = spriteName;
			displayText = text;
			printInfos = new PrintInformation[1]
			{
				new PrintInformation(pauseValues, longPauses, colorSwitches)
			};
		}

		public ShowSpeechBubble(EventQueue thisQueue, string[] texts, int[] animNums)
			: base(thisQueue)
		{
			gunnerTexts = texts;
			printInfos = new PrintInformation[1]
			{
				new PrintInformation()
			};
			this.animNums = animNums;
		}

		public ShowSpeechBubble(EventQueue thisQueue, string spriteName, string text, Dictionary<int, int> pauseValues, Dictionary<int, int> longPauses, int[] colorSwitches, int time, bool gunnerDialogue = false)
			: base(thisQueue)
		{
			this.spriteName = spriteName;
			displayText = text;
			printInfos = new PrintInformation[1]
			{
				new PrintInformation(pauseValues, longPauses, colorSwitches)
			};
			speechTimer = time;
			this.gunnerDialogue = gunnerDialogue;
		}

		/// <summary>
		/// Only pauseValues.Length decides how many PrintInformation entries are built. longPauses
		/// and colorSwitches are indexed in step with it, and randomText[0] is only a starting
		/// value until createEvent picks a line.
		/// </summary>
		public ShowSpeechBubble(EventQueue thisQueue, string spriteName, string[] randomText, Dictionary<int, int>[] pauseValues, Dictionary<int, int>[] longPauses, int[][] colorSwitches, int time, bool gunnerDialogue)
			: base(thisQueue)
		{
			this.spriteName = spriteName;
			displayText = randomText[0];
			int lineCount = pauseValues.Length;
			printInfos = new PrintInformation[lineCount];
			for (int i = 0; i < lineCount; i++)
			{
				Dictionary<int, int> linePauseValues = pauseValues[i];
				Dictionary<int, int> lineLongPauses = longPauses[i];
				int[] lineColorSwitches = colorSwitches[i];
				printInfos[i] = new PrintInformation(linePauseValues, lineLongPauses, lineColorSwitches);
			}
			speechTimer = time;
			this.randomText = randomText;
			this.gunnerDialogue = gunnerDialogue;
		}

		public ShowSpeechBubble(EventQueue thisQueue, string[] spriteTexts, Dictionary<int, int> pauseValues, Dictionary<int, int> longPauses, int[] colorSwitches, int time, bool gunnerDialogue)
			: base(thisQueue)
		{
			gunnerTexts = spriteTexts;
			printInfos = new PrintInformation[1]
			{
				new PrintInformation(pauseValues, longPauses, colorSwitches)
			};
			speechTimer = time;
			this.gunnerDialogue = gunnerDialogue;
		}

		public void SetBlue(bool isBlue)
		{
		}

		public string Speaker => spriteName;

		public Dictionary<int, int> EventValues { get; set; }

		/// <summary>
		/// Picks the text and speaker, builds the bubble sprite, then attaches four animators in
		/// order: follow, printer, destroyer, tweener. The destroyer's onFinish goes to
		/// bubbleDestroyed, which ends this event.
		/// </summary>
		public override void createEvent()
		{
			base.createEvent();
			SpriteHandler spriteHandler = thisQueue.GetSpriteHandler();
			CameraMovement camera = thisQueue.GetCamera();
			if (gunnerTexts != null)
			{
				// Keeps the last TextureSpriteAnimator found on the gunner sprite. The animation
				// calls below use it when animNums is set.
				TextureSpriteAnimator textureSpriteAnimator = null;
				foreach (SpriteAnimator spriteAnimator in base.level.sprGunner.SpriteAnimators)
				{
					if (spriteAnimator is TextureSpriteAnimator)
					{
						textureSpriteAnimator = (spriteAnimator as TextureSpriteAnimator);
					}
				}
				switch (base.level.sprGunner.spriteID)
				{
				case "Mechanic":
					displayText = gunnerTexts[0];
					if (animNums != null)
					{
						textureSpriteAnimator.setAnimation(animNums[0], false, 0);
					}
					break;
				case "Alphonse":
					displayText = gunnerTexts[1];
					if (animNums != null)
					{
						textureSpriteAnimator.setAnimation(animNums[1], false, 0);
					}
					break;
				case "Spiderguy":
					displayText = gunnerTexts[2];
					if (animNums != null)
					{
						textureSpriteAnimator.setAnimation(animNums[2], false, 0);
					}
					break;
				case "Kernelle":
					displayText = gunnerTexts[3];
					if (animNums != null)
					{
						textureSpriteAnimator.setAnimation(animNums[3], false, 0);
					}
					break;
				// Any other gunner id uses slot 0 text and plays no animation.
				default:
					displayText = gunnerTexts[0];
					break;
				}
				// For a non-dialogue line, the bubble attaches to the sprite named by
				// level.activeGunnerName instead of the constructor's spriteName.
				if (!gunnerDialogue)
				{
					spriteName = base.level.activeGunnerName;
				}
			}
			Sprite speakerSprite;
			if (gunnerDialogue && base.level.sprGunner != null)
			{
				speakerSprite = base.level.sprGunner;
				// A gunner line is skipped when the hero is not carrying and the gunner is over
				// 200 units away on either axis. For example, hero X 100 and gunner X 350 differ
				// by 250, so no bubble is made and bubbleDestroyed ends the event at once.
				if (!base.level.heroMove.isCarrying && (Math.Abs(base.level.hero.X - base.level.sprGunner.X) > 200 || Math.Abs(base.level.hero.Y - base.level.sprGunner.Y) > 200))
				{
					bubbleDestroyed(this, new EventFinishedArgs());
					return;
				}
			}
			else
			{
				speakerSprite = thisQueue.GetSprite(spriteName);
			}
			Sprite heroSprite = thisQueue.GetSprite("hero");
			SpeechBubbleSprite speechBubbleSprite = new SpeechBubbleSprite(thisQueue.GetSpriteHandler(), "speechBubble", "SpriteFont1");
			int index;
			PrintInformation printInformation;
			if (randomText != null)
			{
				// One random index picks both the text and its PrintInformation, so pauses and
				// colour switches stay matched to the chosen line.
				index = Utility.Randomize(randomText.Length);
				displayText = randomText[index];
				printInformation = printInfos[index];
			}
			else
			{
				printInformation = printInfos[0];
			}
			// Variables and functions are resolved before measuring, so the bubble is sized to the
			// final text.
			displayText = GameEventCreator.ProcessVariablesAndFunctions(displayText);
			speechBubbleSprite.displayText = displayText;
			speechBubbleSprite.textColor = new Color(69, 41, 43);
			SpeechBubbleRenderer speechBubbleRenderer = (SpeechBubbleRenderer)speechBubbleSprite.SpriteRenderer;
			speechBubbleRenderer.BaseColor = config.BaseColor;
			// Without a background, only the text is drawn, in config.FixedTextColor.
			if (config.NoBackground)
			{
				speechBubbleRenderer.DrawOnlyText = true;
				speechBubbleRenderer.FixedColor = config.FixedTextColor;
			}
			speechBubbleRenderer.HighlightColor = config.HighlightColor;
			speechBubbleRenderer.showContinueArrow = !config.hideContinueArrow;
			if (config.hideArrow)
			{
				speechBubbleRenderer.showArrow = false;
			}
			// Colour changes are only passed on when the line has any; PrintInformation never
			// leaves colorSwitches null.
			if (printInformation.colorSwitches.Length != 0)
			{
				speechBubbleRenderer.colorChanges = printInformation.colorSwitches;
			}
			speechBubbleSprite.UpdateOffscreen = true;
			speechBubbleRenderer.RenderTextSeparately = true;
			speechBubbleRenderer.SpeechBubbleTileHeight = 13;
			speechBubbleRenderer.SpeechBubbleTileWidth = 6;
			speechBubbleSprite.X = -5000;
			speechBubbleSprite.Y = -5000;
			if (base.level.guiLayer.contentLoaded)
			{
				speechBubbleRenderer.loadTexture();
			}
			// Width is the measured text width plus 6, and height is the measured height minus 15.
			// For example, text measuring 120 by 40 gives a 126 by 25 destination rectangle.
			speechBubbleSprite.SetDestinationRectWidth((int)speechBubbleSprite.measureText(displayText).X + 6);
			speechBubbleSprite.SetDestinationRectHeight((int)speechBubbleSprite.measureText(displayText).Y - 15);
			speechBubbleSprite.AddToLayer(base.level.guiLayer);
			base.level.guiLayer.SpritesOnScreen.Add(speechBubbleSprite);
			SpeechBubbleFollowSprite speechBubbleFollowSprite = new SpeechBubbleFollowSprite(spriteHandler, speakerSprite, camera, config);
			speechBubbleSprite.AddAnimator(speechBubbleFollowSprite);
			// The printer gets this line's short and long pause tables plus EventValues, which
			// callers can set through the public property.
			SpeechBubblePrinter speechBubblePrinter = new SpeechBubblePrinter(spriteHandler, speechBubbleSprite, (TextureSprite)speakerSprite, printInformation.pauseValues, printInformation.longPauseValues, EventValues);
			speechBubbleSprite.AddAnimator(speechBubblePrinter);
			if (config.instant)
			{
				speechBubblePrinter.FinishInstantly();
			}
			SpeechBubbleDestroyer speechBubbleDestroyer;
			// A timed bubble prints with a character delay of 1. With noStop, onFinish is raised
			// right away so the queue continues while the bubble stays until its timer ends;
			// without noStop, the destroyer is also given the speaker sprite.
			if (speechTimer != 0)
			{
				speechBubblePrinter.SetCharDelay(1);
				if (config.noStop)
				{
					speechBubbleDestroyer = new SpeechBubbleDestroyer(spriteHandler, heroSprite, speechTimer, noStop: true);
					speechBubbleDestroyer.onFinish += bubbleDestroyed;
					speechBubbleSprite.AddAnimator(speechBubbleDestroyer);
					onFinish(this, new EventFinishedArgs());
				}
				else
				{
					speechBubbleDestroyer = new SpeechBubbleDestroyer(spriteHandler, heroSprite, speechTimer, noStop: false, speakerSprite);
					speechBubbleDestroyer.onFinish += bubbleDestroyed;
					speechBubbleSprite.AddAnimator(speechBubbleDestroyer);
				}
				// Only timed destroyers get a reference to the queue.
				speechBubbleDestroyer.thisQueue = thisQueue;
			}
			else
			{
				speechBubbleDestroyer = new SpeechBubbleDestroyer(spriteHandler, heroSprite);
				speechBubbleDestroyer.onFinish += bubbleDestroyed;
				speechBubbleSprite.AddAnimator(speechBubbleDestroyer);
			}
			if (speechBubbleDestroyer != null)
			{
				speechBubbleDestroyer.noSkip = config.noSkip;
				// The tweener holds the destroyer and printer built above, and is added last of
				// the four animators.
				SpeechBubbleTweener speechBubbleTweener = new SpeechBubbleTweener(base.level, speechBubbleSprite);
				speechBubbleTweener.destroyer = speechBubbleDestroyer;
				speechBubbleTweener.printer = speechBubblePrinter;
				speechBubbleSprite.AddAnimator(speechBubbleTweener);
			}
			// Records the speaker on the queue; the as-cast leaves null if the speaker is not a
			// TextureSprite.
			thisQueue.CurrentSprite = (speakerSprite as TextureSprite);
		}

		/// <summary>
		/// Called by the destroyer, or directly when a gunner line is skipped. It stores this
		/// bubble as the queue's previous one, raises onFinish unless noStop (in the timed noStop
		/// case onFinish was already raised in createEvent), and then destroys the event.
		/// </summary>
		public void bubbleDestroyed(object o, EventFinishedArgs e)
		{
			thisQueue.PreviousSpeechBubble = new PreviousSpeechBubble(this);
			if (!config.noStop)
			{
				onFinish(this, e);
			}
			destroy();
		}

		/// <summary>
		/// Per-line print settings. Null inputs become empty collections, so createEvent can read
		/// colorSwitches.Length and pass the dictionaries on without null checks.
		/// </summary>
		private class PrintInformation
		{
			public readonly Dictionary<int, int> pauseValues;

			public readonly Dictionary<int, int> longPauseValues;

			public readonly int[] colorSwitches;

			public PrintInformation()
			{
				pauseValues = new Dictionary<int, int>();
				longPauseValues = new Dictionary<int, int>();
				colorSwitches = new int[0];
			}

			public PrintInformation(Dictionary<int, int> pauseValues, Dictionary<int, int> longPauseValues, int[] colorSwitches)
			{
				this.pauseValues = pauseValues ?? new Dictionary<int, int>();
				this.longPauseValues = longPauseValues ?? new Dictionary<int, int>();
				this.colorSwitches = colorSwitches ?? new int[0];
			}
		}
	}
	/// <summary>
	/// Value-type settings for one bubble. Because it is a struct, changes through Override or the
	/// setters only stick on the variable they are called on.
	/// </summary>
	public struct SpeechBubbleConfig
	{
		public bool instant;

		public bool hideContinueArrow;

		public bool hideArrow;

		public bool noStop;

		public bool noSkip;

		public bool StaticPlacement;

		public bool JustFollowSprite;

		public Option<Color> BaseColor;

		public Option<Color> HighlightColor;

		private bool _noBackground;

		private Color _fixedTextColor;

		public Vector2 StaticPositionOffset;

		public bool NoBackground
		{
			get
			{
				return _noBackground;
			}
			private set
			{
				_noBackground = value;
			}
		}

		public Color FixedTextColor
		{
			get
			{
				return _fixedTextColor;
			}
			private set
			{
				_fixedTextColor = value;
			}
		}

		/// <summary>
		/// Each flag, the fixed colour and the offset go through OrElse with the current value as
		/// fallback. BaseColor and HighlightColor are copied straight from the override, so an
		/// override after Reset or RemoveBaseColor sets them to default(Option&lt;Color&gt;).
		/// </summary>
		public void Override(SpeechBubbleConfigOverride configOverride)
		{
			instant = configOverride.instant.OrElse(instant);
			hideContinueArrow = configOverride.hideContinueArrow.OrElse(hideContinueArrow);
			hideArrow = configOverride.hideArrow.OrElse(hideArrow);
			noStop = configOverride.noStop.OrElse(noStop);
			noSkip = configOverride.noSkip.OrElse(noSkip);
			StaticPlacement = configOverride.StaticPlacement.OrElse(StaticPlacement);
			JustFollowSprite = configOverride.JustFollowSprite.OrElse(JustFollowSprite);
			NoBackground = configOverride.NoBackground.OrElse(NoBackground);
			FixedTextColor = configOverride.FixedTextColor.OrElse(FixedTextColor);
			StaticPositionOffset = configOverride.StaticPositionOffset.OrElse(StaticPositionOffset);
			BaseColor = configOverride.BaseColor;
			HighlightColor = configOverride.HighlightColor;
		}

		/// <summary>
		/// Sets NoBackground and FixedTextColor together; they are only read together, when
		/// createEvent builds the renderer.
		/// </summary>
		public void SetNoBackgroundAndTextColor(Color color)
		{
			NoBackground = true;
			FixedTextColor = color;
		}
	}
	/// <summary>
	/// Holds optional replacements for SpeechBubbleConfig fields. The setters below fill single
	/// options, and Reset clears them all back to default before the next bubble's settings are
	/// gathered.
	/// </summary>
	public class SpeechBubbleConfigOverride
	{
		public Option<bool> instant;

		public Option<bool> hideContinueArrow;

		public Option<bool> hideArrow;

		public Option<bool> noStop;

		public Option<bool> noSkip;

		public Option<bool> StaticPlacement;

		public Option<bool> JustFollowSprite;

		public Option<Color> BaseColor;

		public Option<Vector2> StaticPositionOffset;

		public Option<bool> NoBackground { get; private set; }

		public Option<Color> FixedTextColor { get; private set; }

		public Option<Color> HighlightColor { get; private set; }

		public void SetInstant(bool val)
		{
			instant = val;
		}

		public void SetHideContinueArrow(bool val)
		{
			hideContinueArrow = val;
		}

		public void SetHideArrow(bool val)
		{
			hideArrow = val;
		}

		public void SetNoStop(bool val)
		{
			noStop = val;
		}

		public void SetNoSkip(bool val)
		{
			noSkip = val;
		}

		public void SetJustFollowSprite(bool val)
		{
			JustFollowSprite = val;
		}

		/// <summary>
		/// Clears every option, including the three with private setters, so the next Override
		/// applies only what is set again afterwards.
		/// </summary>
		public void Reset()
		{
			instant = default(Option<bool>);
			hideContinueArrow = default(Option<bool>);
			hideArrow = default(Option<bool>);
			noStop = default(Option<bool>);
			noSkip = default(Option<bool>);
			StaticPlacement = default(Option<bool>);
			JustFollowSprite = default(Option<bool>);
			BaseColor = default(Option<Color>);
			NoBackground = default(Option<bool>);
			FixedTextColor = default(Option<Color>);
			HighlightColor = default(Option<Color>);
			StaticPositionOffset = default(Option<Vector2>);
		}

		/// <summary>
		/// Clears only the base colour. Override copies it without a fallback, so the config's base
		/// colour is cleared too.
		/// </summary>
		public void RemoveBaseColor()
		{
			BaseColor = default(Option<Color>);
		}

		public void SetBaseColor(Color baseColor)
		{
			BaseColor = baseColor;
		}

		public void SetHighlightColor(Color highlight)
		{
			HighlightColor = highlight;
		}

		public void SetNoBackgroundAndTextColor(Color color)
		{
			NoBackground = true;
			FixedTextColor = color;
		}

		/// <summary>
		/// Sets the flag and the offset together, so static placement always comes with its offset.
		/// </summary>
		public void SetStaticPlacement(float x, float y)
		{
			StaticPlacement = true;
			StaticPositionOffset = new Vector2(x, y);
		}
	}
	/// <summary>
	/// Turns a named sprite to face right or left by setting its SpriteEffects.
	/// </summary>
	public class SpriteDirectionEvent : GameEvent
	{
		[EventDebuggerDisplay]
		private string spriteName;

		[EventDebuggerDisplay]
		private bool faceRight;

		public override event EventFinishedHandler onFinish;

		public SpriteDirectionEvent(EventQueue thisQueue, string spriteName, bool faceRight)
			: base(thisQueue)
		{
			this.spriteName = spriteName;
			this.faceRight = faceRight;
		}

		public override void createEvent()
		{
			base.createEvent();
			Sprite sprite = thisQueue.GetSprite(spriteName);
			// Facing left uses a horizontal flip; facing right uses no effect.
			if (!faceRight)
			{
				sprite.flipped = SpriteEffects.FlipHorizontally;
			}
			else
			{
				sprite.flipped = SpriteEffects.None;
			}
			onFinish(this, new EventFinishedArgs());
			destroy();
		}
	}
	/// <summary>
	/// Flips a sprite to face another sprite, or to face away from it when isOpposite is set.
	/// </summary>
	public class SpriteFlipTowardsEvent : GameEvent
	{
		[EventDebuggerDisplay]
		private string spriteName;

		[EventDebuggerDisplay]
		private string targetName;

		[EventDebuggerDisplay]
		private bool isOpposite;

		public override event EventFinishedHandler onFinish;

		public SpriteFlipTowardsEvent(EventQueue thisQueue, string spriteName, string targetName, bool isOpposite)
			: base(thisQueue)
		{
			this.spriteName = spriteName;
			this.targetName = targetName;
			this.isOpposite = isOpposite;
		}

		public override void createEvent()
		{
			base.createEvent();
			Sprite turningSprite = thisQueue.GetSprite(spriteName);
			Sprite targetSprite = thisQueue.GetSprite(targetName);
			// A target strictly left of the sprite sets IsFlipped true, and isOpposite inverts
			// this. For example, sprite X 100 and target X 40 give true, or false with isOpposite.
			// Equal X counts as the right side, so IsFlipped becomes false, or true with
			// isOpposite.
			if (targetSprite.X < turningSprite.X)
			{
				if (isOpposite)
				{
					turningSprite.IsFlipped = false;
				}
				else
				{
					turningSprite.IsFlipped = true;
				}
			}
			else if (isOpposite)
			{
				turningSprite.IsFlipped = true;
			}
			else
			{
				turningSprite.IsFlipped = false;
			}
			onFinish(this, new EventFinishedArgs());
			destroy();
		}
	}
}
