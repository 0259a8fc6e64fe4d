/*
 * Controls the ferryman NPC. Talking to it starts the voyage event most recently passed to
 * SetVoyageInfo, and StartVoyage forwards a target X to its Ferry. Its Hidden flag is kept in step
 * with the ferry's.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.Movements
{
    public class FerryManMovement : BaseNPCMovement
    {
        private string mapName;
        private string eventName;
        private Vector2 destinationPos;
        private Ferry ferryMove;
        private bool m_hidden;

        public FerryManMovement(Level level, TextureSprite self, Ferry ferryMove) : base(level, self)
        {
            // The interaction box runs from 150 px left of the origin to 30 px right of it and
            // covers the full sprite height.
            self.SetCollisionDefinition(-150, -self.Height, 180, self.Height);
            IsFlyingInteraction = false;
            Tooltip = "travel";
            self.spriteID = "FerryMan";
            level.AddToNpcList(self);
            this.ferryMove = ferryMove;
        }

        public bool Hidden
        {
            get { return m_hidden; }
            set
            {
                // The flag is stored before Ferry is called, so Ferry's call back into this setter
                // sees no change and stops.
                if (value != m_hidden)
                {
                    m_hidden = value;
                    self.Active = !value;
                    ferryMove.Hidden = value;
                }
            }
        }

        public override void Interact()
        {
            // Starts whichever event name SetVoyageInfo last stored, which the Ferry constructor
            // or a FerryBell supplies.
            StartEvent(eventName);
            base.Interact();
        }

        public void SetVoyageInfo(string eventName)
        {
            this.eventName = eventName;
        }

        public void StartVoyage(int ferryTargetX)
        {
            ferryMove.StartVoyage(ferryTargetX);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
        }
    }
}
