/*
 * Configures a LodgeFunds call through the generic IAPI runner, whose base class is given the
 * LodgeFunds name.
 */
using Common;
using CALLETIX.AutomatedTesting.Framework.Director.IAPICommands.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.LodgeFunds.V2;
using ServiceUtilities;

namespace Scenarios.IAPI
{
	public class LodgeFundsViaIAPI : ExecuteCommandViaIAPI<LodgeFundsRequest, LodgeFundsResponse>
	{
		public LodgeFundsViaIAPI() : base("LodgeFunds") { }

		#region Protected Methods

		protected override Command<LodgeFundsRequest, LodgeFundsResponse> GenerateCommand(
			LodgeFundsRequest requestObject, string iapiUrl, Common.NameValue[] parameters)
		{
			// The request object arrives from the base class and gets the session token here
			// before the command is built.
			requestObject.sessionToken = parameters.GetValue("sessionToken");
			return new LodgeFundsCommandV2(iapiUrl).SetRequestObject(requestObject);
		}
		#endregion
	}
}
