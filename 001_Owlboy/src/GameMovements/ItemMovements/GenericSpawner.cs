/*
 * An invisible spawner that makes copies of its own texture, each with a named movement, once a
 * condition on watched NPCs holds. The arguments are a mode word followed by "|"-separated groups:
 * NPC names to watch, the arguments for the spawned movement, and a group with count, movement
 * name and optional delay. LoadAdditionalContent turns the names into sprites, so it must run
 * before Update. In leave-area mode it waits until no watched NPC touches any of its defined
 * rectangles. In destroyed mode it waits until every watched NPC is null or due for deletion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Owlboy.GameMovements.Movements;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Animators = Owlboy.ScreenManagement.Animators;
using Renderers = Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.ItemMovements
{
	public class GenericSpawner : SpriteAnimator
	{
	    private enum Mode
	    {
            ItemLeaveDefinedArea,
            ItemDestroyed,
	    }

	    private readonly List<string> spawnMovementArgs;
		private readonly List<TextureSprite> npcs;

	    /// <summary>
	    /// If the mode word is neither recognised value, this keeps the enum default,
	    /// ItemLeaveDefinedArea.
	    /// </summary>
	    private Mode mode;
	    private IEnumerable<string> npcNames;
	    /// <summary>
	    /// The total number of items to spawn; itemsSpawned never goes past it.
	    /// </summary>
	    private int itemSpawnNumber;
	    private string movementName;
	    private int spawnDelay;
	    private int spawnTimer;
	    private int itemsSpawned;

	    public GenericSpawner(Level level, TextureSprite self, string[] args)
			: base(level, self)
		{
			npcs = new List<TextureSprite>();

	        string mode = args.First();
            if (mode == "ItemLeaveArea")
            {
                this.mode = Mode.ItemLeaveDefinedArea;
            }
	        else if (mode == "ItemDestroyed")
	        {
                this.mode = Mode.ItemDestroyed;
            }

            // The rest of the arguments are split at "|" into groups: parts[0] holds the NPC
            // names, parts[1] the movement arguments, and parts[2] the count, the movement name
            // and the optional delay.
            var parts = args.Skip(1).Split("|");

		    npcNames = parts[0];
            spawnMovementArgs = parts[1];

            itemSpawnNumber = Parse.AsInt(parts[2][0]);
            movementName = parts[2][1];
		    // A missing third value in the last group means no delay, so all items spawn at once.
		    if (parts[2].Count > 2)
		        spawnDelay = Parse.AsInt(parts[2][2]);
		    else
		        spawnDelay = 0;

		    // The spawner's own sprite is hidden; it only supplies a texture, a size and a
		    // position.
		    self.Alpha = 0;
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();

			foreach (string npcName in npcNames)
			{
				Sprite sprite = level.npcList[npcName];
				npcs.Add((TextureSprite)sprite);
			}

		    // Names are dropped once resolved; only the npcs list is used after this.
		    npcNames = null;
        }

        public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (!active)
				return;

            switch (mode)
            {
                case Mode.ItemLeaveDefinedArea:
                {
                    bool allHaveLeft = true;
			        foreach (var npc in npcs)
			        {
                        foreach (var rect in self.definedRectangles)
			            {
			                // One overlapping rectangle is enough to mark an NPC as still inside,
			                // and it also ends both loops early.
			                if (rect.Intersects(npc.collisionRect))
			                {
			                    allHaveLeft = false;
			                    break;
			                }
			            }

			            if (!allHaveLeft)
			                break;
			        }

                    // The condition is checked every frame. With no delay a full batch spawns the
                    // first time it holds; in both cases itemsSpawned caps the total at
                    // itemSpawnNumber.
                    if (allHaveLeft)
                    {
                        SpawnItems();
                    }
                    break;
                }

                case Mode.ItemDestroyed:
                {
                    bool allDestroyed = true;

                    List<TextureSprite> toRemove = new List<TextureSprite>();
			        foreach (TextureSprite npc in npcs)
			        {
                        if (npc == null || npc.ShouldDelete())
			            {
			                toRemove.Add(npc);
			            }
			            else
			            {
			                allDestroyed = false;
			            }
			        }

			        // Removed NPCs are not checked again. Once the list is empty, allDestroyed
			        // stays true every frame, so SpawnItems keeps running until the quota is met.
			        npcs.RemoveAll(toRemove.Contains);

                    if (allDestroyed)
                    {
                        SpawnItems();
                    }
                    break;
                }
            }
        }

        private void SpawnItems()
        {
            if (spawnDelay == 0)
            {
                // With no delay, one call spawns every remaining item, and later calls do nothing.
                for (; itemsSpawned < itemSpawnNumber; itemsSpawned++)
                {
                    var item = new TextureSprite(_spriteHandler, self.TexRenderer.textureName, self.Width, self.Height);
                    item.LoadTexture();
                    item.setOriginBottom();
                    // A unique suffix keeps each spawned item's ID different from the spawner's
                    // and from the other items'.
                    item.spriteID = self.spriteID + GameInfo.UniqueSpriteId;

                    item.X = self.X - 20 + Utility.Randomize(40);
                    item.Y = self.Y - 20 + Utility.Randomize(40);

                    item.AddToLayer(level);

                    // The spawned sprite gets the movement named in the arguments, built from the
                    // shared argument list.
                    InstanceCreator.CreateSpriteWithMovement(level, item, movementName, spawnMovementArgs.ToArray());
                }
            }
            else
            {
                if (itemsSpawned < itemSpawnNumber)
                {
                    // With a delay of 30, the first call spawns an item and sets the timer to 30.
                    // The next 30 calls count it down, and the 32nd call spawns again. The timer
                    // only moves while the condition holds, because SpawnItems is called only
                    // then.
                    if (spawnTimer == 0)
                    {
                        spawnTimer = spawnDelay;
                        var item = new TextureSprite(_spriteHandler, self.TexRenderer.textureName, self.Width, self.Height);
                        item.LoadTexture();
                        item.setOriginBottom();
                        item.X = self.X - 20 + Utility.Randomize(40);
                        item.Y = self.Y - 20 + Utility.Randomize(40);
                        item.AddToLayer(level);

                        InstanceCreator.CreateSpriteWithMovement(level, item, movementName, spawnMovementArgs.ToArray());
                        ++itemsSpawned;
                    }
                    else if (spawnTimer > 0)
                    {
                        --spawnTimer;
                    }
                }
            }
        }
    }
}
