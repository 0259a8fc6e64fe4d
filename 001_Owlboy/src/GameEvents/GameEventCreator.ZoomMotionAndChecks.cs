/*
 * Turns script commands into queued game events for camera zoom, sprite jumps, flight and facing,
 * screen shakes, doors, map changes, sound fades, stat changes and position checks. Each method
 * reads its arguments from the EventStringReader one line at a time in a fixed order, turns scaled
 * integers (hundredths, thousandths or tenths) into floats, and builds an event bound to
 * create.CurrentEventQueue. Before enqueuing, every method subscribes the queue's AddNextEvent to
 * the event's onFinish, so an event finishing is what moves the queue on; CreateHeroLand is the
 * only one that enqueues two events. The number and order of lines each method reads must match
 * the script's layout, or later values are read from the wrong lines.
 */
using System;
using Owlboy.GameEvents.EventClasses;
using Owlboy.ScreenManagement;

namespace Owlboy.GameEvents
{
    public partial class GameEventCreator
    {
        #region Camera

        /// <summary>
        /// Reads two lines: the zoom factor in hundredths, then a comma-separated line whose first
        /// entry is passed as t and whose optional second entry sets the step in thousandths. For
        /// example, "150" and "target,5" give factor 1.5 and step 0.005; "target" alone keeps the
        /// default step of 0.003.
        /// </summary>
        private void CreateEasedZoomIgnoreRooms(EventCreationCache create, EventStringReader re)
        {
            // int.Parse throws on text that is not a whole number or does not fit in an int, so
            // the factor must be written as an integer count of hundredths.
            float factor = int.Parse(re.ReadLine()) / 100f;
            string focus = re.ReadLine();
            // RemoveEmptyEntries drops empty pieces, so "target,,5" still yields two entries; a
            // line that is empty or only commas yields none, and values[0] then throws
            // IndexOutOfRangeException.
            string[] values = focus.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            string t = values[0];
            float step = 0.003f;

            if (values.Length > 1)
            {
                // Any entries after the second are not read.
                step = GamedevUtility.Parse.AsInt(values[1]) / 1000f;
            }

            // The final true is the only argument that is not read from the script; it is fixed by
            // this command.
            GameEvent e = new TweenedZoomEvent(create.CurrentEventQueue, factor, t, step, true);
            // Subscribing before Enqueue means the handler is already attached when the queue
            // first reaches this event.
            e.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(e);
        }

        /// <summary>
        /// A single line in hundredths, so "50" becomes 0.5; the constructor gets only the queue
        /// and the factor, unlike the instant and ignore-rooms variants below.
        /// </summary>
        private void CreateZoom(EventCreationCache create, EventStringReader re)
        {
            float factor = int.Parse(re.ReadLine()) / 100f;
            GameEvent e = new ZoomEvent(create.CurrentEventQueue, factor);
            e.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(e);
        }

        private void CreateZoomIgnoreRooms(EventCreationCache create, EventStringReader re)
        {
            float factor = int.Parse(re.ReadLine()) / 100f;
            // Same input as CreateZoom; the only difference is the two fixed flags, false then
            // true.
            GameEvent e = new ZoomEvent(create.CurrentEventQueue, factor, false, true);
            e.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(e);
        }

        private void CreateZoomInstant(EventCreationCache create, EventStringReader re)
        {
            float factor = int.Parse(re.ReadLine()) / 100f;
            // Same input as CreateZoom, but with a single fixed true after the factor.
            GameEvent e = new ZoomEvent(create.CurrentEventQueue, factor, true);
            e.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(e);
        }

        /// <summary>
        /// Unlike the other zoom commands, the factor is parsed directly as a float with no
        /// scaling, so the script writes "1.5" here where CreateZoom expects "150".
        /// </summary>
        private void CreateZoomReal(EventCreationCache create, EventStringReader re)
        {
            float factor = GamedevUtility.Parse.AsFloat(re.ReadLine());
            GameEvent e = new ZoomEvent(create.CurrentEventQueue, factor);
            e.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(e);
        }

        /// <summary>
        /// Reads two lines: the factor in hundredths and a speed in thousandths, for example "200"
        /// and "4" give factor 2.0 and speed 0.004.
        /// </summary>
        private void CreateZoomWithSpeed(EventCreationCache create, EventStringReader re)
        {
            float factor = int.Parse(re.ReadLine()) / 100f;
            float speed = int.Parse(re.ReadLine()) / 1000f;
            // Declared as ZoomEvent rather than GameEvent so outStep and inStep can be set before
            // enqueuing.
            ZoomEvent e = new ZoomEvent(create.CurrentEventQueue, factor);
            // Both steps are assigned after construction, so the same speed replaces whatever the
            // constructor gave them, in both directions.
            e.outStep = speed;
            e.inStep = speed;
            e.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(e);
        }

