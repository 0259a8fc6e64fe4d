/*
 * Base for chains of spinning blades driven by another sprite's offset. The constructor reads
 * numBlades (required), relativeSpeed (default 3) and reverse (default false). It then builds the
 * blades, using this sprite as the first and copies of its texture and size for the rest, each
 * with its own EnemyBlade. LoadAdditionalContent finds the offset provider and asks the subclass
 * to place the blades. Because this happens in the base constructor, subclass constructors can
 * already use blades.
 */
namespace Owlboy.GameMovements.Movements {
	using System.Collections.Generic;
	using System.Linq;
	using GamedevUtility;
	using Movements;

	public abstract class UnscriptedCongaBlade : Owlboy.ScreenManagement.Animators.SpriteAnimator {
		protected float currentOffset;
		protected List<TextureSprite> blades;

		private Option<string> offsetProviderName;

		protected Option<IBladeOffsetProvider> OffsetProvider {get; set;}
		protected float RelativeSpeed {get; set;}
		protected bool Reverse {get; set;}

		protected UnscriptedCongaBlade(Level level, TextureSprite self, Arguments args) : base(level, self) {
			int bladeCount = args.Get<int>("numBlades");
			this.offsetProviderName = args.GetMaybe<string>("offsetProvider");
			this.RelativeSpeed = args.GetMaybe<float>("relativeSpeed").OrElse(3);
			this.Reverse = args.GetMaybe<bool>("reverse").OrElse(false);

			this.blades = this.MakeAllBlades(bladeCount);
			self.UpdateOffscreen = true;
		}

		/// <summary>
		/// Looks the provider up by name in npcList and takes the first IBladeOffsetProvider
		/// animator. First throws if that sprite has none.
		/// </summary>
		public override void LoadAdditionalContent() {
			base.LoadAdditionalContent();

			if (this.offsetProviderName.HasValue) {
				string name = this.offsetProviderName.Value;
				Sprite offsetSprite = this.level.npcList[name];
				IBladeOffsetProvider offsetter = offsetSprite.SpriteAnimators.OfType<IBladeOffsetProvider>().First();
				this.OffsetProvider = new Option<IBladeOffsetProvider>(offsetter);
			}

			int totalDistance = this.CalculateTotalDistance();
			// Integer spacing: a 300 px path with 4 blades gives 75.
			int betweenEach = totalDistance / this.blades.Count;
			this.PositionBladesAlongScript(betweenEach);
		}

		private List<TextureSprite> MakeAllBlades(int bladeCount) {
			var bladeList = new List<TextureSprite>();

			this.self.setOriginMiddle();
			var blade1 = new EnemyBlade(this.level, this.self);
			this.self.AddAnimator(blade1);
			bladeList.Add(this.self);
			// The sprite itself is always the first blade, so a count of 0 or 1 still yields one
			// blade.
			for (int i = 1; i < bladeCount; i ++) {
				TextureSprite extraBlade = this.MakeNewBlade();
				extraBlade.setOriginMiddle();
				bladeList.Add(extraBlade);
			}

			return bladeList;
		}

		private TextureSprite MakeNewBlade() {
			string[] textureName = this.self.TexRenderer.textureName;
			int width = this.self.Width;
			int height = this.self.Height;

			var newBlade = TextureSprite.CreateSprite(this.level, textureName, width, height, this.self.X, this.self.Y, this.self.Layer, true);
			newBlade.setOriginMiddle();

			var bladeAnim = new EnemyBlade(this.level, newBlade);
			newBlade.AddAnimator(bladeAnim);

			return newBlade;
		}

		protected abstract int CalculateTotalDistance();

		protected abstract void PositionBladesAlongScript(int betweenEach);
	}
}
