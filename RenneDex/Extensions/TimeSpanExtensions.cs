/*
 * Floors a span to a whole multiple of another span; for example, 7 min by 5 min gives 5 min.
 */
using System;

namespace RenneDex.Extensions
{
	public static class TimeSpanExtensions
	{
		public static TimeSpan RoundTimeSpanDown(this TimeSpan span, TimeSpan roundingTimeSpan)
		{
			var roundingInTicks = roundingTimeSpan.Ticks;
			var roundedTicks = (long) (Math.Floor((double) span.Ticks / roundingInTicks) * roundingInTicks);

			return new TimeSpan(roundedTicks);
		}
	}
}