        #endregion

        #region NPC

        /// <summary>
        /// Reads a sprite id and an integer y, and builds a JumpEvent with no horizontal speed
        /// argument.
        /// </summary>
        private void CreateNpcJump(EventCreationCache create, EventStringReader re)
        {
            string id = re.ReadLine();
            int y = int.Parse(re.ReadLine());

            GameEvent playerJump = new JumpEvent(create.CurrentEventQueue, id, y);
            // Two statements share this line: hooking AddNextEvent, then enqueuing the event.
            playerJump.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(playerJump);
        }

        /// <summary>
        /// Same as CreateNpcJump plus a third line for horizontal speed, parsed as a float with no
        /// scaling.
        /// </summary>
        private void CreateNpcJumpWithHspeed(EventCreationCache create, EventStringReader re)
        {
            string id = re.ReadLine();
            int y = int.Parse(re.ReadLine());
            float hspeed = GamedevUtility.Parse.AsFloat(re.ReadLine());

            GameEvent playerJump = new JumpEvent(create.CurrentEventQueue, id, y, hspeed);
            playerJump.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(playerJump);
        }

        /// <summary>
        /// The script layout matches CreateNpcJumpWithHspeed; only the trailing true passed to
        /// JumpEvent differs.
        /// </summary>
        private void CreateNpcJumpWithHspeedAndWait(EventCreationCache create, EventStringReader re)
        {
            string id = re.ReadLine();
            int y = int.Parse(re.ReadLine());
            float hspeed = GamedevUtility.Parse.AsFloat(re.ReadLine());

            GameEvent playerJump = new JumpEvent(create.CurrentEventQueue, id, y, hspeed, true);
            playerJump.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(playerJump);
        }

        /// <summary>
        /// Builds the event through JumpEvent.UntilLanded rather than a constructor, taking the
        /// same three lines as the other horizontal-speed jumps.
        /// </summary>
        private void CreateJumpAndWaitForLanding(EventCreationCache create, EventStringReader re)
        {
            string id = re.ReadLine();
            int y = int.Parse(re.ReadLine());
            float hspeed = GamedevUtility.Parse.AsFloat(re.ReadLine());
            GameEvent playerJump = JumpEvent.UntilLanded(create.CurrentEventQueue, id, y, hspeed);
            playerJump.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(playerJump);
        }

        /// <summary>
        /// Mirrors CreateNpcJumpWithHspeedAndWait but passes false as the last argument.
        /// </summary>
        private void CreateNpcJumpWithHspeedNoWait(EventCreationCache create, EventStringReader re)
        {
            string id = re.ReadLine();
            int y = int.Parse(re.ReadLine());
            float hspeed = GamedevUtility.Parse.AsFloat(re.ReadLine());

            GameEvent playerJump = new JumpEvent(create.CurrentEventQueue, id, y, hspeed, false);
            playerJump.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(playerJump);
        }

        /// <summary>
        /// Reads only the sprite id; JumpDownEvent takes no other value from the script.
        /// </summary>
        private void CreateNpcJumpDown(EventCreationCache create, EventStringReader re)
        {
            string id = re.ReadLine();

            GameEvent playerJump = new JumpDownEvent(create.CurrentEventQueue, id);
            playerJump.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(playerJump);
        }

        /// <summary>
        /// Reads one line, passed as the id of the sound to wait on; the local keeps the name
        /// playerJump even though it holds a WaitForSoundEvent.
        /// </summary>
        private void CreateWaitForSound(EventCreationCache create, EventStringReader re)
        {
            string id = re.ReadLine();

            GameEvent playerJump = new WaitForSoundEvent(create.CurrentEventQueue, id);
            playerJump.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(playerJump);
        }

        /// <summary>
        /// Reads one line and passes it as the id of the sprite to destroy.
        /// </summary>
        private void CreateDestroyNpc(EventCreationCache create, EventStringReader re)
        {
            string id = re.ReadLine();

            GameEvent playerJump = new DestroySpriteEvent(create.CurrentEventQueue, id);
            playerJump.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(playerJump);
        }

