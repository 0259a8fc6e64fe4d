/*
 * A Torque whose whole Update, including the base sprite update, is skipped while it is passive,
 * which is the default, until SetPassive(false) is called. SetVillageManager only stores the
 * manager it is given.
 */
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class TorquePassive : Torque
	{
		private bool isPassive;

		private ManagerTorqueVillage villageManager;

		public TorquePassive(Level level, TextureSprite self) : base(level, self)
		{
			isPassive = true;
		}

		public void SetVillageManager(ManagerTorqueVillage manager)
		{
			villageManager = manager;
		}

		public void SetPassive(bool setPassive)
		{
			isPassive = setPassive;
		}

		public override void Update(Sprite parent)
		{
			if (!isPassive)
			{
				base.Update(parent);
			}
		}
	}
}
