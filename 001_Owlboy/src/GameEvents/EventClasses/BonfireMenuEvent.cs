/*
 * Runs a topic menu for a speaking sprite and jumps the event queue to the label of the picked
 * topic. createEvent builds a TopicPicker on the speaker from the parallel texts and labels arrays
 * and enables the cutscene crosshair; the picker shows one topic at a time in a slow speech bubble
 * flanked by arrows, cycles with the direction inputs, and on select calls GoToLabel. BonfireMenu
 * is a second picker that lists every option as clickable text and reports a choice through
 * PickedItem, which also flags the label as read.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.Localization;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameEvents.EventClasses
{
	public class BonfireMenuEvent : GameEvent
	{
		private class TopicPicker : SpriteAnimator
		{
			private struct Topic
			{
				public readonly string name;

				public readonly string label;

				public readonly bool isWholeSentence;

				public Topic(string name, string label, bool isWholeSentence)
				{
					this.name = name;
					this.label = label;
					this.isWholeSentence = isWholeSentence;
				}
			}

			private readonly BonfireMenuEvent eventController;

			private readonly List<Topic> topics;

			private readonly TextureSprite up;

			private readonly TextureSprite down;

			private Speech speech;

			private int index;

			/// <summary>
			/// Starts at -1 so the first Update sees a change and shows topic 0.
			/// </summary>
			private int lastIndex;

			private int bobbingDelay;

			/// <summary>
			/// True until the first topic is shown, which then gets wording 0 in Embellish unless
			/// it is a whole sentence.
			/// </summary>
			private bool isFirstTopic;

			public TopicPicker(Level level, TextureSprite self, BonfireMenuEvent eventController)
				: base(level, self)
			{
				this.eventController = eventController;
				topics = new List<Topic>();
				isFirstTopic = true;
				lastIndex = -1;
				up = TextureSprite.CreateSprite(level, "Menus\\arrowL_9x14", 9, 14, self.X, self.Y, level.topmostLayer, true);
				up.setOriginMiddle();
				up.SetCollisionDefinition(-8, -8, 16, 16);
				down = TextureSprite.CreateSprite(level, "Menus\\arrowR_9x14", 9, 14, self.X, self.Y, level.topmostLayer, true);
				down.setOriginMiddle();
				down.SetCollisionDefinition(-8, -8, 16, 16);
			}

			public void AddTopic(string name, string label, bool isWholeSentence)
			{
				topics.Add(new Topic(name, label, isWholeSentence));
			}

			public override void Update(Sprite parent)
			{
				base.Update(parent);
				GameMovements.Input state = GameMovements.Input.State;
				// Down and Right step forward, Up and Left step back; opposite presses in one
				// frame cancel out.
				if (state.DownPressed)
				{
					index++;
				}
				if (state.UpPressed)
				{
					index--;
				}
				if (state.LeftPressed)
				{
					index--;
				}
				if (state.RightPressed)
				{
					index++;
				}
				// Wraps around: with 3 topics, stepping past 2 gives 0 and stepping below 0 gives
				// 2.
				if (index > topics.Count - 1)
				{
					index = 0;
				}
				if (index < 0)
				{
					index = topics.Count - 1;
				}
				if (index != lastIndex)
				{
					bool first = isFirstTopic;
					isFirstTopic = false;
					lastIndex = index;
					if (speech != null)
					{
						speech.Remove();
					}
					Topic shownTopic = topics[index];
					// The embellished text is itself passed to the localizer as the lookup key.
					string key = Embellish(shownTopic, first);
					TextureSprite textureSprite = TextureSprite.CreateSprite(level, "white", 32, 32, base.self.Pos, level.topmostLayer);
					textureSprite.Visible = false;
					string text = Localizer.Lang.GetString(key);
					SlowSpeech slowSpeech = new SlowSpeech(level, textureSprite, text, -1);
					slowSpeech.delayPerChar = 2;
					speech = slowSpeech;
					// The bubble sits one speaker height up; the arrows go at its Y offset minus
					// 17, 12 and 14 beyond its half-width, so a 100-wide bubble puts them 62 left
					// and 64 right of its centre.
					speech.SetOffset(0, -base.self.Height);
					int xOffset = speech.XOffset;
					int arrowY = speech.YOffset - 17;
					up.SetPosition(speech.self.Pos.WithOffset(xOffset - speech.Width / 2 - 12, arrowY));
					down.SetPosition(speech.self.Pos.WithOffset(xOffset + speech.Width / 2 + 14, arrowY));
				}
				bool isSelectPressed = (state.XPressed || state.APressed) ? true : false;
				if (GameMovements.Input.mouseControl)
				{
					level.guiUpdater.SetTooltipRightTop("select", "mouseLeft", "", true, false, false);
					level.guiUpdater.SetTooltipRight("next", "key", "d", true, false, true);
					level.guiUpdater.SetTooltipLeft("previous", "key", "a", true, false, true);
				}
				else
				{
					level.guiUpdater.SetTooltipRightTop("select", "A", "", true, false, false);
					level.guiUpdater.SetTooltipRight("next", "Right", "", true, false, true);
					level.guiUpdater.SetTooltipLeft("previous", "Left", "", true, false, true);
				}
				// Selecting removes the bubble, jumps the queue through the event, and schedules
				// Remove via Delay with 1 rather than removing the picker in this Update.
				if (isSelectPressed)
				{
					if (speech != null)
					{
						speech.Remove();
					}
					Topic pickedTopic = topics[index];
					eventController.GoToLabel(pickedTopic.label);
					Delay(1, Remove);
				}
				// Every 20 updates both arrows toggle one pixel toward the bubble and back, which
				// makes them bob.
				bobbingDelay--;
				if (bobbingDelay <= 0)
				{
					up.offsetX = up.offsetX == 1 ? 0 : 1;
					down.offsetX = down.offsetX == -1 ? 0 : -1;
					bobbingDelay = 20;
				}
			}

			private void Remove()
			{
				self.RemoveAnimator<TopicPicker>();
				up.destroy();
				down.destroy();
			}

			private string Embellish(Topic topic, bool first = false)
			{
				// The first shown topic uses wording 0 and later ones pick at random; a
				// whole-sentence topic overrides both and shows its name unchanged.
				int wording = first ? 0 : Utility.Randomize(6);
				if (topic.isWholeSentence)
				{
					wording = 6;
				}
				switch (wording)
				{
				case 0:
					return Localizer.Lang.GetString("You want me to tell you about ") + topic.name + "?";
				case 1:
				case 2:
				case 3:
					return Capitalize(topic.name) + "?";
				case 4:
					return Localizer.Lang.GetString("How about ") + topic.name + "?";
				case 5:
					return Localizer.Lang.GetString("Um... ") + Capitalize(topic.name) + "?";
				case 6:
					return topic.name;
				default:
					return Capitalize(topic.name) + "?";
				}
			}

			/// <summary>
			/// Upper-cases only the first character with invariant rules, so "fishing" becomes
			/// "Fishing"; an empty string is returned unchanged.
			/// </summary>
			private string Capitalize(string str)
			{
				if (str.Length == 0)
				{
					return str;
				}
				char[] array = str.ToCharArray();
				char c = char.ToUpperInvariant(array[0]);
				array[0] = c;
				return new string(array);
			}
		}

		/// <summary>
		/// Keeps the keyboard or pad selection: Up and Down move an index that wraps, and only the
		/// item at it is highlighted; under mouse control this is skipped and each item sets its
		/// own highlight from hover.
		/// </summary>
		public class BonfireMenu : SpriteAnimator
		{
			private class BonfireMenuItem : SpriteAnimator
			{
				private readonly BonfireMenu controller;

				private readonly string displayText;

				private readonly string label;

				private readonly Font font;

				private readonly Texture2D white;

				private readonly int origY;

				/// <summary>
				/// Moves toward 1 while hovered and toward 0 otherwise in steps of 0.2, so it takes
				/// five updates; it drives the lift and the underline.
				/// </summary>
				private float hoverRatio;

				public bool IsUnread;

				public bool Highlighted;

				public int OffsetY;

				public BonfireMenuItem(Level level, TextureSprite self, string displayText, string label, BonfireMenu controller)
					: base(level, self)
				{
					this.controller = controller;
					this.displayText = displayText;
					this.label = label;
					white = TextureHandler.GetTexture("white", _spriteHandler.GameScreen.LoadHandle);
					font = TextureHandler.GetFont("SpriteFont1", _spriteHandler.GameScreen.LoadHandle);
					origY = self.Y;
					Vector2 textSize = font.MeasureString(displayText);
					// Two pixels are added because the outline is drawn one pixel either side of
					// text placed at (1, 1).
					self.Width = (int)textSize.X + 2;
					self.Height = (int)textSize.Y + 2;
					self.SetDestinationRectBounds(self.Width, self.Height);
					GeneratedSpriteRenderer generatedSpriteRenderer = new GeneratedSpriteRenderer(_spriteHandler, self, (int)textSize.X + 2, (int)textSize.Y + 2)
					{
						GenerateFunction = Generate,
						DrawFunction = Draw
					};
					self.SpriteRenderer = generatedSpriteRenderer;
					self.setOriginMiddle();
					self.UpdateOffscreen = true;
					self.Visible = true;
					self.Alpha = 0f;
					Rectangle rectangle = Vector2.Zero.WithInflate(textSize / 2f).WithInflate(0, 4);
					self.SetCollisionDefinition(rectangle);
				}

				public override void Update(Sprite parent)
				{
					base.Update(parent);
					if (!active)
					{
						return;
					}
					GameMovements.Input state = GameMovements.Input.State;
					if (GameMovements.Input.mouseControl)
					{
						// The mouse can only highlight an item once its Alpha exceeds 0.1, which
						// from 0 in 0.02 steps takes six updates.
						Highlighted = self.Alpha > 0.1f && self.collisionRect.Contains(GameMovements.Input.adjustedMousePos.AsPoint());
					}
					hoverRatio = Utility.StepTowards(hoverRatio, 0.2f, Highlighted ? 1 : 0);
					// Picking reacts to the release of X or A, not to the press.
					if (Highlighted && (state.XReleased || state.AReleased))
					{
						controller.PickedItem(label);
					}
					// Alpha eases toward 1 when highlighted and 0.5 otherwise, so going from 0 to
					// 0.5 takes 25 updates; offsetY lifts the item up to 4 pixels with hoverRatio.
					float target = Highlighted ? 1f : 0.5f;
					self.Y = origY + OffsetY;
					self.Alpha = Utility.StepTowards(self.Alpha, 0.02f, target);
					self.offsetY = (int)Tween.ByFunction(0f, -4f, hoverRatio, Tween.EaseOutSine);
				}

				private void Generate(ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer renderer)
				{
					Vector2 textPos = Vector2.One;
					Color outlineColor = Color.Black;
					Color textColor = (IsUnread ? Color.Yellow : Color.White);
					// Draws the text four times in black, shifted one pixel left, right, up and
					// down, then once on top in its colour to form an outline.
					spriteBatch.GraphicsDevice.Clear(Color.Transparent);
					spriteBatch.DrawStringIgnoreScale(font, displayText, textPos.WithOffset(-1f, 0f), outlineColor);
					spriteBatch.DrawStringIgnoreScale(font, displayText, textPos.WithOffset(1f, 0f), outlineColor);
					spriteBatch.DrawStringIgnoreScale(font, displayText, textPos.WithOffset(0f, -1f), outlineColor);
					spriteBatch.DrawStringIgnoreScale(font, displayText, textPos.WithOffset(0f, 1f), outlineColor);
					spriteBatch.DrawStringIgnoreScale(font, displayText, textPos, textColor);
				}

				private void Draw(ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer renderer)
				{
					renderer.DrawSprite(spriteBatch, self, 0, 0);
					// The underline is one pixel high and seven below the item's position, its
					// half-width eased up to 40% of the width (20 for a 50-wide item at full
					// hover), and it shares the item's alpha.
					int underlineHalfWidth = (int)Tween.ByFunction(0f, self.Width * 0.4f, hoverRatio, Tween.EaseOutSine);
					Rectangle destinationRectangle = self.Pos.WithInflate(underlineHalfWidth, 0f).WithHeight(1).WithOffset(0, 7);
					Rectangle value = new Rectangle(0, 0, 32, 32);
					spriteBatch.Draw(white, destinationRectangle, value, new Color(255, 0, 0, self.AlphaAsByte));
				}
			}

			private readonly List<BonfireMenuItem> menuItems;

			private readonly BonfireMenuEvent controller;

			private int index;

			public BonfireMenu(Level level, TextureSprite self, BonfireMenuEvent controller)
				: base(level, self)
			{
				this.controller = controller;
				menuItems = new List<BonfireMenuItem>();
				self.Visible = false;
			}

			public override void Update(Sprite parent)
			{
				base.Update(parent);
				if (GameMovements.Input.mouseControl)
				{
					return;
				}
				GameMovements.Input state = GameMovements.Input.State;
				if (state.DownPressed)
				{
					index++;
				}
				if (state.UpPressed)
				{
					index--;
				}
				if (index < 0)
				{
					index = menuItems.Count - 1;
				}
				if (index > menuItems.Count - 1)
				{
					index = 0;
				}
				// Only the item at index stays highlighted; all others are cleared.
				for (int i = 0; i < menuItems.Count; i++)
				{
					menuItems[i].Highlighted = i == index;
				}
			}

			public void PickedItem(string label)
			{
				// Setting the label's flag to 1 means the item is no longer shown as unread the
				// next time it is built.
				level.Flags[label] = 1;
				controller.GoToLabel(label);
				foreach (BonfireMenuItem menuItem in menuItems)
				{
					menuItem.self.destroy();
				}
				self.destroy();
			}

			public void AddMenuItem(string text, string label)
			{
				// Items stack upward: the first sits 64 above the menu and each next one 20
				// higher, so the third is 104 above.
				TextureSprite textureSprite = TextureSprite.CreateSprite(level, "sprite", 32, 32, self.X, self.Y - 64 - 20 * menuItems.Count, self.Layer, true);
				BonfireMenuItem bonfireMenuItem = new BonfireMenuItem(level, textureSprite, text, label, this)
				{
					IsUnread = (level.Flags[label] <= 0)
				};
				textureSprite.AddAnimator(bonfireMenuItem);
				menuItems.Add(bonfireMenuItem);
			}
		}

		private readonly string[] texts;

		private readonly string[] labels;

		private readonly string speaker;

		public override event EventFinishedHandler onFinish;

		public BonfireMenuEvent(EventQueue thisQueue, string speaker, string[] texts, string[] labels)
			: base(thisQueue)
		{
			this.texts = texts;
			this.labels = labels;
			this.speaker = speaker;
		}

		public override void createEvent()
		{
			base.createEvent();
			TextureSprite textureSprite = (TextureSprite)thisQueue.GetSprite(speaker);
			TopicPicker topicPicker = new TopicPicker(level, textureSprite, this);
			// texts and labels are parallel, so labels needs at least as many entries as texts.
			for (int i = 0; i < texts.Length; i++)
			{
				string topicName = texts[i];
				string topicLabel = labels[i];
				bool isWholeSentence = false;
				// A leading * marks a whole-sentence topic; TrimStart removes every leading *, so
				// "**Hi" becomes "Hi".
				if (topicName.StartsWith("*"))
				{
					topicName = topicName.TrimStart('*');
					isWholeSentence = true;
				}
				topicPicker.AddTopic(topicName, topicLabel, isWholeSentence);
			}
			textureSprite.AddAnimator(topicPicker);
			level.cam.EnableCrosshairInCutscene = true;
		}

		/// <summary>
		/// Called by the picker when a topic is chosen; it turns the crosshair off and makes the
		/// jump before onFinish is raised and the event is destroyed.
		/// </summary>
		public void GoToLabel(string label)
		{
			level.cam.EnableCrosshairInCutscene = false;
			thisQueue.JumpToLine(label);
			this.onFinish(this, new EventFinishedArgs());
			destroy();
		}
	}
}
