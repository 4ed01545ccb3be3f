using System.Collections.Generic;

using Symenex.Coordinator.Client;
using Symenex.Coordinator.Client.CoordinatorService;
using Xunit;

namespace Symenex.Coordinator.Tests
{
    public class CoordinatorClientTests
    {
        [Fact]
        public void EveryCallFailsWhileNoServiceIsReachable()
        {
            using (CoordinatorClient client = new CoordinatorClient())
            {
                int stateChanges = 0;
                client.CoordinatorServiceStateChanged += (sender, online) => stateChanges++;
                CoordinatorData data = new CoordinatorData { SourceId = "test", Data = new List<string> { "x" } };

                Assert.False(client.Subscribe(Application.EE, Operation.Add));
                Assert.False(client.SendCoordinatorEvent(ref data));
                Assert.False(client.Unsubscribe(Application.EE, Operation.Add));
                Assert.False(client.UnsubscribeAll());
                Assert.Equal(0, stateChanges);
                Assert.False(client.OnLine);
            }
        }
    }
}
