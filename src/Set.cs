namespace TimeRunner.Levels
{
	/// <summary>
	/// The barrier layout of one beat: a value for each of the six tunnel sides, nonzero for a barrier.
	/// </summary>
	public class Set
	{
		int[] sides;

		public Set(params int[] sides)
		{
			this.sides = sides;
		}

		public int this[int i]
		{
			get { return sides[i]; }
		}
	}
}
