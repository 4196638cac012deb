using Xunit;
using Garvanex.Infrastructure.Utililities;

public class SmokeTests
{
    [Fact]
    public void Works() => Assert.Equal(3, "abc".Get(x => x.Length));
}
