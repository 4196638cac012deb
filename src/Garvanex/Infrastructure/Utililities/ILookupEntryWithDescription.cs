/*
 * Lookup entry that adds a description beside its key and text.
 */
namespace Garvanex.Infrastructure.Utililities;


public interface ILookupEntryWithDescription : ILookupEntry
{
    string Description { get; }
}
