using Xunit;
namespace AudioSuite.Tests { public class PlaceholderTests { [Fact] public void Runs() { Assert.True(true); } } }
