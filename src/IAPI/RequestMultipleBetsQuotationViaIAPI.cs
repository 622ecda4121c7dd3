/*
 * Sends one multiple-bet quotation request. Configure builds the command from "iapiurl" and
 * deserialises the "orderitem" JSON into the request. Any error is logged and returns false. Run
 * executes the command once inside a using block, which disposes it whether or not Execute throws.
 * Run needs a Configure that returned true, because otherwise the command field is unset.
 */
using Common;
using IAPI.Director;
using ServiceUtilities;
using System;
using System.Reflection;
using System.Threading;

namespace Scenarios.IAPI
{
	public class RequestMultipleBetsQuotationViaIAPI : IRunnable
	{
		public string Id
		{
			get;
			set;
		}

		RequestMultipleBetQuotationCommand requestMultipleBetQuotation;

		private CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.RequestMultipleBetQuotation.V2.RequestMultipleBetQuotationRequest parse(string json, string sessionToken)
		{
			var result = Scenarios.Util.DeserialiseObject<CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.RequestMultipleBetQuotation.V2.RequestMultipleBetQuotationRequest>(json);
			// The separate sessionToken parameter replaces any token inside the JSON. If the JSON
			// is the literal null, result is null and this line throws, and Configure catches it.
			result.sessionToken = sessionToken;
			return result;
		}

		public bool Configure(NameValue[] parameters)
		{
			try
			{
				requestMultipleBetQuotation = new global::IAPI.Director.RequestMultipleBetQuotationCommand(parameters.GetValue("iapiurl"));
				requestMultipleBetQuotation.SetRequestObject(parse(parameters.GetValue("orderitem"), parameters.GetValue("sessionToken")));
			}
			catch (Exception ex)
			{
				log.Error(Globals.ServerName + ": Parameter Format Error - Check Inputs", ex);
				return false;
			}

			return true;
		}

		public void Run(CancellationToken token)
		{
			log.InfoFormat("{0}: Starting {1}", Id, this.GetType().Name);

			// Cancellation is checked only once, before the call. The command is still disposed
			// here so it is released on every path.
			if (token.IsCancellationRequested)
			{
				log.InfoFormat("{0}: Cancelled {1}", Id, this.GetType().Name);
				requestMultipleBetQuotation.Dispose();
				return;
			}

			// c points to the same object as the field, so after this block the command is
			// disposed. Each Configure supports one Run.
			using (global::IAPI.Director.RequestMultipleBetQuotationCommand c = requestMultipleBetQuotation)
			{
				try
				{
					requestMultipleBetQuotation.Execute();

				}
				catch (Exception ex)
				{
					log.Error(Globals.ServerName + ": Exception doing place multiple bets Via IAPI - {0}", ex);
				}

			}

			log.InfoFormat("{0}: Stopped {1}", Id, this.GetType().Name);
		}
		static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
