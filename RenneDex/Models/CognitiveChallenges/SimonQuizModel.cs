using System;
using System.Collections.Generic;

namespace RenneDex.Models.CognitiveChallenges
{
	public class SimonQuizModel
	{
		public const string Basic = "basic";
		public const string Animals = "animal";
		public const string Olympics = "olympics";

		Random random;

		public List<int> GenerateSimonPattern(int maxButtons, int patternLength, Random rand = null)
		{
			// if they sent us a random, use it
			if (rand != null)
			{
				random = rand;
			}
			// otherwise, create a new one
			else if (random == null)
			{
				random = new Random();
			}
			
			var ret = new List<int>();
			for (int i = 0; i < patternLength; ++i)
			{
				ret.Add(random.Next(maxButtons));
			}
			return ret;
		}

		public int GenerateNext(int maxButtons, Random rand = null)
		{
			// if they sent us a random, use it
			if (rand != null)
			{
				random = rand;
			}
			// otherwise, create a new one
			else if (random == null)
			{
				random = new Random();
			}
			
			return random.Next(maxButtons);
		}
	}
}
