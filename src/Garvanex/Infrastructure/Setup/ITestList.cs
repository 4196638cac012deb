/*
 * Holds the bootstrapper application and generates a list of setup checks.
 */
namespace Garvanex.Infrastructure.Setup;

using System.Collections.Generic;

public interface ITestList
{
    IDvrBootstrapperApplication Application { get; set; }

    IList<ITest> GenerateTests();
}
