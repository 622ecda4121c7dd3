/*
 * Runs a place, cancel and balance sequence through the IAPI. The list order matters, because the
 * cancel step reads the first entry as the place step. StopOnError returns true, and the pre- and
 * post-hooks only defer to the base.
 */
using Common;
using System.Collections.Generic;

namespace Scenarios.IAPI
{
	public class PlacePoolBetViaIAPI : ExecuteChainedCommands
	{
		protected override IEnumerable<IChainedCommand> GenerateCommands(NameValue[] parameters)
		{
			return new List<IChainedCommand>
				{
					new PlacePoolBetChainedCommand(parameters),
					new CancelPoolBetChainedCommand(parameters),
					new GetBalanceChainedCommand(parameters)
				};
		}

		protected override bool StopOnError
		{
			get
			{
				return true;
			}
		}
		protected override void PreStart()
		{
			base.PreStart();
		}

		protected override void PostEnd()
		{
			base.PostEnd();
		}
	}
}
