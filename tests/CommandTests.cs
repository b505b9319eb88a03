using Eco.Welbeto.ChatTags;
using Xunit;

namespace ChatTags.Tests
{
    public class CommandTests : ModTest
    {
        [Fact]
        public void TagAddMakesATagThatTagListShowsAndTheConfigHolds()
        {
            Start();
            Commands.TagsTagAdd(alice, "VIP", "red");
            Output();

            Commands.TagsTagList(alice);

            Assert.Contains("[to Alice] Available tags: <size=22><color=#FDE698>[</color><color=#FF0000>Vip</color>", Output());
            Assert.Contains("\"TagName\": \"Vip\"", ConfigText);
        }
    }
}
