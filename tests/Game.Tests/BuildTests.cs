using Xunit;

namespace Game.Tests
{
    public class BuildTests
    {
        [Fact]
        public void GameAssemblyLoads()
        {
            Assert.Equal("Assembly-CSharp", typeof(Scenes).Assembly.GetName().Name);
        }
    }
}
