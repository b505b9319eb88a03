using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Reflection;
using Eco.EM.Framework.Groups;
using Eco.Gameplay.Players;
using Eco.Gameplay.Systems.Chat;
using Eco.Welbeto.ChatTags;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ChatTags.Tests
{
    /// <summary>
    /// Each test runs in a folder of its own as the working folder, with the mod's and the
    /// stand-ins' static state set afresh and standard output captured.
    /// </summary>
    public abstract class ModTest : IDisposable
    {
        private readonly string previousFolder = Environment.CurrentDirectory;
        private readonly TextWriter previousOut = Console.Out;
        private readonly StringWriter output = new StringWriter();
        protected readonly string folder = Directory.CreateTempSubdirectory("chattags-").FullName;

        protected readonly User alice = new User { Name = "Alice", SteamId = "7656001", SlgId = "slg-alice", IsAdmin = true };
        protected readonly User bob = new User { Name = "Bob", SteamId = "7656002", SlgId = "" };
        protected readonly User carol = new User { Name = "Carol", SteamId = "", SlgId = "slg-carol" };
        protected readonly User ghost = new User { Name = "Ghost", SteamId = "", SlgId = "" };

        protected ModTest()
        {
            // Every relative "Configs/..." path, in these tests and in GroupsManager, then
            // resolves inside this test's own folder, which Dispose deletes.
            Environment.CurrentDirectory = folder;
            // The writer is synchronized because the mod may write from another thread while a
            // test waits, as the group-command test in StartTests does.
            Console.SetOut(TextWriter.Synchronized(output));
            UserManager.Users.Clear();
            foreach (var user in new[] { alice, bob, carol, ghost })
            {
                user.Player = new Player(user);
                UserManager.Users.Add(user);
            }
            // bogusUsers is static, so clearing it keeps one test's reported users from being
            // treated as already reported in the next test.
            Config.bogusUsers.Clear();
            // This resets the cached groups so the next read of Data loads this folder's file. The
            // name must match the private field in GroupsManager: if the field is renamed,
            // GetField returns null and this line throws.
            typeof(GroupsManager).GetField("data", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // This drops the chat handlers added by earlier tests' Start, so a chat line reaches
            // only this test's director.
            typeof(ChatManager).GetField(nameof(ChatManager.MessageReceived), BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        protected static string ConfigPath => Path.Combine("Configs", "ChatTags.json");

        protected static string ConfigText => File.ReadAllText(ConfigPath);

        protected static string GroupsPath => Path.Combine("Configs", "EM-Groups.json");

        /// <summary>A groups file: each group with the given members.</summary>
        protected static void WriteGroups(params (string name, User[] users)[] groups) =>
            Write(GroupsPath, JsonSerializer.Serialize(new GroupsData
            {
                Groups = groups.Select(g => new Group
                {
                    GroupName = g.name,
                    GroupUsers = g.users.Select(u => new SimpleGroupUser { Name = u.Name, SteamID = u.SteamId, SlgID = u.SlgId }).ToList()
                }).ToList()
            }));

        /// <summary>What standard output has received since the last call.</summary>
        protected string Output()
        {
            // The buffer is cleared after each read, so tests call this once just to discard
            // start-up output.
            var text = output.ToString();
            output.GetStringBuilder().Clear();
            return text;
        }

        protected static void Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        protected static void Start() => new ChatTagsDirector().Initialize();

        public void Dispose()
        {
            // The output and the working folder are restored before the folder is deleted, so it
            // is no longer in use when it goes.
            Console.SetOut(previousOut);
            Environment.CurrentDirectory = previousFolder;
            Directory.Delete(folder, true);
        }
    }
}
