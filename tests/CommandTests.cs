using System.Linq;
using Eco.Welbeto.ChatTags;
using Eco.Welbeto.ChatTags.Entities;
using Eco.Welbeto.ChatTags.Helpers;
using Xunit;

namespace ChatTags.Tests
{
    /// <summary>Each tag command, called as the server calls it, with its reply and the saved config.</summary>
    public class CommandTests : ModTest
    {
        /// <summary>
        /// Bob is matched only by SteamId and Carol only by SlgId, because each has the other id
        /// empty.
        /// </summary>
        private const string bobMember = """{"Name":"Bob","SteamId":"7656002","SlgId":""}""";
        private const string carolMember = """{"Name":"Carol","SteamId":"","SlgId":"slg-carol"}""";

        /// <summary>Starts with one manual tag, Vip, red, whose members are given.</summary>
        private void StartWithVip(params string[] members)
        {
            // In this $$ raw string, {{...}} interpolates, while single braces stay as literal
            // JSON.
            Write(ConfigPath, $$"""{"PlayerTags":[{"TagName":"Vip","Color":"#FF0000","Members":[{{string.Join(",", members)}}]}]}""");
            Start();
            Output();
        }

        /// <summary>
        /// Single() throws if there is any second tag, for example one from an EM group, so only
        /// tests without groups use this.
        /// </summary>
        private static ChatTag Vip => ChatTagsDirector.Config.PlayerTags.Single();

        [Fact]
        public void TagAddMakesATagThatTagListShowsAndTheConfigHolds()
        {
            Start();
            // The name is stored as "Vip" and the named colour as #FF0000.
            Commands.TagsTagAdd(alice, "VIP", "red");
            Output();

            Commands.TagsTagList(alice);

            // With no brackets set, the tag has square brackets coloured #FDE698 at size 22.
            Assert.Contains("[to Alice] Available tags: <size=22><color=#FDE698>[</color><color=#FF0000>Vip</color>", Output());
            Assert.Contains("\"TagName\": \"Vip\"", ConfigText);
        }

        [Fact]
        public void TagListWithNoTagsSaysSo()
        {
            Start();

            Commands.TagsTagList(alice);

            Assert.Contains("[to Alice] Error in /tags-list: There are currently no tags available to display.", Output());
        }

        [Fact]
        public void TagDelRemovesTheTag()
        {
            StartWithVip();

            // The name is matched after trimming and regardless of case.
            Commands.TagsTagDel(alice, " vip ");

            Assert.Empty(ChatTagsDirector.Config.PlayerTags);
            Assert.DoesNotContain("Vip", ConfigText);
            Assert.Contains("[to Alice] Removed player chat tag", Output());
        }

        [Fact]
        public void TagColorSetsTheColourInUpperCase()
        {
            StartWithVip();

            // Hex is stored in upper case here, although ReturnHtmlColor gives lower case for hex
            // input.
            Commands.TagsTagColor(alice, "vip", "#00ff00");

            Assert.Contains("\"Color\": \"#00FF00\"", ConfigText);
            Assert.Contains("[to Alice] Tag color has been changed.", Output());
        }

        [Fact]
        public void TagFormatSetsEveryFormatAndNestsTheMarkup()
        {
            StartWithVip();

            // The arguments are brackets, bracket colour, size, italic, underline and underline
            // colour. In the output, size wraps the bracket colour, which wraps italic, then the
            // underline colour, the underline and the tag colour.
            Commands.TagsTagFormat(alice, "Vip", "<>", "green", 30, true, true, "blue");

            Assert.Contains("Your tag now: <size=30><color=#008000><</color><i><color=#0000FF><u><color=#FF0000>Vip</color></u></color></i><color=#008000>></color></size>", Output());
            Assert.Contains("\"Brackets\": \"<>\"", ConfigText);
            Assert.Contains("\"Size\": 30", ConfigText);
            Assert.Contains("\"UnderlineColor\": \"#0000FF\"", ConfigText);
            Assert.True(Vip.Italic && Vip.Underline);
        }

        [Fact]
        public void TagBracketsSetsBracketsWithTheDefaultColour()
        {
            StartWithVip();

            Commands.TagsTagBrackets(alice, "Vip", "()");

            // The reply shows size 24 while the stored size stays 22, so the reply does not use
            // the tag's size.
            Assert.Contains("Your tag now: <size=24><color=#fde698>(</color><color=#FF0000>Vip</color><color=#fde698>)</color></size>", Output());
            Assert.Contains("\"Brackets\": \"()\"", ConfigText);
            Assert.Equal(22, Vip.Size);

            // One character stands on both sides, in the reply and in chat, and is kept.
            Commands.TagsTagBrackets(alice, "Vip", "|");
            Assert.Contains("Your tag now: <size=24><color=#fde698>|</color><color=#FF0000>Vip</color><color=#fde698>|</color></size>", Output());
            Vip.Members.Add(new Member { Name = "Bob", SteamId = bob.SteamId, SlgId = bob.SlgId });
            // The chat form writes colours in lower case, unlike the reply.
            Assert.Equal("<size=22><color=#fde698>|</color><color=#ff0000>Vip</color><color=#fde698>|</color></size>", Format.ReturnFormatedTags(bob));
            Assert.Equal("|", Vip.Brackets);
        }

