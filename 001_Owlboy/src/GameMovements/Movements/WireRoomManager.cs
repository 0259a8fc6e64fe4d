/*
 * Controls the wire room. LoadAdditionalContent gathers the registered doors and lightnings whose
 * sprite ids contain "WireRoom", plus the fire pillar with id "FirePillarWireRoom", so those
 * components must already be in level.wireComponentList by then. Energize closes the doors, starts
 * the lightnings on a 120-frame cycle and arms the room. While it is armed, Update starts the
 * custom event once the hero is outside definedRectangles[0] and the pillar reports
 * ScriptUpFinished. Deenergize opens the doors, stops the lightnings and disarms the room.
 */
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;
using System.Linq;

namespace Owlboy.GameMovements.Movements
{
    public class WireRoomManager : SpriteAnimator
    {
        /// <summary>
        /// Registered with the sprite handler in the constructor and started by this same path in
        /// Update.
        /// </summary>
        private const string EventPath = "Dungeon3_Part2\\DeactivateWireRoom";
        private readonly List<WireDoor> doors;
        private readonly List<WireLightning> lightnings;
        private HazardFirePillar firePillar;
        private bool eventStarted=false;

        public WireRoomManager(Level level, TextureSprite self)
            : base(level, self)
        {
            doors = new List<WireDoor>();
            lightnings = new List<WireLightning>();
            _spriteHandler.AddCustomEvent(EventPath);
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            // Matching is by substring on the sprite id, so any registered shockable with
            // "WireRoom" in its id is picked up.
            foreach (var shockable in level.wireComponentList.Where(shockable => shockable.Self.spriteID.Contains("WireRoom")))
            {
                if (shockable is WireDoor)
                {
                    doors.Add((WireDoor)shockable);
                }
                if (shockable is WireLightning)
                {
                    lightnings.Add((WireLightning)shockable);
                }
            }

            foreach (var sprite in level.npcList.Values)
            {
                if (sprite.spriteID == "FirePillarWireRoom")
                {
                    // If several NPCs share this id, the last one found is kept.
                    firePillar = sprite.GetAnimator<HazardFirePillar>();

                }
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active)
                return;
            
            // In this class eventStarted is cleared only by Deenergize, so the condition is
            // checked again every frame until then.
            if (eventStarted && !level.hero.collisionRect.Intersects(self.definedRectangles[0]) && firePillar.ScriptUpFinished)
            {
                StartEvent(EventPath);
            }
        }

        public void Energize()
        {
            foreach (var door in doors)
            {
                door.Close();
            }

            foreach (var lightning in lightnings)
            {
                // Each lightning fires 120 frames after arming and then every 120 frames.
                lightning.Activate(120);

            }
            eventStarted = true;
        }

        public void Deenergize()
        {
            foreach (var door in doors)
            {
                door.Open();
            }

            foreach (var lightning in lightnings)
            {
                lightning.Deactivate();
            }

            eventStarted = false;
        }
    }
}
