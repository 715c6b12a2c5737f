using Xunit;

namespace GARLEREX.Tests.App
{
    /// <summary>The app keeps its state in statics, so the tests that start it run one at a time.</summary>
    [CollectionDefinition("App", DisableParallelization = true)]
    public class AppCollection
    {
    }
}
