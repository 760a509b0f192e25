/*
 * Runs an injected query between two subclass hooks: the selector array passes through
 * ApplyPreConditionRules before the query runs, and the result passes through
 * ApplyPostConditionRules before it is returned.
 */
using System;
using DG.EA.BL.Sales.ports;

namespace DG.EA.BL.Sales.domain.usecases
{
    internal abstract class QueryUseCaseWithParams<TIn, TOut>
    {
        private readonly IQuery<TIn, TOut> _Query;

        protected QueryUseCaseWithParams(IQuery<TIn, TOut> query)
        {
            _Query = query ?? throw new ArgumentNullException("query");
        }

        /// <summary>
        /// Called with no arguments, params supplies an empty array, so the pre-condition hook gets
        /// an empty array rather than null.
        /// </summary>
        public virtual TOut Execute(params TIn[] selector)
        {
            selector = ApplyPreConditionRules(selector);

            return ApplyPostConditionRules(_Query.Execute(selector));
        }

        protected abstract TIn[] ApplyPreConditionRules(TIn[] selector);
        protected abstract TOut ApplyPostConditionRules(TOut result);
    }
}