        /// <summary>
        /// Reads the sprite id first and the layer name second; both are passed as raw strings.
        /// </summary>
        private void CreateChangeLayer(EventCreationCache create, EventStringReader re)
        {
            string id = re.ReadLine();
            string layerName = re.ReadLine();

            GameEvent e = new SetSpriteLayerEvent(create.CurrentEventQueue, id, layerName);
            e.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(e);
        }

        /// <summary>
        /// Reads an id line and a comma-separated list of backdrop ids, and passes true as the
        /// final flag.
        /// </summary>
        private void CreateHideBackdrop(EventCreationCache create, EventStringReader re)
        {
            string id = re.ReadLine();
            string backDropIDs = re.ReadLine();

            // Empty entries are kept here, unlike the zoom and teleport parsers, so "a,,b" gives
            // three entries including an empty string, and a trailing comma adds an empty last
            // entry.
            string[] arrayBackdrops = backDropIDs.Split(",".ToCharArray());

            GameEvent e = new SetBackdropVisibleEvent(create.CurrentEventQueue, id, arrayBackdrops, true);
            e.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(e);
        }

        /// <summary>
        /// Identical to CreateHideBackdrop except for the final flag, which is false here.
        /// </summary>
        private void CreateShowBackdrops(EventCreationCache create, EventStringReader re)
        {
            string id = re.ReadLine();
            string backDropIDs = re.ReadLine();

            string[] arrayBackdrops = backDropIDs.Split(",".ToCharArray());

            GameEvent e = new SetBackdropVisibleEvent(create.CurrentEventQueue, id, arrayBackdrops, false);
            e.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(e);
        }

        /// <summary>
        /// Reads a single id and passes false; CreateShowLayer below is the same with true.
        /// </summary>
        private void CreateHideLayer(EventCreationCache create, EventStringReader re)
        {
            string id = re.ReadLine();

            GameEvent e = new ChangeLayerVisibility(create.CurrentEventQueue, id, false);
            e.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(e);
        }

        private void CreateShowLayer(EventCreationCache create, EventStringReader re)
        {
            string id = re.ReadLine();

            GameEvent e = new ChangeLayerVisibility(create.CurrentEventQueue, id, true);
            e.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(e);
        }

        /// <summary>
        /// Reads one line and passes it as the id of the enemy to act on.
        /// </summary>
        private void CreateKillEnemy(EventCreationCache create, EventStringReader re)
        {
            string id = re.ReadLine();

            GameEvent e = new KillEnemyEvent(create.CurrentEventQueue, id);
            e.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(e);
        }

        /// <summary>
        /// Reads the sprite id, a target position through ParsePosition, an integer interval and a
        /// land flag; the flag is true only when its line is exactly the integer 1, so "0" or "2"
        /// both give false.
        /// </summary>
        private void CreateNpcFly(EventCreationCache create, EventStringReader re)
        {
            string id = re.ReadLine();
            // ParsePosition consumes its lines from the same reader, so it must be called between
            // the id line and the interval line to keep the order of the script.
            PositionExpression endPos = ParsePosition(re);
            int interval = int.Parse(re.ReadLine());

            bool land = int.Parse(re.ReadLine()) == 1;

            // The final true is the only difference from CreateNpcFlyDontLand.
            GameEvent e = new SpriteFlyEvent(create.CurrentEventQueue, id, endPos, interval, land, true);
            e.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(e);
        }

        /// <summary>
        /// Same layout and parsing as CreateNpcFly; the last constructor argument is false.
        /// </summary>
        private void CreateNpcFlyDontLand(EventCreationCache create, EventStringReader re)
        {
            string id = re.ReadLine();
            PositionExpression endPos = ParsePosition(re);
            int interval = int.Parse(re.ReadLine());

            bool land = int.Parse(re.ReadLine()) == 1;

            GameEvent e = new SpriteFlyEvent(create.CurrentEventQueue, id, endPos, interval, land, false);
            e.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(e);
        }

        /// <summary>
        /// Like CreateNpcFly but with the sprite id fixed to "hero", so the script starts directly
        /// with the position.
        /// </summary>
        private void CreateHeroFly(EventCreationCache create, EventStringReader re)
        {
            PositionExpression endPos = ParsePosition(re);
            int interval = int.Parse(re.ReadLine());
            bool land = int.Parse(re.ReadLine()) == 1;

            GameEvent e = new SpriteFlyEvent(create.CurrentEventQueue, "hero", endPos, interval, land, true);
            e.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(e);
        }

