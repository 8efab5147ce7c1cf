namespace TimeRunner.Levels
{
	/// <summary>
	/// A song's run: its tempo, speeds and one barrier set a beat. The current beat is also the score.
	/// </summary>
	public class Level
	{
		public string levelName;
		public int beatIndex;
		public float playerForwardSpeed;
		public float defaultTimeScale;

		protected float beatsPerMinute;
		protected Set[] sets;

		// Past the last beat the tunnel stays open.
		static Set open = new Set(0, 0, 0, 0, 0, 0);

		public float BPS
		{
			get { return beatsPerMinute / 60f; }
		}

		public float SPB
		{
			get { return 60f / beatsPerMinute; }
		}

		public int beats
		{
			get { return sets.Length; }
		}

		// Returns the set for the current beat and moves on to the next beat.
		public Set NextSet()
		{
			Set set = beatIndex < sets.Length ? sets[beatIndex] : open;
			beatIndex++;
			return set;
		}
	}
}
