/*
 * Runs a wall torch that fire lights; lighting can start a level event and change darkness areas.
 * Arguments are positional: args[0] is the maximum light radius, args[1] the event name, and each
 * later one a darkness-area change parsed into a DarknessAreaInsert in LoadAdditionalContent.
 * LightTorch applies those changes through the DarknessControlMovement and switches to animation
 * 2, which bulletDamage reads as lit. If the event's flag is set, LoadAdditionalContent lights the
 * torch at load. CreatePickupTorch swaps the torch for a throwable lit pickup.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.LightMovements;
using Owlboy.LightSystem.LightSources;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;

namespace Owlboy.GameMovements.LightMovements
{
    public class TorchLightable : SpriteAnimator, IShootable
    {
        PulseLight light;
        TextureSpriteAnimator anims;
        string eventName;

        DarknessControlMovement darknessControl;
        List<DarknessAreaInsert> darknessAreas;

        string[] args;

        public bool IgnoreAim
        {
            get { return false; }
        }

        public TorchLightable(Level level, TextureSprite self, string[] args, PulseLight light, TextureSpriteAnimator anims, DarknessControlMovement darknessControl)
            : base(level, self)
        {
            this.light = light;
            // The torch starts with a target radius of 64; AddRadius in LightTorch grows it later.
            this.light.SetTargetRadius(64);
            this.light.distinguishable = false;
            this.args = args;

            self.Animator = anims;
            self.AddAnimator(light);

            this.anims = anims;
            anims.setAnimation(0, false, 0);
            anims.active = true;

            // With no args the maximum radius is 256. An empty args[0] leaves MaxRadius as
            // PulseLight set it, and a non-numeric one makes int.Parse throw.
            if (args.Length > 0)
            {
                if (args[0] != "")
                {
                    light.MaxRadius = int.Parse(args[0]);
                }
            }
            else
            {
                light.MaxRadius = 256;
            }

            this.darknessControl = darknessControl;

            if (args.Length > 1)
            {
                if (args[1] != "")
                {
                    eventName = args[1];
                    LevelCreator.AddEvent(level, eventName);
                }
            }

            self.SetCollisionDefinition(new Rectangle(-14, -64, 28, 48));
        }

        public void SetTargetRadius(float r)
        {
            // Outside radius changes apply only when the torch has no event or its event flag is
            // not yet set, so after the event has run the lit radius stays.
            if (!Utility.IsNotNull(eventName) || !level.Flags.ContainsKey(eventName))
            {
                light.SetTargetRadius(r);
            }
        }

        /// <summary>
        /// Unlike SetTargetRadius, this ignores the event flag and also returns to animation 0.
        /// </summary>
        public void SnuffOut(float r)
        {
            anims.setAnimation(0, false, 0);
            light.SetTargetRadius(r);
        }

        public override void LoadAdditionalContent()
        {
            // Each argument from index 2 on becomes a DarknessAreaInsert.
            if (args.Length > 2)
            {
                darknessAreas = new List<DarknessAreaInsert>();
                for (int i = 2; i < args.Length; i++)
                {
                    var insert = new DarknessAreaInsert(args[i]);
                    darknessAreas.Add(insert);
                }
            }

            // Lighting at load skips StartEvent, so the event does not run again.
            if (Utility.IsNotNull(eventName) && level.Flags.ContainsKey(eventName))
            {
                LightTorch();
            }

            base.LoadAdditionalContent();
        }

        new public BulletCollisionType bulletCollision
        {
            get;
            private set;
        }

        new public void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            // Bullets are destroyed by default. LightTorch switches this to Nothing, so the bullet
            // that lights the torch passes through, as do GeddyBullet shots.
            bulletCollision = BulletCollisionType.Destroy;

            var bulletType = bullet.GetBulletType;
            if (bullet.fireDamage > 0 || bulletType == BulletType.WilkFireball)
            {
                // Animation 2 is the lit state, so a lit torch is not lit again and its event does
                // not restart.
                if (anims.CurrentAnimation != 2)
                {
                    LightTorch();

                    if (eventName != null)
                    {
                        StartEvent(eventName);
                    }
                }
            }

            if(bulletType == BulletType.GeddyBullet)
            {
                bulletCollision = BulletCollisionType.Nothing;
            }
        }

        /// <summary>
        /// No action affects this torch; it returns false for all of them.
        /// </summary>
        public bool HurtEnemy(int damage, string action = null, SpriteAnimator otherMovement = null)
        {
            return false;
        }

        void LightTorch()
        {
            light.AddRadius(999f);
            anims.setAnimation(2, false, 0);

            if (darknessAreas != null)
            {
                foreach (var insert in darknessAreas)
                {
                    // insertIndex counts from 1, so an insert written with index 1 changes
                    // darkness area 0; the area is read, changed and written back with
                    // SetDarknessArea.
                    var darknessArea = darknessControl.GetDarknessArea(insert.insertIndex - 1);
                    darknessArea.dimValue = insert.dimValue;
                    darknessArea.dimToValue = insert.dimToValue;
                    darknessArea.darknessDirection = insert.darknessDirection;
                    darknessControl.SetDarknessArea(insert.insertIndex - 1, darknessArea);
                }
            }
            bulletCollision = BulletCollisionType.Nothing;
        }

        /// <summary>
        /// Passes rectId to the darkness control, then updates the stored dimValue of inserts whose
        /// insertIndex equals rectId, so a later LightTorch applies the new value.
        /// </summary>
        public void SetDimValue(int rectId, int dimValue)
        {
            darknessControl.SetDimValue(rectId, dimValue);
            // darknessAreas is null when fewer than three args were given.
            if (darknessAreas == null)
            {
                return;
            }
            foreach (var insert in darknessAreas)
            {
                if (insert.insertIndex == rectId)
                {
                    insert.dimValue = dimValue;
                }
            }
        }

        public void Destroy()
        {
            level.darknessControl.RemoveLightSource(light);
            light.self.destroy();
            self.destroy();
        }

        /// <summary>
        /// Replaces the standing torch with a throwable pickup at the same X and 64 pixels higher,
        /// with its own 48-radius light and a TorchPickup animator; it removes the old light from
        /// the darkness control and destroys this sprite.
        /// </summary>
        public void CreatePickupTorch()
        {
            var sprTorch = new TextureSprite(_spriteHandler, 81, 28, "Levels\\Dungeon2\\sprTorchKnockedOver_81x28_strip8", "Levels\\Dungeon2\\sprTorchKnockedOverLit_81x28_strip9");
            sprTorch.SpriteRenderer.loadTexture();
            sprTorch.X = self.X;
            sprTorch.Y = self.Y - 64;

            var anims = new TextureSpriteAnimator(_spriteHandler, 2);
            // Animation 0 has 8 frames and animation 1 has 9, both at 0.15.
            anims.setAnimationDetails(0, 8, -1, 0, 0.15f, -1, "", 0);
            anims.setAnimationDetails(1, 9, -1, 0, 0.15f, -1, "", 0);
            anims.active = true;

            sprTorch.setOriginMiddle();
            sprTorch.spriteID = "TorchPickup";
            sprTorch.AddAnimator(anims);
            sprTorch.SetCollisionDefinition(new Rectangle(-32, -10, 64, 20));

            var pickupItem = new PickUpItem(level, sprTorch);
            pickupItem.IsThrowable = true;
            pickupItem.SpeedMax = 4;
            sprTorch.AddAnimator(pickupItem);

            var light = new PulseLight(level, sprTorch);
            light.MaxRadius = 48;
            light.AddRadius(48);
            sprTorch.AddAnimator(new TorchPickup(level, sprTorch, light, anims, "torchPickupLightened"));
            level.spriteLayer.AddSprite(sprTorch);

            level.darknessControl.RemoveLightSource(this.light);
            self.destroy();
        }

        class DarknessAreaInsert
        {
            public int insertIndex;
            public float dimValue;
            public float dimToValue;
            public DarknessDirection darknessDirection;

            /// <summary>
            /// Parses "index:value" or "index:direction:value:toValue", dividing the percentages by
            /// 100. "2:left:80:20" gives index 2, Left, 0.8 and 0.2; "3:50" gives index 3 and 0.5,
            /// with dimToValue 0 and the default direction. A three-part string takes the short
            /// form, so its second part must be an integer or int.Parse throws.
            /// </summary>
            public DarknessAreaInsert(string dimValues)
            {
                var splitValue = dimValues.Split(":".ToCharArray());
                insertIndex = splitValue[0].AsInt();
                if (splitValue.Length > 3)
                {
                    darknessDirection = ParseDirection(splitValue[1]);
                    dimValue = int.Parse(splitValue[2]) / 100f;
                    dimToValue = int.Parse(splitValue[3]) / 100f;
                }
                else
                {
                    dimValue = int.Parse(splitValue[1]) / 100f;
                }
            }

            DarknessDirection ParseDirection(string direction)
            {
                // Case-insensitive; any word other than left, right, up or down throws
                // ArgumentException.
                switch (direction.ToLowerInvariant())
                {
                    case "left":
                        return DarknessDirection.Left;
                    case "right":
                        return DarknessDirection.Right;
                    case "up":
                        return DarknessDirection.Up;
                    case "down":
                        return DarknessDirection.Down;
                    default:
                        throw new ArgumentException("No Dirction could be parsed from string");

                }
            }
        }
    }
}
