using Mimenia.SDK.Tools;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public class ClocksTests
    {
        [Fact]
        public void TimerFiresOnceItsTimeHasCome()
        {
            EngineHost.Reset();
            Clocks.Reset();
            int fired = 0;
            Clocks.Subscribe(this, Clocks.time + 3, () => fired++);
            EngineHost.Run(2f);
            Assert.Equal(0, fired);
            EngineHost.Run(2f);
            Assert.Equal(1, fired);
            Assert.False(Clocks.IsSubscribed(this));
        }
    }
}
