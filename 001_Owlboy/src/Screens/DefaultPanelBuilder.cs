/*
 * Builds the debug overlay's widgets: a fixed toolbar whose buttons open windows, and editor
 * windows built by reflection that list a class's or object's public members with an input for
 * each. A window builder asks FindMembers for fields and properties that pass CheckEditable, sorts
 * them by name and hands each to CreateInputFromField or CreateInputFromProperty.
 * CreateInputFromInfo then picks a widget by member type, and the Edit* handlers write user input
 * back through SetFieldOrPropertyValue. Every window goes to the screen through
 * parentScreen.AddTopLevelWidget. Other windows tally coin spawners, edit game flags, toggle
 * layers and control pausing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.SavedGames;
using Microsoft.Xna.Framework;
using static GamedevUtility.Option;
using static GamedevUtility.Utility;
using Microsoft.Xna.Framework.Input;

namespace Owlboy.Screens
{
    /// <summary>
    /// Holds the level and sprite handler given at construction; every widget it creates is built
    /// with spriteHandler.LoadHandle, and windows close through ClosePanel or, for the whole
    /// screen, CloseScreen.
    /// </summary>
    public class DefaultPanelBuilder : DebugPanelBuilder
    {
        private const BindingFlags InstanceFlags = BindingFlags.Public | BindingFlags.Instance;
        private const BindingFlags StaticFlags = BindingFlags.Public | BindingFlags.Static;

        /// <summary>
        /// Maps each editor window's scroll panel to the members that got an input in it; an entry
        /// is added for every class or object window, and the Edit* handlers index it with the
        /// input's parent widget.
        /// </summary>
        private readonly Dictionary<Widget, List<MemberInfo>> panels;

        private readonly Level level;

        private readonly SpriteHandler spriteHandler;

        /// <summary>
        /// Font name passed to the headline label at the top of each window.
        /// </summary>
        const string HeadlineFont = "GulimBold";

        /// <summary>
        /// Stores the collaborators only; no widgets are built until GetDefaultMenu or a window
        /// builder runs.
        /// </summary>
        public DefaultPanelBuilder(SpriteHandler spriteHandler, Level level, DebugScreen parentScreen)
        {
            this.spriteHandler = spriteHandler;
            this.level = level;
            this.parentScreen = parentScreen;

            panels = new Dictionary<Widget, List<MemberInfo>>();
        }

        /// <summary>
        /// Builds the top toolbar as one non-movable, non-resizable panel and returns it as the
        /// only list element; each button's click opens a window or changes play state.
        /// </summary>
        public override List<Widget> GetDefaultMenu()
        {
            // The bar spans a width of 1280 and a height of 70; the return button below is
            // anchored to this panel's right edge.
            var panel = new TopLevelPanel(spriteHandler, level, this, width: 1280, height: 70);
            panel.SetPadding(0, 5);
            panel.SetMargins(0, 2);
            panel.Moveable = false;
            panel.Resizeable = false;

            var spriteSearchLabel = new Label(spriteHandler.LoadHandle, panel, "Find sprite:");
            spriteSearchLabel.Move(10, 0);
            spriteSearchLabel.SetMargins(0, 10);

            var spriteSearch = new Textbox(spriteHandler.LoadHandle, panel);
            // Controls are chained left to right, each placed 10 pixels past the previous
            // control's bounding right edge, so the creation order fixes the layout and a
            // control's predecessor must already be sized before it is moved.
            spriteSearch.Move(spriteSearchLabel.BoundingRect.Right + 10, 0);
            spriteSearch.EnterPressed += (o, sender) =>
            {
                SearchForSprite(spriteSearch.Text);
            };
            // Starts selected so typing goes straight into the search box; Enter looks up a sprite
            // whose ID equals the typed text exactly.
            spriteSearch.Selected = true;
            spriteSearch.SetMargins(0, 2);


            var gameInfoButton = new Button(spriteHandler.LoadHandle, panel, "GameInfo");
            gameInfoButton.Move(spriteSearch.BoundingRect.Right + 10, 0);
            gameInfoButton.Clicked += (o, sender) =>
            {
                CreateGameInfoWindow();
            };
            gameInfoButton.SetMargins(0, 0);

            var unlocksButton = new Button(spriteHandler.LoadHandle, panel, "Unlocks");
            unlocksButton.Move(gameInfoButton.BoundingRect.Right + 10, 0);
            unlocksButton.Clicked += (o, sender) =>
            {
                CreateUnlocksWindow();
            };
            unlocksButton.SetMargins(0, 0);

            var optionsButton = new Button(spriteHandler.LoadHandle, panel, "Options");
            optionsButton.Move(unlocksButton.BoundingRect.Right + 10, 0);
            optionsButton.Clicked += (o, sender) =>
            {
                CreateOptionsWindow();
            };
            optionsButton.SetMargins(0, 0);

            var flagsButton = new Button(spriteHandler.LoadHandle, panel, "Flags");
            flagsButton.Move(optionsButton.BoundingRect.Right + 10, 0);
            flagsButton.Clicked += (o, sender) =>
            {
                CreateFlagsWindow();
            };
            flagsButton.SetMargins(0, 0);

            var lockMouseButton = new Button(spriteHandler.LoadHandle, panel, "Lock cursor");
            lockMouseButton.Move(flagsButton.BoundingRect.Right + 10, 0);
            lockMouseButton.Clicked += (o, sender) =>
            {
                // Flips the saved option each click; the button text stays "Lock cursor" in both
                // states.
                GameInfo.Options.KeepMouseInsideWindow = !GameInfo.Options.KeepMouseInsideWindow;
            };
            lockMouseButton.SetMargins(0, 0);

            var coinsButton = new Button(spriteHandler.LoadHandle, panel, "Coins");
            coinsButton.Move(lockMouseButton.BoundingRect.Right + 10, 0);
            coinsButton.Clicked += (o, sender) =>
            {
                CreateCoinsWindow();
            };
            coinsButton.SetMargins(0, 0);

            var graphicsButton = new Button(spriteHandler.LoadHandle, panel, "Graphics");
            graphicsButton.Move(coinsButton.BoundingRect.Right + 10, 0);
            graphicsButton.Clicked += (o, sender) =>
            {
                CreateGraphicsWindow();
            };
            graphicsButton.SetMargins(0, 0);

            var debugButton = new Button(spriteHandler.LoadHandle, panel, "Debug");
            debugButton.Move(graphicsButton.BoundingRect.Right + 10, 0);
            debugButton.Clicked += (o, sender) =>
            {
                CreateDebugInfoWindow();
            };
            debugButton.SetMargins(0, 0);

            var layersButton = new Button(spriteHandler.LoadHandle, panel, "Layers");
            layersButton.Move(debugButton.BoundingRect.Right + 10, 0);
            layersButton.Clicked += (o, sender) =>
            {
                CreateLayersWindow();
            };
            debugButton.SetMargins(0, 0);

            var playButton = new Button(spriteHandler.LoadHandle, panel, "Play");
            playButton.Move(layersButton.BoundingRect.Right + 10, 0);
            playButton.Clicked += (o, sender) =>
            {
                PlayGameInBackground();
            };
            layersButton.SetMargins(0, 0);

            var advanceFrameButton = new Button(spriteHandler.LoadHandle, panel, "Advance frame");
            advanceFrameButton.Move(playButton.BoundingRect.Right + 10, 0);
            advanceFrameButton.Clicked += (o, sender) =>
            {
                PlaySingleFrame();
            };
            playButton.SetMargins(0, 0);

            var pauseButton = new Button(spriteHandler.LoadHandle, panel, "Pause");
            pauseButton.Move(advanceFrameButton.BoundingRect.Right + 10, 0);
            pauseButton.Clicked += (o, sender) =>
            {
                Pause();
            };
            advanceFrameButton.SetMargins(0, 0);

            var returnButton = new Button(spriteHandler.LoadHandle, panel, "Return to game");
            // Placed by the panel's right edge rather than by the chain: right edge minus the
            // button's own width minus 30.
            returnButton.Move(panel.BoundingRect.Right - returnButton.BoundingRect.Width - 30, 0);
            returnButton.Clicked += CloseScreen;
            returnButton.SetMargins(0, 0);


            // Returns only the outer panel; its child widgets are reached through it.
            return new List<Widget> { panel };
        }

        /// <summary>
        /// Builds an editor for the public static members of a type, such as GameInfo or DebugInfo;
        /// no instance is involved, so null is passed as the target when reading and writing.
        /// </summary>
        public List<Widget> GetInterfaceFromClass(Type @class)
        {
            // FindMembers calls CheckEditable for each member and passes the type itself as the
            // filter criteria, which CheckEditable casts back to Type.
            var memberFilter = new MemberFilter(CheckEditable);
            var bindingFlags = BindingFlags.Public | BindingFlags.Static;
            var filteredList =
                @class.FindMembers(MemberTypes.Field | MemberTypes.Property, bindingFlags, memberFilter,
                    @class);

            // The parentless 200 by 530 panel becomes a top-level window once the caller adds it
            // to the screen.
            var panel = new Panel(spriteHandler.LoadHandle, null, 200, 530);
            panel.SetMargins(2, 2);

            var headerLabel = new Label(spriteHandler.LoadHandle, panel, @class.Name + " members:", HeadlineFont);

            var scroller = new ScrollablePanel(spriteHandler.LoadHandle, panel, 150, 400);
            scroller.SmoothScrolling = true;
            // Letter keys pressed while the list has focus jump the scroll to the first label
            // starting with that letter.
            scroller.KeyUp += GoToLetter;

            var fields = new List<MemberInfo>();
            // Registers this scroller before any input exists, because the Edit* handlers index
            // the dictionary with the input's parent, which is this scroller.
            panels.Add(scroller, fields);
            // Sorting by name keeps the list alphabetical, which is what GoToLetter relies on when
            // it takes the first matching label.
            Array.Sort(filteredList, new MemberInfoComparer());

            foreach (var member in filteredList)
            {
                // The member is looked up again by name to get a typed FieldInfo or PropertyInfo;
                // a field is preferred when both lookups succeed.
                var fieldInfo = @class.GetField(member.Name, bindingFlags);
                var propertyInfo = @class.GetProperty(member.Name, bindingFlags);

                if (fieldInfo != null)
                    CreateInputFromField(scroller, fieldInfo, member.Name, null, fields, bindingFlags);
                else if (propertyInfo != null)
                    CreateInputFromProperty(scroller, propertyInfo, member.Name, null, fields, bindingFlags);
            }

            // Closing only removes the window from the screen; the scroller's dictionary entry
            // stays.
            var closeButton = new Button(spriteHandler.LoadHandle, panel, "Close");
            closeButton.Clicked += (o, sender) => { ClosePanel(panel); };
            return new List<Widget> { panel };
        }

        /// <summary>
        /// Builds an editor for one object, listing its public static members first and then its
        /// public instance members, each group sorted alphabetically inside the same scroller.
        /// </summary>
        public List<Widget> GetInterfaceFromObject(object obj, string headline = null)
        {
            var memberFilter = new MemberFilter(CheckEditable);
            var localType = obj.GetType();

            // Static and instance members are fetched separately because statics are read and
            // written with a null target while instance members use obj.
            var filteredListInstance = localType.FindMembers(
                MemberTypes.Field | MemberTypes.Property,
                BindingFlags.Instance | BindingFlags.Public, memberFilter, localType);

            var filteredListStatic = localType.FindMembers(
                MemberTypes.Field | MemberTypes.Property,
                BindingFlags.Static | BindingFlags.Public, memberFilter, localType);


            var panel = new Panel(spriteHandler.LoadHandle, null, 200, 530);
            panel.SetMargins(2, 2);

            // With no headline given, the window shows the type name, or a TextureSprite's
            // spriteID when that ID is set; for example, a TextureSprite with ID "door" is titled
            // "door".
            if (headline == null)
            {
                headline = localType.Name;
                var tryCast = obj.TryCast<TextureSprite>();
                if (tryCast.HasValue)
                {
                    var ts = tryCast.Value;
                    if (ts.spriteID.IsNotNull())
                    {
                        headline = ts.spriteID;
                    }
                }
            }

            var headerLabel = new Label(spriteHandler.LoadHandle, panel, headline, HeadlineFont);

            var scroller = new ScrollablePanel(spriteHandler.LoadHandle, panel, 150, 400);
            scroller.SmoothScrolling = true;
            scroller.KeyUp += GoToLetter;

            var fields = new List<MemberInfo>();
            panels.Add(scroller, fields);

            Array.Sort(filteredListStatic, new MemberInfoComparer());

            // Statics are read with StaticFlags and a null target, so an edit here changes the
            // value shared by every instance.
            foreach (var member in filteredListStatic)
            {
                var fieldInfo =
                    localType.GetField(member.Name, StaticFlags);
                var propertyInfo =
                    localType.GetProperty(member.Name, StaticFlags);

                if (fieldInfo != null)
                    CreateInputFromField(scroller, fieldInfo, member.Name, null, fields,
                        StaticFlags);
                else if (propertyInfo != null)
                    CreateInputFromProperty(scroller, propertyInfo, member.Name, null, fields,
                        StaticFlags);
            }

            Array.Sort(filteredListInstance, new MemberInfoComparer());

            foreach (var member in filteredListInstance)
            {
                var fieldInfo =
                    localType.GetField(member.Name, BindingFlags.Instance | BindingFlags.Public);
                var propertyInfo =
                    localType.GetProperty(member.Name, BindingFlags.Instance | BindingFlags.Public);

                // Instance members get obj as the target, so edits go to this one object.
                if (fieldInfo != null)
                    CreateInputFromField(scroller, fieldInfo, member.Name, obj, fields,
                        BindingFlags.Instance | BindingFlags.Public);
                else if (propertyInfo != null)
                    CreateInputFromProperty(scroller, propertyInfo, member.Name, obj, fields,
                        BindingFlags.Instance | BindingFlags.Public);
            }

            var closeButton = new Button(spriteHandler.LoadHandle, panel, "Close");
            closeButton.Clicked += (o, sender) => { ClosePanel(panel); };
            return new List<Widget> { panel };
        }

        /// <summary>
        /// Shows one block per spawner type with its count and coin value, then totals for the
        /// whole level; the dictionary comes from CreateCoinsWindow, where every list is non-empty.
        /// </summary>
        public List<Widget> GetInterfaceFromCoins(Dictionary<Type, List<ICoinSpawner>> coinSpawners)
        {
            var panel = new Panel(spriteHandler.LoadHandle, null, 200, 530);
            panel.SetMargins(2, 2);

            const string headline = "Coin spawners";
            var headerLabel = new Label(spriteHandler.LoadHandle, panel, headline, HeadlineFont);

            var scroller = new ScrollablePanel(spriteHandler.LoadHandle, panel, 150, 400);
            scroller.SmoothScrolling = true;
            scroller.KeyUp += GoToLetter;

            var totalCost = 0;
            var totalCoins = 0;
            var totalRings = 0;
            // The first spawner of each group stands for the whole group, so every spawner of one
            // type is counted as carrying the same coins.
            foreach (var list in coinSpawners.Values)
            {
                var spawner = list.First();
                // The cast requires every ICoinSpawner here to also be a SpriteAnimator, or it
                // throws.
                var spawnerSprite = (SpriteAnimator)spawner;
                var spawnerName = spawnerSprite.GetType().Name;
                var numSpawners = list.Count;

                // Names over 20 characters are cut to their first 20 before display and before the
                // ring check below.
                if (spawnerName.Length > 20)
                    spawnerName = spawnerName.Remove(20);

                var spawnerCopper = spawner.NumCopper;
                var spawnerSilver = spawner.NumSilver;
                var spawnerBlue = spawner.NumBlue;

                // Weights copper 1, silver 2 and blue 5; for example 3 copper, 1 silver and 1 blue
                // give 3 + 2 + 5 = 10 per spawner, and 4 such spawners add 40 to the level total.
                var spawnerValue = spawnerCopper + spawnerSilver * 2 + spawnerBlue * 5;
                var totalSpawnerValue = spawnerValue * numSpawners;

                totalCost += totalSpawnerValue;
                // The four ring type names count their spawners as rings; every other type adds
                // its raw coin count, so the 4 spawners above add (3 + 1 + 1) × 4 = 20 coins.
                if (spawnerName != "Ring" && spawnerName != "RingMovement" && spawnerName != "RingCombo" &&
                    spawnerName != "RingTargetCombo")
                    totalCoins += (spawnerCopper + spawnerSilver + spawnerBlue) * numSpawners;
                else
                    totalRings += numSpawners;

                var spawnerLabel = new Label(spriteHandler.LoadHandle, scroller,
                    $"{spawnerName}: {numSpawners}");
                // Pushes each type's name label 10 pixels down to separate the blocks.
                spawnerLabel.Move(spawnerLabel.Position.X, spawnerLabel.Position.Y + 10);

                var valueLabel = new Label(spriteHandler.LoadHandle, scroller,
                    $"value per {spawnerValue}");
                var amountLabel = new Label(spriteHandler.LoadHandle, scroller,
                    $"{spawnerCopper}c, {spawnerSilver}s, {spawnerBlue}b, total: {totalSpawnerValue}");

                spawnerLabel.Color = Color.Yellow;
            }

            var totalMoneyLabel = new Label(spriteHandler.LoadHandle, scroller,
                $"Total money in level: {totalCost}");
            // An extra 20 pixel gap separates the totals from the last spawner block.
            totalMoneyLabel.Move(totalMoneyLabel.Position.X, totalMoneyLabel.Position.Y + 20);
            totalMoneyLabel.Color = Color.Orange;

            var totalCoinsLabel = new Label(spriteHandler.LoadHandle, scroller,
                $"Total coins spawned: {totalCoins}");
            totalCoinsLabel.Color = Color.Orange;

            var totalRingsLabel = new Label(spriteHandler.LoadHandle, scroller,
                $"Total rings: {totalRings}");
            totalRingsLabel.Color = Color.Orange;

            var closeButton = new Button(spriteHandler.LoadHandle, panel, "Close");
            closeButton.Clicked += (o, sender) => { ClosePanel(panel); };
            return new List<Widget> { panel };
        }

        /// <summary>
        /// Lists every flag as a name label plus an integer box; this scroller is not registered in
        /// the panels dictionary, since flag edits write straight into the GameFlags object.
        /// </summary>
        public List<Widget> GetInterfaceFromGameFlags(GameFlags flags)
        {
            var panel = new Panel(spriteHandler.LoadHandle, null, 200, 530);
            panel.SetMargins(2, 2);

            const string headline = "Flags";
            var headerLabel = new Label(spriteHandler.LoadHandle, panel, headline, HeadlineFont);

            var scroller = new ScrollablePanel(spriteHandler.LoadHandle, panel, 150, 400);
            scroller.SmoothScrolling = true;
            scroller.KeyUp += GoToLetter;

            // Iterates a snapshot list of the flags' key/value pairs, so the inputs show the
            // values as they were when the window was built.
            var flagList = flags.ToList();
            foreach (var flag in flagList)
            {
                CreateInputFromFlag(scroller, flags, flag);
            }

            var closeButton = new Button(spriteHandler.LoadHandle, panel, "Close");
            closeButton.Clicked += (o, sender) => { ClosePanel(panel); };
            return new List<Widget> { panel };
        }

        /// <summary>
        /// Lists sprites as buttons that open their editor, each paired with a button that destroys
        /// the sprite; null entries appear as "null".
        /// </summary>
        public List<Widget> GetInterfaceFromSpriteList(List<Sprite> sprites)
        {
            var panel = new Panel(spriteHandler.LoadHandle, null, 200, 530);
            panel.SetMargins(2, 2);

            const string headline = "Sprites:";
            var headerLabel = new Label(spriteHandler.LoadHandle, panel, headline, HeadlineFont);

            var scroller = new ScrollablePanel(spriteHandler.LoadHandle, panel, 150, 400);
            scroller.SmoothScrolling = true;
            scroller.KeyUp += GoToLetter;

            foreach (var sprite in sprites)
            {
                CreateInputFromSprite(scroller, sprite);
            }

            var closeButton = new Button(spriteHandler.LoadHandle, panel, "Close");
            closeButton.Clicked += (o, sender) => { ClosePanel(panel); };
            return new List<Widget> { panel };
        }

        /// <summary>
        /// Reads the field's current value (static when currentObject is null) and passes it on
        /// with the field's declared type.
        /// </summary>
        private void CreateInputFromField(Widget parent, FieldInfo field, string fieldName,
            object currentObject, List<MemberInfo> fields, BindingFlags bindingFlags)
        {
            var type = field.FieldType;
            var v = field.GetValue(currentObject);
            CreateInputFromInfo(parent, field, fieldName, currentObject, fields, bindingFlags, type, v);
        }

        /// <summary>
        /// Only properties with a public getter and no index parameters get an input; any exception
        /// from the getter or from building the input is caught, so one failing property leaves no
        /// row and the rest of the window is still built.
        /// </summary>
        private void CreateInputFromProperty(Widget parent, PropertyInfo field, string fieldName,
            object currentObject, List<MemberInfo> fields, BindingFlags bindingFlags)
        {
            var type = field.PropertyType;
            if (field.GetGetMethod() != null && field.GetIndexParameters().Length == 0)
                try
                {
                    var v = field.GetValue(currentObject);
                    CreateInputFromInfo(parent, field, fieldName, currentObject, fields, bindingFlags, type, v);
                }
                catch (Exception)
                {
                }
        }

        /// <summary>
        /// Enter writes the box's integer value into the flags under this flag's key; there is no
        /// refresh handler, so outside changes to the flag are not shown.
        /// </summary>
        private void CreateInputFromFlag(Widget parent, GameFlags flags, KeyValuePair<string, int> flag)
        {
            var label = new Label(spriteHandler.LoadHandle, parent, flag.Key + ":");

            var textbox = new NumericTextbox(spriteHandler.LoadHandle, parent);
            textbox.SetText(flag.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            textbox.AssociatedObject = flags;
            textbox.EnterPressed += (sender, e) =>
            {
                flags[flag.Key] = textbox.IntegerValue;
            };
            textbox.MouseUp += TryHide;
        }

        /// <summary>
        /// The label is spriteID (or "sprite" when the ID is null) followed by the X and Y
        /// coordinates, for example "door: 120, 64".
        /// </summary>
        private void CreateInputFromSprite(Widget parent, Sprite sprite)
        {
            var buttonText = "null";
            var spriteId = "sprite";
            if (sprite != null)
            {
                if (sprite.spriteID != null)
                {
                    spriteId = sprite.spriteID;
                }
                buttonText = spriteId + ": " + sprite.X + ", " + sprite.Y;
            }
            var spriteButton = new Button(spriteHandler.LoadHandle, parent, buttonText);
            // Widens the button to the larger of its own right edge and the parent's right edge
            // less 40, leaving room for the kill button.
            spriteButton.Resize(spriteButton.BoundingRect.Right.Max(parent.BoundingRect.Right - 40), spriteButton.BoundingRect.Height);
            var killSprite = new Button(spriteHandler.LoadHandle, parent, "X");
            // Puts the kill button 35 pixels in from the parent's right edge on the same row as
            // the sprite button, 15 pixels wide.
            killSprite.Move(parent.BoundingRect.Right - 35, spriteButton.Position.Y);
            killSprite.Resize(15, killSprite.BoundingRect.Height);
            killSprite.Clicked += (o, sender) =>
            {
                // The null-conditional call makes the kill button do nothing for a null entry.
                sprite?.destroy();
            };
            spriteButton.Clicked += (o, sender) =>
            {
                ShowSpriteInformation(sprite);
            };
            spriteButton.MouseUp += TryHide;
        }

        /// <summary>
        /// Chooses the input widget from the member type; the branches match the types
        /// CheckEditable accepts, so only members that pass the filter reach here.
        /// </summary>
        private void CreateInputFromInfo(Widget parent, MemberInfo field, string fieldName,
            object currentObject, List<MemberInfo> fields, BindingFlags bindingFlags, Type type, object value)
        {
            if (type == typeof(string))
            {
                // text
                var label = new Label(spriteHandler.LoadHandle, parent, fieldName + ":");
                var textbox = new Textbox(spriteHandler.LoadHandle, parent, 140, 20);
                textbox.SetText(value == null ? "" : value.ToString());
                // The member is stored on the widget so the shared Edit* handlers know which field
                // or property to write.
                textbox.AssociatedObject = field;
                textbox.EnterPressed += (sender, e) =>
                {
                    EditString(sender, currentObject, parent, bindingFlags);
                };
                // UpdateValue refreshes the box from the live value, so changes made by the game
                // show up while the window is open.
                textbox.UpdateValue += (sender, e) =>
                {
                    SetTextValue(textbox, currentObject, field);
                };
                textbox.MouseUp += TryHide;
                fields.Add(field);
            }
            else if (type == typeof(int) || type == typeof(float))
            {
                // number
                var label = new Label(spriteHandler.LoadHandle, parent, fieldName + ":");
                var textbox = new NumericTextbox(spriteHandler.LoadHandle, parent);
                // The same numeric box serves int and float; AllowDecimals later tells EditNumber
                // which value to read back so the boxed type matches the member.
                textbox.AllowDecimals = type == typeof(float);
                textbox.SetText(value == null ? "" : value.ToString());
                textbox.AssociatedObject = field;
                textbox.EnterPressed += (sender, e) =>
                {
                    EditNumber(sender, currentObject, parent, bindingFlags);
                };
                textbox.UpdateValue += (sender, e) =>
                {
                    SetTextValue(textbox, currentObject, field);
                };
                textbox.MouseUp += TryHide;
                fields.Add(field);
            }
            else if (type == typeof(bool))
            {
                // boolean
                var boolValue = (bool)value;
                // Clicking flips both the button text and the stored value through EditBoolean.
                var label = new Label(spriteHandler.LoadHandle, parent, fieldName + ":");
                var button = new Button(spriteHandler.LoadHandle, parent, boolValue ? "true" : "false");
                button.AssociatedObject = field;
                button.Clicked += (sender, e) =>
                {
                    EditBoolean(sender, currentObject, parent, bindingFlags);
                };
                button.UpdateValue += (sender, e) =>
                {
                    SetTextValue(button, currentObject, field);
                };
                button.MouseUp += TryHide;
                fields.Add(field);
            }
            else if (type == typeof(Vector2))
            {
                // vector
                var vectorValue = (Vector2)value;
                // A Vector2 gets two boxes, one per component, each writing back the whole vector
                // through EditVector; no refresh handler is attached.
                var labelX = new Label(spriteHandler.LoadHandle, parent, fieldName + ".X:");
                var textboxX = new NumericTextbox(spriteHandler.LoadHandle, parent);
                // Type here is Vector2, so this comparison is false and the box is set up without
                // decimals.
                textboxX.AllowDecimals = type == typeof(float);
                textboxX.SetText(value == null ? "" : vectorValue.X.ToString());
                textboxX.AssociatedObject = field;
                textboxX.EnterPressed += (sender, e) =>
                {
                    EditVector(sender, currentObject, parent, bindingFlags, true);
                };
                textboxX.MouseUp += TryHide;

                var labelY = new Label(spriteHandler.LoadHandle, parent, fieldName + ".Y:");
                var textboxY = new NumericTextbox(spriteHandler.LoadHandle, parent);
                textboxY.AllowDecimals = type == typeof(float);
                textboxY.SetText(value == null ? "" : vectorValue.Y.ToString());
                textboxY.AssociatedObject = field;
                textboxY.EnterPressed += (sender, e) =>
                {
                    EditVector(sender, currentObject, parent, bindingFlags, false);
                };
                textboxY.MouseUp += TryHide;
            }
            else if (type == typeof(Sprite) || type == typeof(TextureSprite) || type == typeof(SpeechBubbleSprite))
            {
                // sprite
                var spriteValue = value as Sprite;

                // Sprite members get a button that opens a nested editor window for the referenced
                // sprite.
                var labelText = fieldName;
                var label = new Label(spriteHandler.LoadHandle, parent, labelText);
                // The button reads "null" when the member holds no sprite, and clicking it then
                // does nothing because ShowSpriteInformation returns on null.
                var buttonText = "null";
                if (value != null)
                {
                    buttonText = "Show sprite information";
                }
                var showSpriteinformationButton =
                    new Button(spriteHandler.LoadHandle, parent, buttonText);
                showSpriteinformationButton.Clicked += (o, sender) =>
                {
                    ShowSpriteInformation(spriteValue);
                };
                showSpriteinformationButton.MouseUp += TryHide;
            }
            else if (type == typeof(List<SpriteAnimator>))
            {
                // sprite animator assemblage
                var labelText = "Sprite Animators:";
                // One button per animator in the list; buttons and animators are built in the same
                // order so a button's index finds its animator.
                var label = new Label(spriteHandler.LoadHandle, parent, labelText);
                var spriteAnimators = (value as List<SpriteAnimator>);
                var buttons = new List<Button>();
                foreach (var animator in spriteAnimators)
                {
                    var animatorName = animator.GetMovementName();
                    buttons.Add(new Button(spriteHandler.LoadHandle, parent, animatorName));
                }
                // Handlers are attached after all buttons exist because each handler needs the
                // complete buttons list to look up its own index.
                foreach (var button in buttons)
                {
                    button.Clicked += (o, sender) =>
                    {
                        ShowSpriteAnimatorInformation(o, buttons, spriteAnimators);
                    };
                    button.MouseUp += TryHide;
                }
            }
            else if (type.BaseType == typeof(SpriteAnimator))
            {

                // sprite animator
                var sa = value as SpriteAnimator;
                // Matches only types whose direct base type is SpriteAnimator; the button shows
                // the animator's movement name, or "null" when the member is empty.
                var animatorName = "null";
                if (sa != null)
                {
                    animatorName = sa.GetMovementName();
                }

                var label = new Label(spriteHandler.LoadHandle, parent, fieldName);
                var showSpriteinformationButton = new Button(spriteHandler.LoadHandle, parent, animatorName);
                showSpriteinformationButton.Clicked += (o, sender) =>
                {
                    ShowSpriteAnimatorInformation(o, showSpriteinformationButton, sa);
                };
                showSpriteinformationButton.MouseUp += TryHide;
            }
        }

        /// <summary>
        /// Handles KeyUp on a scroll panel: takes the first letter key among the pressed keys and
        /// scrolls to the first label whose text starts with that key's enum name, ignoring case.
        /// </summary>
        private void GoToLetter(object sender, KeyboardEventArgs ke)
        {
            var s = (ScrollablePanel)sender;
            var labels = s.Widgets.OfType<Label>();
            // Keys.None comes back when no pressed key counts as a letter, and then nothing
            // scrolls.
            var pressedKey = GetLetter(ke.Keys);

            if (pressedKey != Keys.None)
            {
                var keyToCheck = pressedKey.ToString();
                // The labels are searched in child order, so in a sorted editor the match is the
                // alphabetically first member with that letter.
                var match =
                    Enumerable.FirstOrDefault(labels,
                        lbl => lbl.Text.ToUpperInvariant().StartsWith(keyToCheck.ToUpperInvariant()));
                if (match != null)
                {
                    // Scrolls so the matching label's relative top becomes the scroll target.
                    s.TargetScrollY = match.RelativeBoundingRect.Y;
                }
            }
        }

        /// <summary>
        /// FirstOrDefault gives Keys.None when no key passes IsKeyAChar.
        /// </summary>
        private Keys GetLetter(Keys[] keys)
        {
            return keys.Where(IsKeyAChar).FirstOrDefault();
        }

        /// <summary>
        /// Accepts keys whose enum value lies in the inclusive range 65 to 90.
        /// </summary>
        private static bool IsKeyAChar(Keys key)
        {
            return (int)key >= 65 && (int)key <= 90;
        }

        /// <summary>
        /// Opens an editor window for a single animator; a null animator opens nothing.
        /// </summary>
        private void ShowSpriteAnimatorInformation(object sender, Button button, SpriteAnimator sa)
        {
            if (sa == null) return;
            var panel = GetInterfaceFromObject(sa);
            foreach (var p in panel)
            {
                parentScreen.AddTopLevelWidget(p);
            }
        }

        /// <summary>
        /// Finds the clicked button's position by reference and opens the animator at that
        /// position; the index falls back to 0 when the sender is not in the list.
        /// </summary>
        private void ShowSpriteAnimatorInformation(object sender, List<Button> buttons,
            List<SpriteAnimator> spriteAnimators)
        {
            var spriteIndex = 0;
            for (var index = 0; index < buttons.Count; index++)
            {
                var b = buttons[index];
                if (b == sender)
                {
                    spriteIndex = index;
                    break;
                }
            }
            // Relies on spriteAnimators having the same order and length as buttons, as built in
            // CreateInputFromInfo.
            var sa = spriteAnimators[spriteIndex];
            if (sa == null) return;
            var panel = GetInterfaceFromObject(sa, null);
            foreach (var p in panel)
            {
                parentScreen.AddTopLevelWidget(p);
            }
        }

        /// <summary>
        /// Opens an editor window for a sprite; null is ignored so empty sprite members can still
        /// be clicked.
        /// </summary>
        private void ShowSpriteInformation(Sprite sprite)
        {
            if (sprite == null) return;
            var panel = GetInterfaceFromObject(sprite);
            foreach (var p in panel)
            {
                parentScreen.AddTopLevelWidget(p);
            }
        }

        /// <summary>
        /// Searches every layer of the level for a sprite whose spriteID equals the text; the loop
        /// does not stop on a match, so the last matching sprite wins.
        /// </summary>
        private void SearchForSprite(string id)
        {
            Sprite spr = null;
            var layers = level.listOfLayers;
            foreach (var layer in layers)
            {
                foreach (var sprite in layer)
                {
                    var spriteBase = sprite;

                    // Sprites without an ID are skipped, so an empty search cannot match them.
                    if (spriteBase != null && spriteBase.spriteID.IsNotNull() && spriteBase.spriteID == id)
                    {
                        spr = spriteBase;
                    }
                }
            }

            // When nothing matches, no window opens.
            if (spr != null)
            {
                var panel = GetInterfaceFromObject(spr);
                parentScreen.AddTopLevelWidget(panel[0]);
            }
        }

        /// <summary>
        /// Toggles a collision view: removes the first sprite in the sprite layer drawn by a
        /// TileRenderer, or adds one when none exists.
        /// </summary>
        private void ToggleCollisions()
        {
            // find collision sprite
            Sprite collisionSprite = null;
            // The break keeps the first match only, so a single call removes at most one such
            // sprite.
            foreach (Sprite spr in level.spriteLayer)
            {
                if (spr != null && spr.SpriteRenderer is TileRenderer)
                {
                    collisionSprite = spr;
                    break;
                }
            }

            if (collisionSprite != null)
            {
                level.spriteLayer.RemoveSprite(collisionSprite);
            }
            else
            {
                // The new sprite has Alpha 0 and gets a TileDrawer animator for the level before
                // it is added.
                var newCollision = new Sprite();
                newCollision.Alpha = 0;
                newCollision.AddAnimator(new TileDrawer(level, newCollision));
                level.spriteLayer.Add(newCollision);
            }
        }

        /// <summary>
        /// Each Create*Window builds one window and adds its single panel to the screen; repeated
        /// clicks open more copies.
        /// </summary>
        private void CreateGameInfoWindow()
        {
            var panel = GetInterfaceFromClass(typeof(GameInfo));
            parentScreen.AddTopLevelWidget(panel[0]);
        }

        /// <summary>
        /// Edits the level's Unlocks object by instance, titled "Unlocks" instead of its type name.
        /// </summary>
        private void CreateUnlocksWindow()
        {
            var panel = GetInterfaceFromObject(level.Unlocks, "Unlocks");
            parentScreen.AddTopLevelWidget(panel[0]);
        }

        private void CreateOptionsWindow()
        {
            var panel = GetInterfaceFromObject(GameInfo.Options, "Options");
            parentScreen.AddTopLevelWidget(panel[0]);
        }

        /// <summary>
        /// Collects the ICoinSpawner animator of each stored sprite that has one, then groups the
        /// spawners by concrete type for GetInterfaceFromCoins.
        /// </summary>
        private void CreateCoinsWindow()
        {
            var spawners = new List<ICoinSpawner>();
            foreach (var sprite in level.storedSprites.Values)
            {
                var maybe = sprite.TryGetAnimator<ICoinSpawner>();
                if (maybe.HasValue)
                {
                    spawners.Add(maybe.Value);
                }
            }

            // Every list is created with its first spawner, so no group is empty when the coins
            // window reads its first element.
            var dictionary = new Dictionary<Type, List<ICoinSpawner>>();
            foreach (var spawner in spawners)
            {
                var type = spawner.GetType();
                if (dictionary.ContainsKey(type))
                    dictionary[type].Add(spawner);
                else
                {
                    var newList = new List<ICoinSpawner>();
                    newList.Add(spawner);
                    dictionary[type] = newList;
                }
            }

            var panel = GetInterfaceFromCoins(dictionary);
            parentScreen.AddTopLevelWidget(panel[0]);
        }

        private void CreateGraphicsWindow()
        {
            var panel = GetInterfaceFromClass(typeof(GraphicsInfo));
            parentScreen.AddTopLevelWidget(panel[0]);
        }

        private void CreateDebugInfoWindow()
        {
            var panel = GetInterfaceFromClass(typeof(DebugInfo));
            parentScreen.AddTopLevelWidget(panel[0]);
        }

        /// <summary>
        /// Play, Pause and Advance frame work only through the parent screen's focus flags;
        /// clearing StealsFocus lets the game run underneath.
        /// </summary>
        private void PlayGameInBackground()
        {
            parentScreen.StealsFocus = false;
        }

        private void Pause()
        {
            parentScreen.StealsFocus = true;
        }

        /// <summary>
        /// Releases focus like Play and also sets reclaimFocus on the parent screen, which is how a
        /// single step is asked for.
        /// </summary>
        private void PlaySingleFrame()
        {
            parentScreen.StealsFocus = false;
            parentScreen.reclaimFocus = true;
        }

        /// <summary>
        /// Builds the layers window directly instead of through a builder method and adds it at
        /// once; each button toggles one layer's Active flag.
        /// </summary>
        private void CreateLayersWindow()
        {
            var panel = new Panel(spriteHandler.LoadHandle, null, 200, 530);
            panel.SetMargins(2, 2);

            var labelHeader = new Label(spriteHandler.LoadHandle, panel, "Layers", HeadlineFont);

            var scroller = new ScrollablePanel(spriteHandler.LoadHandle, panel, 150, 400);
            scroller.SmoothScrolling = true;
            scroller.KeyUp += GoToLetter;

            // Layers are listed by index in the order the level's sprite lists hold them.
            for (var index = 0; index < level.sprites.SpriteListCount; index++)
            {
                var layer = level.sprites.GetLayer(index);
                // Layers with no name or only whitespace are shown as "Some layer", so several
                // buttons can share that label.
                var layerName = string.IsNullOrWhiteSpace(layer.layerName) ? "Some layer" : layer.layerName;
                var clickableLayer = new Button(spriteHandler.LoadHandle, scroller, layerName);
                clickableLayer.Clicked += (o, sender) =>
                {
                    // The handler captures the layer variable of its own iteration, so each button
                    // toggles its own layer.
                    layer.Active = !layer.Active;
                };
                clickableLayer.MouseUp += TryHide;
            }

            var closeButton = new Button(spriteHandler.LoadHandle, panel, "Close");
            closeButton.Clicked += (o, sender) => { ClosePanel(panel); };

            parentScreen.AddTopLevelWidget(panel);
        }

        /// <summary>
        /// Opens the flag editor for the level's flags.
        /// </summary>
        private void CreateFlagsWindow()
        {
            var panel = GetInterfaceFromGameFlags(level.Flags);
            parentScreen.AddTopLevelWidget(panel[0]);
        }

        /// <summary>
        /// Right or middle click hides an input row: the widget shrinks to zero size and becomes
        /// invisible, and so does the widget just before it, which for the rows built here is its
        /// label.
        /// </summary>
        private void TryHide(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButton.Middle || e.Button == MouseButton.Right)
            {
                var widget = (Widget)sender;

                widget.Resize(0, 0);
                widget.Visible = false;
                var index = widget.IndexInParent;
                var parent = widget.Parent;
                // Index 0 has no sibling before it, so no label is hidden in that case.
                if (index > 0)
                {
                    var label = parent.Widgets[index - 1];
                    label.Visible = false;
                }
                // Reflow lays the parent out again so the hidden row leaves no gap.
                parent.Reflow();
            }
        }

        /// <summary>
        /// Writes the text box's string into the member stored on the box; panel must be a key in
        /// the panels dictionary or the lookup throws.
        /// </summary>
        private void EditString(object sender, object currentObject, Widget panel, BindingFlags bindingFlags)
        {
            var textbox = (Textbox)sender;
            var input = textbox.Text;
            var panels = this.panels[panel];
            var field = textbox.AssociatedObject as MemberInfo;
            SetFieldOrPropertyValue(field, currentObject, input, bindingFlags);
        }

        /// <summary>
        /// AllowDecimals was set from the member type, so floats get DecimalValue and ints get
        /// IntegerValue; the boxed value's type has to match the member for the reflection set to
        /// work.
        /// </summary>
        private void EditNumber(object sender, object currentObject, Widget panel, BindingFlags bindingFlags)
        {
            var textbox = (NumericTextbox)sender;
            if (textbox.AllowDecimals)
            {
                var input = textbox.DecimalValue;
                var panels = this.panels[panel];
                var field = textbox.AssociatedObject as MemberInfo;
                SetFieldOrPropertyValue(field, currentObject, input, bindingFlags);
            }
            else
            {
                var input = textbox.IntegerValue;
                var panels = this.panels[panel];
                var field = textbox.AssociatedObject as MemberInfo;
                SetFieldOrPropertyValue(field, currentObject, input, bindingFlags);
            }
        }

        /// <summary>
        /// Vector2 is a value type, so the current vector is read, one component is replaced, and
        /// the whole vector is written back; for example (3, 4) with 7 entered in the X box becomes
        /// (7, 4).
        /// </summary>
        private void EditVector(object sender, object currentObject, Widget panel, BindingFlags bindingFlags, bool x)
        {
            var textbox = (NumericTextbox)sender;
            var memberInfo = textbox.AssociatedObject as MemberInfo;
            // The entered value goes into X when the x flag is true, otherwise into Y.
            var value = textbox.DecimalValue;
            var result = Vector2.Zero;

            var pinfo = memberInfo as PropertyInfo;
            if (pinfo != null)
            {
                var vector = (Vector2)pinfo.GetValue(currentObject, null);
                if (x)
                {
                    vector.X = value;
                }
                else
                {
                    vector.Y = value;
                }
                result = vector;
            }

            // Only one of the two casts succeeds, so result ends up holding the member's vector
            // with the new component.
            var finfo = memberInfo as FieldInfo;
            if (finfo != null)
            {
                var vector = (Vector2)finfo.GetValue(currentObject);
                if (x)
                {
                    vector.X = value;
                }
                else
                {
                    vector.Y = value;
                }
                result = vector;
            }
            var field = textbox.AssociatedObject as MemberInfo;
            SetFieldOrPropertyValue(field, currentObject, result, bindingFlags);
        }

        /// <summary>
        /// Refreshes a widget from the live member value: booleans set the button text, and numbers
        /// and strings update their box.
        /// </summary>
        private void SetTextValue(Widget widget, object currentobject, MemberInfo info)
        {
            var fieldInfo = info as FieldInfo;
            object value;
            if (fieldInfo != null)
            {
                value = fieldInfo.GetValue(currentobject);
            }
            else
            {
                var propInfo = info as PropertyInfo;
                value = propInfo.GetValue(currentobject);
            }

            // The value's runtime type picks the widget cast, so the widget passed in must be the
            // kind built for that member type.
            if (value is bool)
            {
                var button = (Button)widget;
                button.SetText((bool)value ? "true" : "false");
            }

            else if (value is int || value is float)
            {
                var textbox = (NumericTextbox)widget;
                // A selected box is left alone so the refresh does not overwrite what the user is
                // typing.
                if (textbox.Selected)
                    return;
                textbox.SetText(value.ToString());
            }

            else if (value is string)
            {
                var textbox = (Textbox)widget;
                if (textbox.Selected)
                    return;
                textbox.SetText(value.ToString());
            }
        }

        /// <summary>
        /// Decides the new value from the button's current text: "true" turns to false, any other
        /// text turns to true, and the member is written to match.
        /// </summary>
        private void EditBoolean(object sender, object currentObject, Widget panel, BindingFlags bindingFlags)
        {
            var button = (Button)sender;
            if (button.Text == "true")
            {
                button.SetText("false");
                var panels = this.panels[panel];
                var field = button.AssociatedObject as MemberInfo;
                SetFieldOrPropertyValue(field, currentObject, false, bindingFlags);
            }
            else
            {
                button.SetText("true");
                var panels = this.panels[panel];
                var field = button.AssociatedObject as MemberInfo;
                SetFieldOrPropertyValue(field, currentObject, true, bindingFlags);
            }
        }

        /// <summary>
        /// Writes a field directly; a property is written only when it has a public setter, and
        /// otherwise nothing happens.
        /// </summary>
        private void SetFieldOrPropertyValue(MemberInfo memberInfo, object currentObject, object value,
            BindingFlags bindingFlags)
        {
            var fieldInfo = memberInfo as FieldInfo;
            var propertyInfo = memberInfo as PropertyInfo;

            if (fieldInfo != null)
            {
                // Conversion during the set uses the invariant culture.
                fieldInfo.SetValue(currentObject, value, bindingFlags, null, System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (propertyInfo != null && propertyInfo.GetSetMethod() != null)
            {
                propertyInfo.SetValue(currentObject, value, bindingFlags, null, null, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Filter for FindMembers: keeps writable fields and properties whose type has an input in
        /// CreateInputFromInfo; objSearch is the Type passed as the filter criteria.
        /// </summary>
        private bool CheckEditable(MemberInfo objMemberInfo, Object objSearch)
        {
            // GetField and GetProperty without flags search public static and instance members, so
            // the same filter works for both kinds of window.
            var fieldRestriction = (Type)objSearch;
            var field = fieldRestriction.GetField(objMemberInfo.Name);
            var property = fieldRestriction.GetProperty(objMemberInfo.Name);
            Type type = null;
            // A readonly field is not used as a field; the property check runs instead, and with
            // no property of that name type stays null and the member is rejected.
            if (field != null && !field.IsInitOnly)
            {
                type = field.FieldType;
            }
            else if (property != null)
            {
                // Properties without a public setter are rejected, since edits could not be
                // written back.
                if (property.GetSetMethod() == null)
                    return false;
                type = property.PropertyType;
            }
            // The accepted types are the ones CreateInputFromInfo handles; an animator type passes
            // only when SpriteAnimator is its direct base type.
            return type != null && (type == typeof(string) || type == typeof(int) || type == typeof(float) || type == typeof(bool) || type == typeof(Vector2) ||
                                    type == typeof(Sprite) || type == typeof(TextureSprite) || type == typeof(SpeechBubbleSprite) ||
                                    type == typeof(List<SpriteAnimator>) ||
                                    type.BaseType == typeof(SpriteAnimator));
        }

        /// <summary>
        /// Orders members by name without regard to case by upper-casing both names before an
        /// ordinal compare, so "alpha" sorts before "Beta" although a plain ordinal compare would
        /// put "Beta" first.
        /// </summary>
        private class MemberInfoComparer : IComparer<MemberInfo>
        {
            public int Compare(MemberInfo x, MemberInfo y)
            {
                return string.CompareOrdinal(x.Name.ToUpperInvariant(), y.Name.ToUpperInvariant());
            }
        }

        /// <summary>
        /// Exits the debug screen only once, even if the button is clicked again while it is
        /// leaving, and hides the mouse cursor in both cases.
        /// </summary>
        private void CloseScreen(object o, EventArgs e)
        {
            if (!parentScreen.IsExiting)
            {
                parentScreen.ExitScreen();
            }

            GameInfo.ScreenManager.Game.IsMouseVisible = false;
        }

        /// <summary>
        /// Removes one window from the screen; its widgets are not reused.
        /// </summary>
        void ClosePanel(Widget widget)
        {
            parentScreen.RemoveTopLevelWidget(widget);
        }
    }
}