        /// <summary>
        /// Declared as SpriteFlyEvent so that land can be set after construction.
        /// </summary>
        private void CreateHeroFlyNoLand(EventCreationCache create, EventStringReader re)
        {
            PositionExpression endPos = ParsePosition(re);
            int interval = int.Parse(re.ReadLine());
            bool land = int.Parse(re.ReadLine()) == 1;

            SpriteFlyEvent e = new SpriteFlyEvent(create.CurrentEventQueue, "hero", endPos, interval, land, false);
            // land is set to false after construction, whatever the land line held.
            e.land = false;
            e.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(e);
        }

        /// <summary>
        /// Reads a y position, a step in tenths and a flag; for example "25" gives a step of 2.5,
        /// and only "1" on the third line sets updatePositionAtEnd.
        /// </summary>
        private void CreateMoveHeroVertically(EventCreationCache create, EventStringReader re)
        {
            PositionExpression yPos = ParsePosition(re);
            float step = int.Parse(re.ReadLine()) / 10f;
            bool updatePositionAtEnd = int.Parse(re.ReadLine()) == 1;

            MoveVertically e = new MoveVertically(create.CurrentEventQueue, "hero", yPos, step, updatePositionAtEnd);
            e.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(e);
        }

        /// <summary>
        /// Reads nothing from the script and enqueues two events in a fixed order: DropNpcEvent
        /// first, then HeroLandEvent.
        /// </summary>
        private void CreateHeroLand(EventCreationCache create, EventStringReader re)
        {
            GameEvent drop = new DropNpcEvent(create.CurrentEventQueue);
            // Each of the two events gets its own AddNextEvent hook, so the queue reaches
            // HeroLandEvent only after the drop event has finished.
            drop.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(drop);

            GameEvent e = new HeroLandEvent(create.CurrentEventQueue);
            e.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(e);
        }

        /// <summary>
        /// Reads one line; "1" faces the hero right and any other integer faces it left.
        /// </summary>
        private void CreateHeroDirection(EventCreationCache create, EventStringReader re)
        {
            bool right = int.Parse(re.ReadLine()) == 1;

            GameEvent direction = new SpriteDirectionEvent(create.CurrentEventQueue, "hero", right);
            direction.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(direction);
        }

        /// <summary>
        /// Same as CreateHeroDirection but reads the sprite id first instead of fixing it to
        /// "hero".
        /// </summary>
        private void CreateNpcDirection(EventCreationCache create, EventStringReader re)
        {
            string npcId = re.ReadLine();
            bool right = int.Parse(re.ReadLine()) == 1;
            GameEvent direction = new SpriteDirectionEvent(create.CurrentEventQueue, npcId, right);
            direction.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(direction);
        }

        /// <summary>
        /// Reads a sprite id and a flag, then passes the inverse of the flag: a line of "1" makes
        /// the sprite face left, any other integer makes it face right.
        /// </summary>
        private void CreateFlip(EventCreationCache create, EventStringReader re)
        {
            string spriteId = re.ReadLine();
            bool currentIsRight = int.Parse(re.ReadLine()) == 1;
            GameEvent direction = new SpriteDirectionEvent(create.CurrentEventQueue, spriteId, !currentIsRight);
            direction.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(direction);
        }

        /// <summary>
        /// Reads the sprite to turn, the id it should turn towards, and a flag that is true only
        /// for "1".
        /// </summary>
        private void CreateFlipTowards(EventCreationCache create, EventStringReader re)
        {
            string spriteId = re.ReadLine();
            string towardsId = re.ReadLine();
            bool forceToTargetDirection = int.Parse(re.ReadLine()) == 1;

            GameEvent e = new SpriteFlipTowardsEvent(create.CurrentEventQueue, spriteId, towardsId, forceToTargetDirection);
            e.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(e);
        }

        /// <summary>
        /// Reads one line and passes it as the id of the sprite the hero should face.
        /// </summary>
        private void CreateHeroFaceNpc(EventCreationCache create, EventStringReader re)
        {
            string npcId = re.ReadLine();

            GameEvent e = new HeroFaceNPC(create.CurrentEventQueue, npcId);
            e.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(e);
        }

        #endregion

        #region Screenshake
        /// <summary>
        /// Reads two integers in order, strength first and then length, and passes them unscaled.
        /// </summary>
        private void CreateShakeScreen(EventCreationCache create, EventStringReader re)
        {
            int strenght = int.Parse(re.ReadLine());
            int length = int.Parse(re.ReadLine());

            GameEvent e = new ScreenShakeEvent(create.CurrentEventQueue, strenght, length);
            e.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(e);
        }

