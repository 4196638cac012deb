/*
 * A key paired with display text, for lookup lists.
 */
namespace Garvanex.Infrastructure.Utililities;


public interface ILookupEntry
{
    object Key { get; }

    string Text { get; }
}
