using Xunit;

// The app keeps its state in statics and the sign-in endpoint in a process-wide setting, so the
// test collections run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GARLEREX.Tests.App
{
    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<Device.DeviceSession.Shutdown>
    {
    }
}
