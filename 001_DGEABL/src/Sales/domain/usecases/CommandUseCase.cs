/*
 * Runs an injected command after a subclass hook; the value ApplyPreConditionRules returns, not
 * the caller's original, is what the command receives.
 */
using System;
using DG.EA.BL.Sales.ports;

namespace DG.EA.BL.Sales.domain.usecases
{
    internal abstract class CommandUseCase<TIn>
    {
        private readonly ICommand<TIn> _Command;

        protected CommandUseCase(ICommand<TIn> command)
        {
            // A null command fails at construction, not later at Execute.
            _Command = command ?? throw new ArgumentNullException("command");
        }

        public virtual void Execute(TIn data)
        {
            data = ApplyPreConditionRules(data);

            _Command.Execute(data);
        }

        protected abstract TIn ApplyPreConditionRules(TIn data);
    }
}
