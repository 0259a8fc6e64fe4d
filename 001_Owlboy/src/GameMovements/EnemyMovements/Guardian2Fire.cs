/*
 * Fire and smoke sprites that start hidden and fade in or out on command from the guardian's
 * movement logic. During content loading each one adds itself to a list on the Guardian2Movement
 * animator of the "Guardian" NPC, which then drives it through SetFadeDelay. While the delay
 * counts down, the sprite is shown and its alpha rises. Once the delay reaches zero, the alpha
 * falls and the sprite is hidden when it is fully transparent. The floor fire fades at 0.01 per
 * update and the others at 0.025.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
    using Owlboy.ScreenManagement.Animators;

    public class Guardian2FireBase : SpriteAnimator
    {
        /// <summary>
        /// Updates left in which the sprite stays shown and fades in; zero or less means it fades
        /// out.
        /// </summary>
        private int fadeDelay;

        public Guardian2FireBase(Level level, TextureSprite self) : base(level, self)
        {
            self.Visible = false;
        }

        public override void Update(Sprite parent)
        {
            // Example: SetFadeDelay(60) keeps the sprite fading in for 60 updates; at 0.025 per
            // step, alpha reaches 1 after 40 of them and then holds.
            if (this.fadeDelay > 0)
            {
                this.fadeDelay--;
                this.self.Visible = true;
                this.self.Alpha = GamedevUtility.Utility.StepTowards(this.self.Alpha, 0.025f, 1f);
                return;
            }

            this.self.Alpha = GamedevUtility.Utility.StepTowards(this.self.Alpha, 0.025f, 0f);

            // Visible turns off only after alpha reaches zero, so the whole fade-out is seen
            // first.
            if (this.self.Alpha <= 0f)
            {
                this.self.Visible = false;
            }
        }

        /// <summary>
        /// Replaces the count rather than adding to it, so a later call can shorten or lengthen the
        /// burn.
        /// </summary>
        public virtual void SetFadeDelay(int f)
        {
            this.fadeDelay = f;
        }
    }

    public class Guardian2FireLeft : Guardian2FireBase
    {
        public Guardian2FireLeft(Level level, TextureSprite self) : base(level, self)
        {
            self.Visible = false;
        }

        public override void LoadAdditionalContent()
        {
            // The "Guardian" NPC and its Guardian2Movement animator must exist by the time content
            // loads.
            var guard = this.level.npcList["Guardian"].MustGetAnimator<Guardian2Movement>();
            guard.fireListLeft.Add(this);
            base.LoadAdditionalContent();
        }
    }

    public class Guardian2FireRight : Guardian2FireBase
    {
        public Guardian2FireRight(Level level, TextureSprite self) : base(level, self)
        {
            self.Visible = false;
        }

        public override void LoadAdditionalContent()
        {
            var guard = this.level.npcList["Guardian"].MustGetAnimator<Guardian2Movement>();
            guard.fireListRight.Add(this);
        }
    }

    public class Guardian2FireFloor : SpriteAnimator
    {
        private int fadeDelay;

        public Guardian2FireFloor(Level level, TextureSprite self) : base(level, self)
        {
            self.Visible = false;
        }

        public override void LoadAdditionalContent()
        {
            var guard = this.level.npcList["Guardian"].MustGetAnimator<Guardian2Movement>();
            guard.fireListFloor.Add(this);
        }

        public virtual void SetFadeDelay(int f)
        {
            this.fadeDelay = f;
        }

        public override void Update(Sprite parent)
        {
            if (this.fadeDelay > 0)
            {
                this.fadeDelay--;
                this.self.Visible = true;
                // Slower than the wall fires: a full fade takes 100 updates instead of 40.
                this.self.Alpha = GamedevUtility.Utility.StepTowards(this.self.Alpha, 0.01f, 1f);
                return;
            }

            this.self.Alpha = GamedevUtility.Utility.StepTowards(this.self.Alpha, 0.01f, 0f);

            if (this.self.Alpha <= 0f)
            {
                this.self.Visible = false;
            }
        }
    }

    public class Guardian2Smoke : SpriteAnimator
    {
        private int fadeDelay;

        public Guardian2Smoke(Level level, TextureSprite self) : base(level, self)
        {
            this.self.Visible = false;
        }

        public override void LoadAdditionalContent()
        {
            var guard = this.level.npcList["Guardian"].MustGetAnimator<Guardian2Movement>();
            guard.smokeList.Add(this);
        }

        public virtual void SetFadeDelay(int f)
        {
            this.fadeDelay = f;
        }

        public override void Update(Sprite parent)
        {
            if (this.fadeDelay > 0)
            {
                this.fadeDelay--;
                this.self.Visible = true;
                this.self.Alpha = GamedevUtility.Utility.StepTowards(this.self.Alpha, 0.025f, 1f);
                return;
            }

            this.self.Alpha = GamedevUtility.Utility.StepTowards(this.self.Alpha, 0.025f, 0f);

            if (this.self.Alpha <= 0f)
            {
                this.self.Visible = false;
            }
        }
    }
}