        /// <summary>
        /// Reads an integer length and then a float divisor, which is parsed without scaling,
        /// unlike most values in this file.
        /// </summary>
        private void CreateWildShake(EventCreationCache create, EventStringReader re)
        {
            int length = int.Parse(re.ReadLine());
            float divide = GamedevUtility.Parse.AsFloat(re.ReadLine());

            GameEvent e = new WildShakeEvent(create.CurrentEventQueue, length, divide);
            e.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(e);
        }

        /// <summary>
        /// Reads a single integer length.
        /// </summary>
        private void CreateStirScreen(EventCreationCache create, EventStringReader re)
        {
            int length = int.Parse(re.ReadLine());

            GameEvent e = new StirScreenEvent(create.CurrentEventQueue, length);
            e.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(e);
        }

        #endregion

        #region Ship

        /// <summary>
        /// Reads a sprite id and a second line held as ignoredPath, and passes both unchanged.
        /// </summary>
        private void CreateSearchShipTarget(EventCreationCache create, EventStringReader re)
        {
            string spriteId = re.ReadLine();
            string ignoredPath = re.ReadLine();

            GameEvent e = new ShipTargetEvent(create.CurrentEventQueue, spriteId, ignoredPath);
            e.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(e);
        }

        #endregion

        #region Boss

        /// <summary>
        /// Reads a door id and a flag that is true only when the second line is "1".
        /// </summary>
        private void CreateActivateDoor(EventCreationCache create, EventStringReader re)
        {
            string doorId = re.ReadLine();
            bool playSound = int.Parse(re.ReadLine()) == 1;

            GameEvent e = new DoorActivationEvent(create.CurrentEventQueue, doorId, playSound);
            e.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(e);
        }

        /// <summary>
        /// Reads only the door id and passes false as the last constructor argument, so the script
        /// has one line fewer than for CreateActivateDoor.
        /// </summary>
        private void CreateDeactivateDoor(EventCreationCache create, EventStringReader re)
        {
            string doorId = re.ReadLine();

            GameEvent e = new DoorActivationEvent(create.CurrentEventQueue, doorId, false);
            e.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(e);
        }

        #endregion

        #region Map

        /// <summary>
        /// Reads one line, passed unchanged as the flag name.
        /// </summary>
        private void CreateDeleteFlag(EventCreationCache create, EventStringReader re)
        {
            string flag = re.ReadLine();

            GameEvent e = new DeleteFlagEvent(create.CurrentEventQueue, flag);
            e.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(e);
        }

        /// <summary>
        /// Reads five lines in order: map name, x, y, a facing flag ("1" means right) and a
        /// transition number.
        /// </summary>
        private void CreateChangeMap(EventCreationCache create, EventStringReader re)
        {
            string map = re.ReadLine();
            int xp = int.Parse(re.ReadLine());
            int yp = int.Parse(re.ReadLine());
            bool right = int.Parse(re.ReadLine()) == 1;
            // A C# enum cast does not check its value, so any integer, including one with no named
            // Transitions member, is passed on.
            Transitions transition = (Transitions)int.Parse(re.ReadLine());

            // create.LoadScreenColor is not read from the script; it comes from the cache shared
            // with the rest of the event creation.
            GameEvent e = new ChangeMapEvent(create.CurrentEventQueue, map, xp, yp, right, transition, create.LoadScreenColor);
            e.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(e);
        }

        /// <summary>
        /// Same five-line layout and the same cache colour as CreateChangeMap; only the event type
        /// differs.
        /// </summary>
        private void CreateChangeMapKeepMusic(EventCreationCache create, EventStringReader re)
        {
            string map = re.ReadLine();
            int xp = int.Parse(re.ReadLine());
            int yp = int.Parse(re.ReadLine());
            bool right = int.Parse(re.ReadLine()) == 1;
            Transitions transition = (Transitions)int.Parse(re.ReadLine());

            GameEvent e = new ChangeMapKeepMusic(create.CurrentEventQueue, map, xp, yp, right, transition, create.LoadScreenColor);
            e.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(e);
        }

        #endregion

        #region Titlescreen

        /// <summary>
        /// Takes no lines from the script; the event is built from the queue alone.
        /// </summary>
        private void CreateTitleScreen(EventCreationCache create, EventStringReader re)
        {
            GameEvent e = new TitleScreenEvent(create.CurrentEventQueue);
            e.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(e);
        }

