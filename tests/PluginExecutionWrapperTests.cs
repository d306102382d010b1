using DallaTor.Common.SyncHelper;
using System.IO;
using System.Linq;
using System.Reflection;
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

        [Fact]
        public void DentrixPluginLoadedByFileNameAnswersItsAttributes()
        {
            TestHost.LoadSettings();
            var plugin = Assembly.LoadFile(Path.Combine(TestHost.ProgramFolder, "DallaTor.Api.Dentrix.dll"));
            var wrapper = new PluginExecutionWrapper(plugin.GetTypes().Single(t => t.Name == "Dentrix"));
            wrapper.Construct();

            Assert.True(wrapper.AutoModifiedTimestampSupported);
            Assert.True(wrapper.SupportsPatientSave);
        }
    }
}
