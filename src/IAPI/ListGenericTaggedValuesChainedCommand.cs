/*
 * Wraps a ListGenericTaggedValues V2 call for one tagged-value name fixed at construction. It
 * takes nothing from earlier chain steps; it only executes the wrapped command and later disposes
 * of it.
 */
namespace Scenarios.IAPI
{
    using ServiceUtilities;

    using Common;

    using global::IAPI.Director;
    using System.Collections.Generic;
    using System.Threading;

    class ListGenericTaggedValuesChainedCommand : ChainedCommand
    {
        private string username;
        private readonly ListGenericTaggedValuesCommandV2 listGenericTaggedValues;
        private bool isDisposed = false;

        public ListGenericTaggedValuesChainedCommand(NameValue[] parameters, string taggedValueName) : base("ListGenericTaggedValues")
        {
            username = parameters.GetValue("username");
            // The name is passed to SetName unchanged, including any % characters, as in the
            // DailyMessage value used by the logon scenario.
            listGenericTaggedValues = new ListGenericTaggedValuesCommandV2(parameters.GetValue("iapiurl")).SetName(taggedValueName);
        }

        public override void Chain(IEnumerable<IChainedCommand> commands)
        {
            //Nothing to pass for this command
        }
        
        protected override void execute(CancellationToken cancellationToken)
        {
            listGenericTaggedValues.Execute();
        }

        protected override void Dispose(bool disposing)
        {
            // The flag stops a second Dispose from releasing the wrapped command again.
            if (disposing && !isDisposed)
            {
                listGenericTaggedValues.Dispose();
                isDisposed = true;
            }
            base.Dispose(disposing);
        }
    }
}
