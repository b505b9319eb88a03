/*
 * Tests start-up and what users see: a missing config file is written, bad colours are repaired, a
 * file that can't be parsed is left alone, and EM groups become tags. Other tests check that tags
 * follow later group changes, and check the chat prefix and the roles tooltip. Each test writes
 * its config and groups first, then calls Start, then reads the config through ChatTagsDirector or
 * the saved text.
 */
using System;
using System.Linq;
using System.Threading;
using Eco.EM.Framework.Groups;
using Eco.Gameplay.Players;
using Eco.Gameplay.Systems.Chat;
using Eco.Welbeto.ChatTags;
using Xunit;

namespace ChatTags.Tests
{
    /// <summary>Start-up, the EM groups, the chat prefix and the tooltip.</summary>
    public class StartTests : ModTest
    {
        [Fact]
        public void WithoutAConfigFileANewOneIsWritten()
        {
            Start();

            Assert.Contains("\"Info1\": \"WelbetoToolbox Light: ChatTags settings.\"", ConfigText);
            Assert.Empty(ChatTagsDirector.Config.PlayerTags);
        }

        [Fact]
        public void TagsAreLoadedAndAnInvalidColourIsRepairedAndSaved()
        {
            // Vip has an invalid colour, and Ops has a valid one to compare against.
            Write(ConfigPath, """{"PlayerTags":[{"TagName":"Vip","Color":"nocolor"},{"TagName":"Ops","Color":"#00FF00"}]}""");

            Start();

            // Names are sorted before comparing, so the order the tags are loaded in doesn't
            // matter.
            Assert.Equal(new[] { "Ops", "Vip" }, ChatTagsDirector.Config.PlayerTags.Select(t => t.TagName).OrderBy(n => n));
            // The invalid colour is replaced with yellow, and the next lines check that the repair
            // was saved and reported.
            Assert.Equal("#FFFF00", ChatTagsDirector.Config.PlayerTags.Single(t => t.TagName == "Vip").Color);
            Assert.Contains("\"Color\": \"#FFFF00\"", ConfigText);
            Assert.DoesNotContain("nocolor", ConfigText);
            Assert.Contains("[console] Color value nocolor set for Vip is not valid.", Output());
        }

        [Fact]
        public void AConfigFileThatCannotBeParsedIsLeftAsItIs()
        {
            Write(ConfigPath, "{ not json");
            WriteGroups(("builders", new[] { bob }));

            Start();

            // The broken file must stay byte for byte as it was, and the builders group written
            // above still gives no tag.
            Assert.Equal("{ not json", ConfigText);
            Assert.Contains("contains errors", Output());
            Assert.Empty(ChatTagsDirector.Config.PlayerTags);
        }

        [Fact]
        public void StartGivesEveryEMGroupButDefaultATag()
        {
            // Bob is in both groups, but only builders gives a tag, named with a capital letter
            // and typed as an EM group.
            WriteGroups(("builders", new[] { bob }), ("default", new[] { bob, carol }));

            Start();

            var tag = Assert.Single(ChatTagsDirector.Config.PlayerTags);
            Assert.Equal(("Builders", Config.TagType.EMGroup), (tag.TagName, tag.Type));
            Assert.Contains("\"TagName\": \"Builders\"", ConfigText);
        }

        [Fact]
        public void AGroupCommandLineMakesTheTagsFollowTheGroups()
        {
            WriteGroups(("builders", new[] { bob }));
            Start();
            // These calls only change the groups; the chat line below is what makes the tags
            // follow them.
            GroupCommands.GroupAdd(alice, "miners", carol);
            GroupCommands.GroupDelete(alice, "builders");

            ChatManager.Receive(alice, "/grp-add miners, Carol");

            // The tags are updated in the background, so this waits up to five seconds for the
            // Miners tag to appear.
            Assert.True(SpinWait.SpinUntil(() => ChatTagsDirector.Config.PlayerTags.Any(t => t.TagName == "Miners"), TimeSpan.FromSeconds(5)));
            // Holding the save lock stops a save from running while the tags and the saved text
            // are being read.
            lock (ChatTagsDirector.configSaveLocker)
            {
                // Builders has to be gone because its group was deleted, leaving Miners as the
                // only tag.
                Assert.Equal("Miners", Assert.Single(ChatTagsDirector.Config.PlayerTags).TagName);
                Assert.Contains("\"TagName\": \"Miners\"", ConfigText);
                Assert.DoesNotContain("Builders", ConfigText);
            }
        }

        [Fact]
        public void ShownLinesGetTheSendersVisibleTagsByPriorityThenNameAndAdminOnlyForAdmins()
        {
            Write(ConfigPath, """
                {"PlayerTags":[
                  {"TagName":"Ace","Priority":2,"Members":[{"SteamId":"7656002"}]},
                  {"TagName":"Zed","Priority":1,"Members":[{"SteamId":"7656002"}]},
                  {"TagName":"Bee","Priority":1,"Members":[{"SteamId":"7656002"}]},
                  {"TagName":"Hidden","Priority":0,"Visible":false,"Members":[{"SteamId":"7656002"}]},
                  {"TagName":"Admin","Members":[{"SteamId":"7656002"}]}]}
                """);
            Start();

            var bobsPrefix = ChatManager.Receive(bob, "hello").Prefix;
            var alicesPrefix = ChatManager.Receive(alice, "hello").Prefix;

            // Bee and Zed both have priority 1 and are ordered by name, and Ace, with priority 2,
            // comes after them.
            Assert.Matches("Bee.*Zed.*Ace", bobsPrefix);
            Assert.DoesNotContain("Hidden", bobsPrefix);
            Assert.DoesNotContain("Admin", bobsPrefix);
            // Alice is not listed in the Admin tag, yet she gets it as an admin, in the exact
            // bracket and colour markup.
            Assert.Equal("<size=22><color=#fde698>[</color><color=#ffff00>Admin</color><color=#fde698>]</color></size>", alicesPrefix);
            // A line starting with a command gets no prefix.
            Assert.Equal(string.Empty, ChatManager.Receive(bob, "/tags").Prefix);
        }

        [Fact]
        public void TheTooltipShowsTheTagsThatAreNotHiddenFromIt()
        {
            Write(ConfigPath, """
                {"PlayerTags":[
                  {"TagName":"Vip","Color":"red","Underline":true,"UnderlineColor":"blue","SizeInTooltip":18,"Members":[{"SteamId":"7656002"}]},
                  {"TagName":"Quiet","ShowInTooltip":false,"Members":[{"SteamId":"7656002"}]}]}
                """);
            Start();

            // The underline colour wraps the underline, bold, tooltip size and tag colour, with
            // each colour name given as hex.
            Assert.Equal("<color=#0000FF><u><b><size=18><color=#FF0000>Vip</color></size></b></u></color>", bob.RolesTip());
            // Carol has no tags, so her tooltip is empty; Bob's Quiet tag was already left out
            // above because ShowInTooltip is false.
            Assert.Equal(string.Empty, carol.RolesTip());
        }
    }
}