        #endregion

        #region Animations

        /// <summary>
        /// Reads a sprite id and an animation line that may hold either an index or a name.
        /// </summary>
        private void CreateSetAnimAndWait(EventCreationCache create, EventStringReader re)
        {
            string id = re.ReadLine();
            string animationName = re.ReadLine();


            int index;
            // The line is treated as an index whenever Int32.TryParse accepts it, so "3" and "-1"
            // both select by index, while any text that is not a whole number, such as "walk",
            // selects by name.
            if (Int32.TryParse(animationName, out index))
            {
                ChangeSpriteAnimation e = new ChangeSpriteAnimation(create.CurrentEventQueue, id, index, true);
                // Wait is set to true in both branches after construction.
                e.Wait = true;
                e.onFinish += create.CurrentEventQueue.AddNextEvent;
                create.CurrentEventQueue.Enqueue(e);
            }
            else
            {
                // The name branch passes an extra -1 that the index branch does not.
                ChangeSpriteAnimation e = new ChangeSpriteAnimation(create.CurrentEventQueue, id, animationName, true, -1);
                e.onFinish += create.CurrentEventQueue.AddNextEvent;
                e.Wait = true;
                create.CurrentEventQueue.Enqueue(e);
            }
        }

        /// <summary>
        /// Reads four lines in order: two animation names, then two integer ids, with the right id
        /// read before the left.
        /// </summary>
        private void CreateSetGunnerData(EventCreationCache create, EventStringReader re)
        {
            string animation = re.ReadLine();
            string leftPropellerAnimation = re.ReadLine();
            int rightanimationID = int.Parse(re.ReadLine());
            int leftanimationID = int.Parse(re.ReadLine());

            // The constructor order matches the reading order, so swapping lines in a script swaps
            // the values.
            GameEvent e = new SetGunnerDataEvent(create.CurrentEventQueue, animation, leftPropellerAnimation, rightanimationID, leftanimationID);

            e.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(e);
        }
        #endregion

        #region Set-Stats
        private void CreateRestoreHealth(EventCreationCache create, EventStringReader re)
        {
            // Reads nothing from the script; the amount passed is the fixed 9999.
            GameEvent e = new RestoreHealthEvent(create.CurrentEventQueue, 9999);
            e.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(e);
        }

        private void CreateIncreaseHealth(EventCreationCache create, EventStringReader re)
        {
            // Reads the amount through GamedevUtility.Parse.AsInt instead of int.Parse, with no
            // scaling.
            int amountToIncrease = GamedevUtility.Parse.AsInt(re.ReadLine());

            GameEvent e = new IncreaseHealthEvent(create.CurrentEventQueue, amountToIncrease);
            e.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(e);
        }
        #endregion

        #region Sound
        /// <summary>
        /// Reads a sound name, an integer interval and a volume in tenths, so "7" gives 0.7 and
        /// "10" gives 1.0.
        /// </summary>
        private void CreateFadeInSound(EventCreationCache create, EventStringReader re)
        {
            string soundName = re.ReadLine();
            int interval = int.Parse(re.ReadLine());
            float maxVolume = int.Parse(re.ReadLine()) / 10f;

            GameEvent e = new FadeInSoundEvent(create.CurrentEventQueue, soundName, interval, maxVolume);
            e.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(e);
        }

        /// <summary>
        /// Same three lines as CreateFadeInSound; the only difference is the trailing true passed
        /// to FadeInSoundEvent.
        /// </summary>
        private void CreateFadeInSoundDeferred(EventCreationCache create, EventStringReader re)
        {
            string soundName = re.ReadLine();
            int interval = int.Parse(re.ReadLine());
            float maxVolume = int.Parse(re.ReadLine()) / 10f;

            GameEvent e = new FadeInSoundEvent(create.CurrentEventQueue, soundName, interval, maxVolume, true);
            e.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(e);
        }

        /// <summary>
        /// Reads the same layout as the fade-in commands, with the third line as a target volume in
        /// tenths.
        /// </summary>
        private void CreateFadeSound(EventCreationCache create, EventStringReader re)
        {
            string soundName = re.ReadLine();
            int interval = int.Parse(re.ReadLine());
            float volume = int.Parse(re.ReadLine()) / 10f;

            GameEvent e = new FadeSoundEvent(create.CurrentEventQueue, soundName, interval, volume);
            e.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(e);
        }

