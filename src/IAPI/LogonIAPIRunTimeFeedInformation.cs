/*
 * Groups a card id, its race ids and a pool id in one object.
 */
using System.Collections.Generic;

namespace Scenarios.IAPI
{
	internal class LogonIAPIRunTimeFeedInformation
	{
		#region Properties
		public long CardId { get; set; }
		public IEnumerable<long> RaceIds { get; set; }
		public long PoolId { get; set; }

		#endregion
	}
}
