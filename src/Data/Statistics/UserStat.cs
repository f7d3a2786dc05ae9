namespace Data.Statistics
{
	/// <summary>
	/// The numbers are those of PlayerStatistics.ParamType, whose saved statistics are read back as these.
	/// </summary>
	public enum UserStat
	{
		Session = 0,
		GameStart = 1,
		GameOver = 2,
		GameWon = 3,

		PlaceSumm = 4,
		Kill = 5,
		Death = 6,

		MobTaken = 7,
		MobSteal = 8,
		AbilityUsed = 9,

		EnergyGain = 10,

		/// <summary>
		/// ScoreMax keeps the maximum logged value instead of a sum.
		/// </summary>
		ScoreMax = 11,

		CreepConsume = 12,
		MobConsume = 13,
	}
}