        [Fact]
        public void TagSizeSetsTheSize()
        {
            StartWithVip();

            Commands.TagsTagSize(alice, "Vip", 40);

            Assert.Contains("\"Size\": 40", ConfigText);
            Assert.Contains("[to Alice] Tag size changed.", Output());
        }

        [Fact]
        public void TagFontSetsItalicUnderlineAndItsColour()
        {
            StartWithVip();

            Commands.TagsTagFont(alice, "Vip", true, true, "navy");

            Assert.Contains("\"UnderlineColor\": \"#000080\"", ConfigText);
            Assert.Contains("\"Italic\": true", ConfigText);
            Assert.Contains("\"Underline\": true", ConfigText);
        }

        [Fact]
        public void TagSizeAllSetsTheSizeOfEveryTag()
        {
            // The builders group adds a second tag, so two "Size": 15 entries are expected.
            // Splitting on them gives 3 parts, hence the minus 1.
            WriteGroups(("builders", new[] { bob }));
            StartWithVip();

            Commands.TagsTagSizeAll(alice, 15);

            Assert.Equal(new[] { 15, 15 }, ChatTagsDirector.Config.PlayerTags.Select(t => t.Size));
            Assert.Equal(2, ConfigText.Split("\"Size\": 15").Length - 1);
        }

        [Fact]
        public void TagPriSetsThePriority()
        {
            StartWithVip();

            // Zero is accepted, while -1 is refused, as RuleTests checks.
            Commands.TagsTagPriority(alice, "Vip", 0);

            Assert.Contains("\"Priority\": 0", ConfigText);
            Assert.Contains("priority has been changed to <color=yellow>0</color>", Output());
        }

        [Fact]
        public void TagRenameStoresTheNewNameInTitleCase()
        {
            StartWithVip();

            Commands.TagsTagRename(alice, "Vip", "gold members");

            Assert.Contains("\"TagName\": \"Gold Members\"", ConfigText);
            // A new name that differs from the old one only in case counts as the same name.
            Commands.TagsTagRename(alice, "gold members", "GOLD MEMBERS");
            Assert.Contains("Specified tag names are the same.", Output());
        }

        [Fact]
        public void TagForceCapKeepsTheCapitalsAsGivenButNotAnotherSpelling()
        {
            StartWithVip();

            // Only the capitals may change; "Vips" is a different spelling and is refused.
            Commands.TagsTagForceCap(alice, "Vip", "vIP");
            Commands.TagsTagForceCap(alice, "vip", "Vips");

            Assert.Contains("\"TagName\": \"vIP\"", ConfigText);
            Assert.Contains("New name must match the old name.", Output());
        }

        [Fact]
        public void TagGrantAddsTheUserAsAMember()
        {
            StartWithVip();

            Commands.TagsTagGrant(alice, "Vip", carol);

            Assert.Contains("\"SlgId\": \"slg-carol\"", ConfigText);
            Assert.Contains("has been assigned to <link=user:Carol>Carol</link>.", Output());
            Assert.Contains("Vip", Format.ReturnFormatedTags(carol));
        }

        [Fact]
        public void TagRevokeRemovesOnlyThatMember()
        {
            StartWithVip(bobMember, carolMember);

            Commands.TagsTagRevoke(alice, "Vip", bob);

            Assert.Equal("Carol", Assert.Single(Vip.Members).Name);
            Assert.DoesNotContain("7656002", ConfigText);
            Assert.Contains("has been revoked from <link=user:Bob>Bob</link>.", Output());
        }

        [Fact]
        public void TagReloadReadsTheFileAgainUnlessItHasErrors()
        {
            StartWithVip();
            // The file is edited outside the mod, so only the reload can pick up the new colour.
            Write(ConfigPath, ConfigText.Replace("#FF0000", "#00FF00"));

            Commands.TagsTagReload(alice);

            Assert.Equal("#00FF00", Vip.Color);
            Assert.Contains("[to Alice] Configuration has been reloaded.", Output());

            // A file that fails to parse leaves the loaded config untouched.
            Write(ConfigPath, "{ broken");
            Commands.TagsTagReload(alice);

            Assert.Equal("#00FF00", Vip.Color);
            Assert.Contains("reload aborted", Output());
        }

        [Fact]
        public void TagConfigSetsColourVisibilityAndPriority()
        {
            StartWithVip(bobMember);

            Commands.TagsTagConfig(alice, "Vip", "teal", false, 3);

            Assert.Contains("\"Color\": \"#008080\"", ConfigText);
            Assert.Contains("\"Visible\": false", ConfigText);
            Assert.Contains("\"Priority\": 3", ConfigText);
            // A hidden tag gives Bob an empty prefix although he is still a member.
            Assert.Equal(string.Empty, Format.ReturnFormatedTags(bob));
        }

        [Fact]
        public void TagShowOpensThePanelWithTheMembers()
        {
            StartWithVip(bobMember, carolMember);

            Commands.TagsTagDisplay(alice, "Vip");

            var panel = Output();
            Assert.StartsWith("[panel to Alice] <size=26>", panel);
            Assert.Contains("<color=yellow>Manual</color>", panel);
            Assert.Contains("<link=user:Bob>Bob</link>, <link=user:Carol>Carol</link>", panel);
        }
    }
}
