/*
 * Typed lookup entry; the covariant T lets an ILookupEntry<string> be used as an
 * ILookupEntry<object>.
 */
namespace Garvanex.Infrastructure.Utililities;

public interface ILookupEntry<out T> : ILookupEntry
{
    T Key { get; }
}
