using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.LightSystem.LightSources;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy
{
    namespace GameMovements
    {
        namespace LightMovements
        {
            // TorchPickup.cs
            //
            // Movement class for the torch pickups used.
            // Lits a torch pickup on bullet damage.

            public class TorchPickup : BaseEnemyMovement
            {
                /// <summary>
                /// Torch that is lit by any bullet hit and starts its event only the first time.
                /// </summary>
                private PulseLight light;
                private TextureSpriteAnimator anims;

                private string eventName = "";
                private bool inside;
                /// <summary>
                /// rectInside and inside are kept as fields but are not read in this class.
                /// </summary>
                private Rectangle rectInside;

                /// <summary>
                /// Constructor for the torch pickup.
                /// </summary>
                /// <param name="level">Reference to the current level.</param>
                /// <param name="self">TextureSprite representing the torch.</param>
                /// <param name="light">Light shown when the torch is lit.</param>
                /// <param name="anims">Animator of the torch.</param>
                /// <param name="eventName">Event started when the torch is lit.</param>
                public TorchPickup(Level level, TextureSprite self, PulseLight light, TextureSpriteAnimator anims, string eventName) : base(level, self)
                {
                    this.light = light;
                    // The light is capped at 192 pixels here, and the cap is set again when the
                    // torch is lit.
                    this.light.MaxRadius = 192;
                    this.light.distinguishable = false;

                    self.AddAnimator(this.light);
                    this.anims = anims;

                    // An empty name skips registration, so eventName stays "" and StartEvent later
                    // receives "".
                    if(eventName != "")
                    {
                        this.eventName = eventName;
                        LevelCreator.AddEvent(level, eventName);
                    }

                    rectInside = new Rectangle(-128, -128, 256, 256);
                }

                public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
                {
                    // A radius of 0 means the torch is unlit; once lit, later hits are ignored and
                    // the event cannot fire again.
                    if(this.light.GetRadius() == 0)
                    {
                        this.light.MaxRadius = 192;
                        this.light.AddRadius(999);
                        this.anims.setAnimation(1, false);
                        // The base damage handling runs only on the hit that lights the torch.
                        base.bulletDamage(bullet, parent, damage, isProjectile);

                        StartEvent(this.eventName);
                    }
                }

                public override void Update(Sprite parent)
                {
                    base.Update(parent);
                }
            }
        }
    }
}