        /// <summary>
        /// Reads only a sound name and a volume in tenths; there is no interval line.
        /// </summary>
        private void CreateSoundFadeOut(EventCreationCache create, EventStringReader re)
        {
            string soundName = re.ReadLine();
            float volume = int.Parse(re.ReadLine()) / 10f;

            GameEvent e = new FadeOutSoundEvent(create.CurrentEventQueue, soundName, volume);
            e.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(e);
        }

        /// <summary>
        /// The second line is divided by ten and passed as the interval, so "15" gives 1.5; here
        /// tenths apply to time, not volume.
        /// </summary>
        private void CreateFadeOutMusic(EventCreationCache create, EventStringReader re)
        {
            string id = re.ReadLine();
            float interval = int.Parse(re.ReadLine()) / 10f;

            GameEvent e = new FadeOutMusicEvent(create.CurrentEventQueue, id, interval);
            e.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(e);
        }

        #endregion

        #region sRowl
        /// <summary>
        /// Reads a sprite id, a scale in hundredths and a frames line; only the id and the scale
        /// reach the event, for example "150" giving 1.5.
        /// </summary>
        private void CreateScaleNpc(EventCreationCache create, EventStringReader re)
        {
            string id = re.ReadLine();
            int amount = int.Parse(re.ReadLine());

            int frames = int.Parse(re.ReadLine());

            GameEvent c = new ScaleSpriteEvent(create.CurrentEventQueue, id, amount / 100f);
            c.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(c);
        }

        /// <summary>
        /// Reads one line; "1" gives show = true and any other integer gives false.
        /// </summary>
        private void CreateShowHideGui(EventCreationCache create, EventStringReader re)
        {
            bool show = int.Parse(re.ReadLine()) == 1;

            GameEvent c = new GuiVisibility(create.CurrentEventQueue, show);
            c.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(c);
        }
        #endregion

        #region LoadingScreen

        /// <summary>
        /// Reads one integer, passed unscaled to LoadingScreenCharactersEvent.
        /// </summary>
        private void CreateSetLoadingCharacters(EventCreationCache create, EventStringReader re)
        {
            int numberLoadingChars = int.Parse(re.ReadLine());

            GameEvent c = new LoadingScreenCharactersEvent(create.CurrentEventQueue, numberLoadingChars);
            c.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(c);
        }

        #endregion

        #region Checks

        /// <summary>
        /// Reads nothing from the script; the same event type is also the first of the two events
        /// CreateHeroLand enqueues.
        /// </summary>
        private void CreateDropNpc(EventCreationCache create, EventStringReader re)
        {
            GameEvent e = new DropNpcEvent(create.CurrentEventQueue);
            e.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(e);
        }

        /// <summary>
        /// Reads a sprite id, four positions in the order xs, ys, xe, ye, and a flag name; the four
        /// ParsePosition calls consume lines from the reader in that order.
        /// </summary>
        private void CreateCheckStandingWithin(EventCreationCache create, EventStringReader re)
        {
            string npcId = re.ReadLine();
            PositionExpression xs = ParsePosition(re);
            PositionExpression ys = ParsePosition(re);
            PositionExpression xe = ParsePosition(re);
            PositionExpression ye = ParsePosition(re);

            string flag = re.ReadLine();

            // Passes true as the final argument; CreateCheckWithin reads the same lines and passes
            // false.
            GameEvent e = new CheckWithin(create.CurrentEventQueue, npcId, xs, ys, xe, ye, flag, true);
            e.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(e);
        }

        /// <summary>
        /// Same lines and order as CreateCheckStandingWithin; only the last constructor argument
        /// differs.
        /// </summary>
        private void CreateCheckWithin(EventCreationCache create, EventStringReader re)
        {
            string npcId = re.ReadLine();
            PositionExpression xs = ParsePosition(re);
            PositionExpression ys = ParsePosition(re);
            PositionExpression xe = ParsePosition(re);
            PositionExpression ye = ParsePosition(re);

            string flag = re.ReadLine();

            GameEvent e = new CheckWithin(create.CurrentEventQueue, npcId, xs, ys, xe, ye, flag, false);
            e.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(e);
        }

