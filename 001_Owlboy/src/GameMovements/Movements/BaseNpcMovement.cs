/*
 * Base for interactable NPC sprites. It defaults to an examine tooltip with ground and flying
 * interaction enabled, gives the sprite a generated id when it has none, and adds it to the
 * level's NPC list on content load. Interact is virtual and empty here.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class BaseNPCMovement : SpriteAnimator, INPC
    {

        public BaseNPCMovement(Level level, TextureSprite self) : base(level, self) {
            
            Tooltip = "examine";
            IsInteractable = true;
            IsFlyingInteraction = true;

            if (Utility.IsNull(self.spriteID)) {
                self.spriteID = self.Texture + GameInfo.UniqueSpriteId;
            }
        }

        public string Tooltip { get; protected set; }
        public string SecondaryTooltip { get; protected set; }


        public override void LoadAdditionalContent() {

            // The id check keeps a sprite from being registered twice under the same id.
            if (!level.npcList.ContainsKey(self.spriteID)) {
                level.AddToNpcList(self);
            }
            base.LoadAdditionalContent();
        }

        public bool IsInteractable { get; protected set; }

        public bool IsFlyingInteraction { get; protected set; }

        public virtual void Interact() {
            
        }
    }
}
