using CodeStage.AntiCheat.ObscuredTypes;
using JalraRia;
using Xunit;

namespace Game.Tests
{
    public class SaveTests : GameTest
    {
        [Fact]
        public void TrackingStateComesBackFromItsSavedJson()
        {
            var state = new TrackingState { TutorialStartedSend = true };
            ObscuredPrefs.SetString("TrackingStats", state.Serialize().ToString());

            TrackingState loaded = TrackingState.Parse(null);

            Assert.True(loaded.TutorialStartedSend);
            Assert.False(loaded.TutorialFinishedSend);
        }
    }
}