        /// <summary>
        /// Reads the same lines as the CheckWithin commands but passes the four positions to a
        /// different event type as one array.
        /// </summary>
        private void CreateWithinCoords(EventCreationCache create, EventStringReader re)
        {
            string npcId = re.ReadLine();
            PositionExpression xs = ParsePosition(re);
            PositionExpression ys = ParsePosition(re);
            PositionExpression xe = ParsePosition(re);
            PositionExpression ye = ParsePosition(re);

            // The array keeps reading order, so index 0 is xs, 1 is ys, 2 is xe and 3 is ye.
            PositionExpression[] bounds = new PositionExpression[] { xs, ys, xe, ye };

            string flag = re.ReadLine();

            GameEvent e = new CheckSpriteBetweenCoords(create.CurrentEventQueue, npcId, flag, bounds);
            e.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(e);
        }

        /// <summary>
        /// Reads an id, x and y positions, two integer ranges (horizontal then height) and the flag
        /// name, in that order.
        /// </summary>
        private void CreateCheckPos(EventCreationCache create, EventStringReader re)
        {
            string id = re.ReadLine();
            PositionExpression x = ParsePosition(re);
            PositionExpression y = ParsePosition(re);
            int range = int.Parse(re.ReadLine());
            int heightRange = int.Parse(re.ReadLine());

            string flag = re.ReadLine();

            // CreateCheckPos and CreateCheckSpritePositionMustStand build the same
            // CheckSpriteLocation; this one passes a final false, the other a final true.
            GameEvent e = new CheckSpriteLocation(create.CurrentEventQueue, id, x, y, range, heightRange, flag, false);
            e.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(e);
        }

        /// <summary>
        /// The flag line comes first here, before the two positions, whereas the other checks read
        /// it last.
        /// </summary>
        private void CreateCheckXy(EventCreationCache create, EventStringReader re)
        {
            string flag = re.ReadLine();
            PositionExpression x = ParsePosition(re);
            PositionExpression y = ParsePosition(re);
            GameEvent e = new CheckPosEvent(create.CurrentEventQueue, flag, x, y);
            e.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(e);
        }

        /// <summary>
        /// Same six-line layout as CreateCheckPos, passing true as the final argument.
        /// </summary>
        private void CreateCheckSpritePositionMustStand(EventCreationCache create, EventStringReader re)
        {
            string spriteID = re.ReadLine();
            PositionExpression x = ParsePosition(re);
            PositionExpression y = ParsePosition(re);
            int range = int.Parse(re.ReadLine());
            int heightRange = int.Parse(re.ReadLine());
            string triggerFlag = re.ReadLine();

            GameEvent e = new CheckSpriteLocation(create.CurrentEventQueue, spriteID, x, y, range, heightRange, triggerFlag, true);
            e.onFinish += create.CurrentEventQueue.AddNextEvent; create.CurrentEventQueue.Enqueue(e);
        }

        #endregion

        /// <summary>
        /// Reads an id, a comma-separated line of four bounds (minX, minY, maxX, maxY) and a
        /// comma-separated line of two target coordinates, for example "0,0,100,50" and "40,20".
        /// </summary>
        private void CreateTeleportGunnerToArea(EventCreationCache create, EventStringReader re)
        {
            string id = re.ReadLine();
            // Empty entries are removed, so "0,,0,100,50" still gives four values; fewer than four
            // entries makes posses[3] throw IndexOutOfRangeException, and extra entries are not
            // read.
            string[] posses = re.ReadLine().Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            string[] toPoss = re.ReadLine().Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            
            // Here ParsePosition is given a string piece rather than the reader, so each bound
            // comes from one comma entry instead of its own lines.
            PositionExpression minX = ParsePosition(posses[0]);
            PositionExpression minY = ParsePosition(posses[1]);
            PositionExpression maxX = ParsePosition(posses[2]);
            PositionExpression maxY = ParsePosition(posses[3]);
            // The target line needs at least two entries; a single entry makes toPoss[1] throw.
            PositionExpression newX= ParsePosition(toPoss[0]);
            PositionExpression newY = ParsePosition(toPoss[1]);
            
            GameEvent e = new TeleportToArea(create.CurrentEventQueue, id, minX, minY, maxX, maxY, newX, newY);
            e.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(e);
        }
        
        /// <summary>
        /// Unlike CreateTeleportGunnerToArea, the two coordinates are read through the reader
        /// overload of ParsePosition, and a fixed false is passed as the last constructor argument.
        /// </summary>
        private void CreateTeleportGunner(EventCreationCache create, EventStringReader re)
        {
            string id = re.ReadLine();
            PositionExpression newX = ParsePosition(re);
            PositionExpression newY = ParsePosition(re);
            
            GameEvent e = new TeleportGunnerEvent(create.CurrentEventQueue, id, newX, newY, false);
            e.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(e);
        }
    }
}
