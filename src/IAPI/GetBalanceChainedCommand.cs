/*
 * Fetches the balance for the session token, after an optional pause. Unlike the cancel step, this
 * one runs unless "getBalance" is present and false. Chain is empty because the request is
 * complete when the command is constructed and needs nothing from earlier steps.
 */
using Common;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.GetBalance.V2;
using IAPI.Director;
using ServiceUtilities;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Scenarios.IAPI
{
	internal class GetBalanceChainedCommand : ChainedCommand
	{
		private readonly Command<GetBalanceRequest, GetBalanceResponse> getBalance;
		private readonly bool perform;
		private readonly TimeSpan sleepDuration;
		private readonly string sessionToken;
		public GetBalanceChainedCommand(NameValue[] parameters) : base("GetBalance")
		{
			// A missing key means true; a present value must parse as a boolean or Convert throws
			// FormatException.
			perform = parameters.ContainsKey("getBalance") ? Convert.ToBoolean(parameters.GetValue("getBalance")) : true;
			if (perform)
			{
				sessionToken = parameters.GetValue("sessionToken");
				getBalance = new GetBalanceCommandV2(parameters.GetValue("iapiurl"))
					.SetRequestObject(new GetBalanceRequest()
					{
						sessionToken = parameters.GetValue("sessionToken")
					});

				// The pause is given in seconds and defaults to zero, which means no wait.
				sleepDuration = parameters.ContainsKey("getBalanceSleepS") ? TimeSpan.FromSeconds(Convert.ToDouble(parameters.GetValue("getBalanceSleepS"))) : TimeSpan.FromSeconds(0);
			}
		}

		protected override bool Perform
		{
			get
			{
				return perform;
			}
		}

		public override void Chain(IEnumerable<IChainedCommand> commands)
		{
		}

		protected override void execute(CancellationToken cancellationToken)
		{
			// The sleep blocks the thread and does not watch cancellationToken.
			Thread.Sleep(sleepDuration);
			getBalance.Execute();
		}

		private bool isDisposed;
		/// <summary>
		/// isDisposed guards against disposing getBalance twice; the base Dispose always runs.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && !isDisposed)
			{
				// get rid of managed resources
				if (getBalance != null)
					getBalance.Dispose();

				isDisposed = true;
			}

			base.Dispose(disposing);
		}
	}
}
