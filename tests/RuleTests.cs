/*
 * Tests the rules that keep settings valid: colour parsing, the messages that refused tag commands
 * print while the saved config stays the same, matching manual members by id, reporting users with
 * neither id, and breaking lists into lines. Each test builds its state from the shared helpers
 * before calling the mod directly.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Eco.Gameplay.Players;
using Eco.Welbeto.ChatTags;
using Eco.Welbeto.ChatTags.Helpers;
using Xunit;

namespace ChatTags.Tests
{
    /// <summary>Colours, refused commands, member ids, users without ids and line breaks.</summary>
    public class RuleTests : ModTest
    {
        [Fact]
        public void ColoursAreNamedOrHexWithThreeOrSixDigits()
        {
            // Surrounding spaces are trimmed and a colour name becomes its hex value, so " Red "
            // turns into "#FF0000".
            Assert.Equal("#FF0000", Format.ReturnHtmlColor(" Red "));
            Assert.Equal("#abc", Format.ReturnHtmlColor("#ABC"));
            // Spaces inside are dropped and hex digits are lower-cased, so "#A1 b2C3" becomes
            // "#a1b2c3".
            Assert.Equal("#a1b2c3", Format.ReturnHtmlColor("#A1 b2C3"));
            // Four hex digits fit neither the three-digit nor the six-digit form, so no colour is
            // returned.
            Assert.Null(Format.ReturnHtmlColor("#abcd"));
            // Hex digits without a leading '#' are not accepted, and "redd" in the next line is
            // not a known colour name.
            Assert.Null(Format.ReturnHtmlColor("abc"));
            Assert.Null(Format.ReturnHtmlColor("redd"));
        }

        [Fact]
        public void CommandsRefuseWhatTheRulesForbidAndChangeNothing()
        {
            Write(ConfigPath, """{"PlayerTags":[{"TagName":"Vip","Members":[]}]}""");
            WriteGroups(("builders", new[] { bob }), ("admin", new[] { alice }));
            Start();
            var before = ConfigText;
            // The start-up messages are read here, so the refusals below are checked only against
            // replies to the commands.
            Output();

            // Runs one command and checks that its reply contains the expected refusal text.
            void Refused(System.Action command, string reply)
            {
                command();
                Assert.Contains(reply, Output());
            }

            Refused(() => Commands.TagsTagColor(alice, "nope", "red"), "Error in /tag-color: Specified tag nope does not exist.");
            Refused(() => Commands.TagsTagColor(alice, "Vip", "nocolor"), "Error in /tag-color: Selected color: nocolor is invalid.");
            Refused(() => Commands.TagsTagBrackets(alice, "Vip", "[[]"), "Bracket type should contain only two characters");
            Refused(() => Commands.TagsTagPriority(alice, "Vip", -1), "Priority must not be negative!");
            Refused(() => Commands.TagsTagAdd(alice, "DEFAULT", "red"), "cannot be added or removed");
            Refused(() => Commands.TagsTagAdd(alice, "vip", "red"), "Specified tag vip already exists.");
            // Builders comes from the builders EM group, so it cannot be deleted or renamed by
            // command; the next line checks renaming.
            Refused(() => Commands.TagsTagDel(alice, "Builders"), "was created for <b>EM Group</b>");
            Refused(() => Commands.TagsTagRename(alice, "Builders", "Masons"), "was created for <b>EM Group</b>");
            Refused(() => Commands.TagsTagGrant(alice, "Builders", carol), "simply add/remove players");
            Refused(() => Commands.TagsTagGrant(alice, "Admin", bob), "Admin tag is assigned automatically");
            Refused(() => Commands.TagsTagRevoke(alice, "Vip", bob), "<link=user:Bob>Bob</link> is not a member of");
            // Ghost has neither id, so revoking can't match him against any member entry.
            Refused(() => Commands.TagsTagRevoke(alice, "Vip", ghost), "SteamId and SlgId are both empty for user Ghost!");
            // None of the twelve refused commands may change the saved config text.
            Assert.Equal(before, ConfigText);
        }

        [Fact]
        public void ManualMembersMatchBySteamOrSlgIdButNeverByEmptyIds()
        {
            Write(ConfigPath, """
                {"PlayerTags":[
                  {"TagName":"Vip","Members":[{"Name":"Old name","SteamId":"7656002","SlgId":""},{"Name":"Carol","SteamId":"","SlgId":"slg-carol"}]},
                  {"TagName":"Blank","Members":[{"Name":"Bob","SteamId":"","SlgId":""}]}]}
                """);
            Start();

            // Bob matches the Vip entry by SteamId even though its Name differs, and he does not
            // match Blank, whose entry has both ids empty.
            Assert.Equal(new[] { "Vip" }, Data.GetUserManualTags(bob).Select(t => t.TagName));
            // Carol has no SteamId in the entry but matches by SlgId.
            Assert.Equal(new[] { "Vip" }, Data.GetUserManualTags(carol).Select(t => t.TagName));
            Assert.Empty(Data.GetUserManualTags(alice));
        }

        [Fact]
        public void BogusUsersAreFoundAndReportedOnce()
        {
            Start();
            // Ghost must be reported exactly once during start-up.
            Assert.Single(Regex.Matches(Output(), "Users without both SteamId and SlgId: Ghost chattags"));

            var nemo = new User { Name = "Nemo", SteamId = "1" };
            // Ghost is already known from start-up, so formatting his tags must not report him
            // again.
            Format.ReturnFormatedTags(ghost);
            Format.ReturnFormatedTags(nemo);
            // Nemo is formatted twice but must be reported only once.
            Format.ReturnFormatedTags(nemo);

            var reports = Output();
            Assert.DoesNotContain("Ghost", reports);
            Assert.Single(Regex.Matches(reports, "detected: Nemo"));
            // The list keeps users in the order they were found: Ghost at start-up, then Nemo.
            Assert.Equal(new[] { "Ghost", "Nemo" }, Config.bogusUsers.Select(u => u.Name));
        }

        [Fact]
        public void EveryNthSeparatorStartsANewLine()
        {
            // Every second comma keeps its comma, and the space after it becomes "<br>": "a, b, c,
            // d, e" becomes "a, b,<br>c, d,<br>e".
            Assert.Equal("a, b,<br>c, d,<br>e", Format.FormatNewLineEveryNSpaces(2, ',', "a, b, c, d, e"));
            // With fewer separators than n, the text is returned unchanged.
            Assert.Equal("a, b", Format.FormatNewLineEveryNSpaces(5, ',', "a, b"));
        }
    }
}
