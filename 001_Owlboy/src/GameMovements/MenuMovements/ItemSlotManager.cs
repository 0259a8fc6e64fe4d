/*
 * Builds a vertical list of slots, one for each unlocked item. The manager creates a 32x32 sprite
 * per item, stacked downward from its own position, and attaches an ItemSlot to it. When each
 * ItemSlot loads, it clones every sprite inside the named template container into its slot. Each
 * clone keeps its offset from the template and follows the slot. The name and description clones
 * get label animators carrying the item's text, the icon clone is hidden, and any other clone is
 * left as copied. The template must be present in the screen's menu sprites when the slots load.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.Screens;

namespace Owlboy.GameMovements.MenuMovements
{
    public class ItemSlotManager : MenuSpriteAnimator
    {
        /// <summary>
        /// Name of the menu sprite whose Container animator is the layout template, taken from the
        /// first argument. ItemSlots read it through their manager.
        /// </summary>
        readonly string templateName;
        public ItemSlotManager(MenuScreen screen, TextureSprite self, Arguments args) : base(screen, self)
        {
            templateName = args[0];
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            int x = self.X;
            int y = self.Y;

            int i = 0;
            foreach (var item in screen.GameLevel.Unlocks.GetUnlockedItems())
            {
                // Each slot sits one slot height below the previous one. With the manager at
                // y=100, the slots land at 100, 132, 164 and so on.
                var slot = TextureSprite.CreateSprite(level, "white", 32, 32, x, y, self.Layer, addToLayer: true);
                slot.X = x;
                slot.Y = y;

                // i is the zero-based slot index, later used in clone IDs and the "slot" value.
                var itemSlot = new ItemSlot(screen, slot, this, i, item);
                slot.AddAnimator(itemSlot);
                i++;
                y += slot.Height;
            }
        }

        public class ItemSlot : MenuSpriteAnimator
        {
            readonly ItemSlotManager manager;
            readonly UnlockedItem item;
            readonly int slotNum;

            public ItemSlot(MenuScreen screen, TextureSprite self, ItemSlotManager manager, int slotNum, UnlockedItem item) : base(screen, self)
            {
                this.manager = manager;
                this.slotNum = slotNum;
                this.item = item;
            }

            public override void LoadAdditionalContent()
            {
                base.LoadAdditionalContent();
                // The template is looked up by name every time a slot loads, and it is expected to
                // carry a Container animator.
                var template = screen.MenuSprites[manager.templateName].MustGetAnimator<Container>();

                var children = Container.GetSpritesContainedIn(screen, template.self);
                foreach (var containedSprite in children)
                {
                    // Cloning happens before the switch, so even the default case leaves a visible
                    // copy in the slot.
                    var slot = CloneToSlot((TextureSprite)containedSprite.sprite, template.self);
                    switch (containedSprite.sprite.spriteID)
                    {
                        case "ItemIcon":
                            slot.Visible = false;
                            continue;
                        case "ItemName":
                            var itemName = UnlockedItems.GetName(item.id);
                            var amount = item.amount;
                            // The count appears only above 1, as in "Name x 3".
                            if (amount > 1)
                                itemName += " x " + amount;
                            // This overwrites the "ID:slot" form set in CloneToSlot with the
                            // display text the label reads.
                            slot.spriteID = itemName;
                            var paddedLabel = new PaddedLabel(screen, slot);
                            slot.AddAnimator(paddedLabel);
                            break;
                        case "ItemDescription":
                            var itemDescription = UnlockedItems.GetDescription(item.id);
                            slot.spriteID = itemDescription;
                            var label = new Label(screen, slot);
                            slot.AddAnimator(label);
                            break;
                        default:
                            continue;
                    }
                }
            }

            TextureSprite CloneToSlot(TextureSprite cloneSource, TextureSprite template)
            {
                // Texture name and size are copied so the clone looks like the template child.
                var newNames = cloneSource.TexRenderer.textureName;
                var newWidth = cloneSource.Width;
                var newHeight = cloneSource.Height;

                var cloned = new TextureSprite(
                    _spriteHandler,
                    newNames, newWidth, newHeight
                    );
                cloned.LoadTexture();
                cloned.Visible = true;
                cloned.flipped = cloneSource.flipped;
                cloned.origin = cloneSource.origin;
                cloned.TexRenderer.SourceRect = cloneSource.TexRenderer.SourceRect;
                cloned.DestinationRect = cloneSource.DestinationRect;

                //Copy positional stuff
                cloned.spriteID = cloneSource.spriteID + ":" + slotNum;
                // Stores the slot number on the clone under "slot".
                cloned.AlterableValues["slot"] = slotNum;
                // The source's offset from the template is reapplied to this slot. For example, a
                // source at (50,20) with the template at (40,10) gives a delta of (10,10), so a
                // slot at (0,100) puts the clone at (10,110).
                var deltaX = cloneSource.X - template.X;
                var deltaY = cloneSource.Y - template.Y;
                cloned.X = self.X + deltaX;
                cloned.Y = self.Y + deltaY;
                // FollowTarget receives the same deltas so the clone keeps that offset relative to
                // the slot.
                cloned.AddAnimator(new FollowTarget(screen.Sprites, self, template, deltaX, deltaY));
                cloned.Layer = self.Layer;
                return cloned;
            }
        }

    }
}
