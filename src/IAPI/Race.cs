/*
 * Describes a race: its id, post time, status code, and the pools and cards it lists.
 */
using System;
using System.Collections.Generic;

namespace Scenarios.IAPI
{
	public class Race
	{
		#region Properties
		public long RaceId { get; set; }
		public DateTime PostTime { get; set; }
		public int RaceStatus { get; set; }
		public IEnumerable<Pool> PoolList { get; set; }
		public IEnumerable<Card> CardList { get; set; }
		#endregion
	}
}
