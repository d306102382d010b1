using DallaTor.Common.SyncHelper;
using Xunit;

namespace DallaTor.Tests
{
    public class PluginExecutionWrapperTests
    {
        public class NoMethods { }

        [Fact]
        public void FunctionThePluginLacksAnswersUnsupported()
        {
            var wrapper = new PluginExecutionWrapper(typeof(NoMethods));
            wrapper.Construct();
            var response = wrapper.GetPatients("1;10");
            Assert.False(response.WasSuccessful);
            Assert.Equal("Wrapper does not support function: GetPatients", response.Error);
        }
    }
}
