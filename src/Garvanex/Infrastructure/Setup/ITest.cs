/*
 * A setup check exposing Run together with a title, a message and a pass flag.
 */
namespace Garvanex.Infrastructure.Setup;


public interface ITest
{
    string Title { get; }

    string Message { get; }

    bool Passed { get; }

    void Run();
}
