/*
 * Bonus that refills a crowd's ability charge, or its reserve while the ability is active, and
 * refuses when the ability is already usable. A local player's pickup logs EnergyGain and plays a
 * sound.
 */
namespace Gameplay.Bonuses
{
	using Gameplay.Units;

	public class BonusAbilityRecharge : BonusesController.BonusBehaviour
	{
		public override bool Interact(Unit unit)
		{
			var crowd = unit?.Crowd;
			if (crowd == null || crowd.IsAbilityCanUse)
				return false;

			if (crowd.IsAbilityInUse)
				crowd.AbilityChargeReserve = 1;
			else
				crowd.AbilityCharge = 1;

			if (crowd.Player.IsLocal)
			{
				Data.Users.Instance.Local.Statistics.Log(Data.Statistics.UserStat.EnergyGain);
				Dordevel.SoundManager.Play("SUCCESS_PICKUP_Collect_Beep_12");
			}
			return true;
		}
	}
}
