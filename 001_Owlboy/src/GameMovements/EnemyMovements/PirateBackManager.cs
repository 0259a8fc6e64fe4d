/*
 * Invisible placeholder that, on loading, spreads args[0] background pirates evenly across its
 * first defined rectangle at its own Y. Each pirate copies its texture, size, layer, facing and
 * rectangles. With width 300 and amount 3, the X offsets are 0, 100 and 200.
 */
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class PirateBackManager : SpriteAnimator
	{
		private string[] args;
		public PirateBackManager(Level level, TextureSprite self, string[] args) : base(level, self)
		{
			this.args = args;
			self.Visible = false;
		}

		public override void LoadAdditionalContent()
		{
			int amount = args[0].AsInt();
			for (int i = 0; i < amount; i++)
			{
				int x = self.definedRectangles[0].X + self.definedRectangles[0].Width / amount * i;
				int y = self.Y;
				var p = TextureSprite.CreateSprite(level, self.Texture, self.Width, self.Height, x, y, self.Layer, true);
				p.IsFlipped = self.IsFlipped;
				p.definedRectangles = self.definedRectangles;
				var back = new PirateBack(level, p);
				p.AddAnimator(back);
				back.LoadAdditionalContent();
			}
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
		}
	}
}
