/*
 * Walks the hero to a talk position beside an NPC during a cutscene, then starts the interaction.
 * ActivateWith stores either an event name for PlayCheckEvent or an INPC whose Interact is called.
 * Activate blocks input and reads the NPC's offset. Each Update walks a fixed step toward npc.X
 * plus or minus that offset; on arrival it triggers the interaction and calls Deactivate.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements
{
    public class MoveRelativeToNPC : SpriteAnimator
    {
        private Owlboy.GameMovements.Movements.INPC npcMove;
        private Sprite npc;
        /// <summary>
        /// When not null, arrival plays this check event; null means npcMove.Interact is called
        /// instead.
        /// </summary>
        private string eventOnCheck;
        private int relativePos;
        /// <summary>
        /// Which side of the NPC to stand on. Activate always sets it: from talkFromRight when
        /// present, otherwise from the sign of relativePos.
        /// </summary>
        private Option<bool> rightSide;
        public MoveRelativeToNPC(Level level, TextureSprite self) : base(level, self)
        {
            this.active = false;
        }

        public bool HasTalkPosition(Sprite npc)
        {
            return npc.AlterableValues.ContainsKey("relativeTalkPos");
        }
        public void ActivateWith(Sprite npc, string eventOnCheck)
        {
            this.eventOnCheck = eventOnCheck;
            this.npc = npc;
            Activate(npc);
        }

        public void ActivateWith(Owlboy.GameMovements.Movements.INPC npcMove, Sprite npc)
        {
            this.eventOnCheck = null;
            this.npc = npc;
            this.npcMove = npcMove;
            Activate(npc);
        }

        /// <summary>
        /// relativeTalkPos is read here without a check; HasTalkPosition is the test for that key.
        /// A talkFromRight value of 1 picks the right side, and any other value picks the left.
        /// </summary>
        private void Activate(Sprite npc)
        {
            this.active = true;
            level.heroMove.InputDisabled.AddRequest("cutscene");
            level.CutsceneManager.RequestCutsceneBars("cutscene");
            relativePos = npc.AlterableValues["relativeTalkPos"];
            var side = Option.GetMaybe<string, int>(npc.AlterableValues, "talkFromRight");
            if (side.HasValue)
            {
                rightSide = (Option<bool>)(side.Value == 1);
            }
            else
            {
                rightSide = (Option<bool>)(relativePos > 0);
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!this.active)
            {
                return;
            }
            var mo = level.heroMove;
            var amountAndState = GetStep();
            var target = GetTargetX();
            // Example: npc.X 200, relativePos 24 and a step of 3 give a target of 224. From X 222
            // the step would reach 225, so it is cut to 2 and the hero stops exactly on 224.
            int newPos = this.self.X + amountAndState;
            bool reached = false;
            // The arrival test uses the direction of the step.
            if (amountAndState > 0)
            {
                if (newPos >= target)
                {
                    amountAndState = target - self.X;
                    reached = true;
                }
            }
            else if (amountAndState < 0)
            {
                if (newPos <= target)
                {
                    amountAndState = target - self.X;
                    reached = true;
                }
            }


            level.heroMove.PlayWalkingAnimation();
            // A zero step keeps the current facing; otherwise the sprite is flipped when walking
            // left.
            self.IsFlipped = amountAndState == 0 ? self.IsFlipped : amountAndState < 0;
            MoveHelper.HorizontalMovement(level, amountAndState, self, mo);
            if (reached)
            {
                if (eventOnCheck != null)
                {
                    level.heroMove.PlayCheckEvent(npc, eventOnCheck);
                }
                else
                {
                    npcMove.Interact();
                }
                Deactivate();
            }
        }

        /// <summary>
        /// Turns the hero toward the NPC: flipped when standing to its right.
        /// </summary>
        public void Deactivate()
        {
            level.heroMove.RestoreAnimation();
            self.IsFlipped = self.X > npc.X;
            this.active = false;
            this.npc = null;

        }

        private int GetTargetX()
        {
            bool right = rightSide.HasValue ? rightSide.Value : relativePos > 0;
            if (!right)
            {
                return npc.X - Utility.Abs(relativePos);
            }
            else
            {
                return npc.X + Utility.Abs(relativePos);
            }
        }

        /// <summary>
        /// The step is maxRunningSpeed truncated to a whole number and signed by the chosen side,
        /// so a speed of 3.5 walks 3 pixels per update.
        /// </summary>
        private int GetStep()
        {
            bool right = rightSide.HasValue ? rightSide.Value : relativePos > 0;
            if (!right)
            {
                return -(int) level.heroMove.maxRunningSpeed;
            }
            else
            {
                return (int) level.heroMove.maxRunningSpeed;
            }
        }
    }
}
