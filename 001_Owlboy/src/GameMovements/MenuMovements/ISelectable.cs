using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.MenuMovements
{
	/// <summary>
	/// A menu item that a MenuController can select; it belongs to the menu groups in group and is
	/// ordered by selectIndex.
	/// </summary>
	public interface ISelectable
	{
		TextureSprite self { get; }

		bool highlighted { get; set; }

		List<string> group { get; }

		int selectIndex { get; }

		bool notSelectable { get; set; }

		Option<Rectangle> SelectRectangle { get; }
	}
}
