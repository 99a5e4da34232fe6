/*
 * Exposes an equatable unique key so business objects can be matched by identity.
 */
using System;

namespace QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects
{
    public interface IIdentityProvider<T>
        where T : IEquatable<T>
    {
        T UniqueIdentifier { get; }
    }
}
