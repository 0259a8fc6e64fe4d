/*
 * Arranges the final falling scene on load. It hides the gunner and health HUD and adds an "end"
 * request to the hero's input-disabling. It then gives ten named parallax pieces their speeds,
 * stop points and vertical offsets, and sets the pan speed of the FinalFall manager. Two small
 * helpers fetch a piece by sprite id and apply one offset to several pieces.
 */
using Microsoft.Xna.Framework;
using Owlboy;
using Owlboy.GameMovements.EnemyMovements;

namespace Owlboy.GameMovements.Movements
{
	public class LevelManagerEndingFall : LevelManager
	{
		public LevelManagerEndingFall(Level level, TextureSprite self) : base(level, self)
		{
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			level.guiUpdater.ShowGunnerHud(false);
			level.guiUpdater.HideGunnerIcon();
			level.guiUpdater.healthBar.Hide = true;
			level.heroMove.InputDisabled.AddRequest("end");

			FinalFallManager falling = GetAnimator<FinalFallManager>("FinalFall");

			EndingFallPiece faller1 = getFaller("firstpara-1");
			EndingFallPiece faller2 = getFaller("firstpara-2");
			EndingFallPiece faller3 = getFaller("firstpara-3");
			EndingFallPiece faller4 = getFaller("firstpara-4");
			EndingFallPiece faller5 = getFaller("secondpara-1");
			EndingFallPiece faller6 = getFaller("secondpara-2");
			EndingFallPiece faller7 = getFaller("midleft");
			EndingFallPiece faller8 = getFaller("midright");
			EndingFallPiece faller9 = getFaller("fore-1");
			EndingFallPiece faller10 = getFaller("fore-2");

			// Speeds step up by piece: 0.02 for the four firstpara pieces, 0.04 for secondpara,
			// then 0.06 and 0.1 for the two middle ones.
			faller1.SetSpeed(0.02f);
			faller2.SetSpeed(0.02f);
			faller3.SetSpeed(0.02f);
			faller4.SetSpeed(0.02f);
			faller5.SetSpeed(0.04f);
			faller6.SetSpeed(0.04f);
			faller7.SetSpeed(0.06f);
			faller8.SetSpeed(0.1f);

			// Only the two middle pieces get a stop point and a stop speed; the para and fore
			// pieces get none here.
			faller7.SetStopPoint(410);
			faller8.SetStopPoint(405);
			faller7.SetStopSpeed(0.0001f);
			faller8.SetStopSpeed(0.00012f);

			// The fore pieces are the only ones with a negative speed, the opposite sign to every
			// other piece.
			faller9.SetSpeed(-0.05f);
			faller10.SetSpeed(-0.05f);

			setOffset(-20, faller8);
			setOffset(-40, faller7);
			setOffset(90, faller9, faller10);

			falling.SetPanSpeed(0.14f);
		}
		
		EndingFallPiece getFaller(string sprid)
		{
			return GetAnimator<EndingFallPiece>(sprid);
		}

		/// <summary>
		/// Because of params, one call can offset any number of pieces; with none given the loop
		/// does nothing.
		/// </summary>
		void setOffset(int y, params EndingFallPiece[] pieces) 
		{
			foreach(EndingFallPiece p in pieces) 
			{
				p.SetOffset(y);
			}
		}
	}
}
