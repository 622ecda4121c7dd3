/*
 * Declares a disposable command that has an identifier, can be handed further commands to chain,
 * and runs with a cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Scenarios
{
    public interface IChainedCommand : IDisposable
    {
        void Chain(IEnumerable<IChainedCommand> commands);
        void Execute(CancellationToken cancellationToken);
        string Id { get; }
    }
}
