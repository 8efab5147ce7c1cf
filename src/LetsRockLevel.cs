namespace TimeRunner.Levels
{
	/// <summary>
	/// The first level, played to the first song; its name keys the "LetsRockAnim" clip and the saved play counts.
	/// </summary>
	public class LetsRockLevel : Level
	{
		public LetsRockLevel()
		{
			levelName = "LetsRock";
			beatsPerMinute = 120f;
			// One tunnel segment (5 long) a beat.
			playerForwardSpeed = 10f;
			defaultTimeScale = 1f;
			sets = new Set[] {
				new Set(0, 0, 0, 0, 0, 0),
				new Set(0, 0, 0, 0, 0, 0),
				new Set(1, 0, 0, 0, 0, 0),
				new Set(0, 0, 0, 0, 0, 0),
				new Set(0, 0, 0, 1, 0, 0),
				new Set(0, 0, 0, 0, 0, 0),
				new Set(1, 1, 0, 0, 0, 0),
				new Set(0, 0, 0, 0, 0, 0),
				new Set(0, 0, 0, 1, 1, 1),
				new Set(0, 0, 0, 0, 0, 0),
				new Set(1, 0, 1, 0, 1, 0),
				new Set(0, 0, 0, 0, 0, 0),
				new Set(0, 1, 1, 1, 1, 1),
				new Set(0, 0, 0, 0, 0, 0),
				new Set(1, 1, 1, 1, 1, 0),
				new Set(0, 0, 0, 0, 0, 0)
			};
		}
	}
}
