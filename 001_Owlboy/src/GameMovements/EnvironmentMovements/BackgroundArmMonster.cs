/*
 * Spawns a ring of background arms evenly spaced from a random start angle, then drives them every
 * frame while active. The arms are created with this object as their base and read its position,
 * radius and angle offset through IBackgroundArmBase. LoadAdditionalContent takes the frame
 * provider from the "DebrisSpawner" NPC's FallDebrisSpawner animator, so that NPC must exist when
 * content loads.
 */
using System.Collections.Generic;
using Owlboy.GameMovements.Movements;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Animators = Owlboy.ScreenManagement.Animators;
using Movements = Owlboy.GameMovements.Movements;

namespace Owlboy.GameMovements.EnvironmentMovements
{
	public class BackgroundArmMonster : Animators.SpriteAnimator, IBackgroundArmBase
    {
        #region Fields

        private List<BackgroundArm> arms;

        private float sinStep;

        #endregion

        #region Constructors and destructors

        public BackgroundArmMonster(Level level, TextureSprite self, Arguments args)
            : base(level, self)
        {
            // Falls back to 5 arms when the "numArms" argument is absent.
            int armCount = args.GetMaybe<int>("numArms").OrElse(5);

            // Spacing divides the full circle by the arm count, e.g. 5 arms are 72 degrees apart,
            // so the last arm lands one step short of the first.
            Deg angleDiff = new Deg(360) / armCount;
            // The random start angle is shifted by -180 degrees before the first arm is placed.
            Deg angle = Deg.Random - new Deg(180);

            arms = new List<BackgroundArm>();
            for (int i = 0; i < armCount; i++)
            {
                // Each arm gets this object as its base, which is how the arms reach Pos, Radius
                // and AngleOffset.
                BackgroundArm newArm = BackgroundArm.CreateArm(level, self, this, angle.Rad);
                arms.Add(newArm);
                angle += angleDiff;
            }

            Radius = 40;

            self.setOriginMiddle();

            self.Layer.Remove(self);
            self.Layer.Add(self);
        }

        #endregion

        #region Public Methods and Operators

	    public override void LoadAdditionalContent()
	    {
		    FpsProvider = level.npcList["DebrisSpawner"].MustGetAnimator<FallDebrisSpawner>();
	    }
		
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
            {
                return;
            }

            // AngleOffset is the sine of sinStep taken as radians, so it always stays within -1 to
            // 1 radian.
            AngleOffset = new Rad((float) System.Math.Sin(sinStep));

            foreach (var arm in arms)
            {
                // Arms get a null parent; they hold this object from creation instead.
                arm.Update(null);
            }
        }

        #endregion

        #region Public Properties

	    public IFPSProvider FpsProvider
	    {
		    get;
		    set;
	    }

	    public Vector2 Pos
        {
            get
            {
                return self.Pos;
            }
        }
        
		public Rad AngleOffset
        {
            get;
            private set;
        }

        public float Radius
        {
            get;
            private set;
        }

        #endregion
    }
}
