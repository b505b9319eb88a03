// Stand-in for the EM Framework mod's groups: the groups live in Configs/EM-Groups.json, read
// when first used (no file means no groups), and two admin commands change them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Eco.Gameplay.Players;
using Eco.Gameplay.Systems.Chat;

namespace Eco.EM.Framework.Groups
{
    public class SimpleGroupUser
    {
        public string Name { get; set; }
        public string SteamID { get; set; }
        public string SlgID { get; set; }
    }

    public class Group
    {
        public string GroupName { get; set; }
        public List<SimpleGroupUser> GroupUsers { get; set; } = new();
    }

    public class GroupsData
    {
        public List<Group> Groups { get; set; } = new();
    }

    /// <summary>Something that a group's permission can be given for.</summary>
    public interface IGroupAuthorizable
    {
        string Identifier { get; }
        bool Permit(SimpleGroupUser user);
    }

    public static class GroupsManager
    {
        private static readonly string file = Path.Combine("Configs", "EM-Groups.json");
        private static GroupsData data;

        public static GroupsData Data => data ??= File.Exists(file) ? JsonSerializer.Deserialize<GroupsData>(File.ReadAllText(file)) : new GroupsData();

        internal static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, JsonSerializer.Serialize(Data, new JsonSerializerOptions { WriteIndented = true }));
        }

        internal static Group Find(string groupName) => Data.Groups.FirstOrDefault(g => g.GroupName.Equals(groupName, StringComparison.OrdinalIgnoreCase));
    }

    public class GroupCommands : IChatCommandHandler
    {
        [ChatCommand("grp-add", "Adds a user to a group, creating the group.", ChatAuthorizationLevel.Admin)]
        public static void GroupAdd(User user, string groupName, User target)
        {
            var group = GroupsManager.Find(groupName);
            if (group == null)
            {
                group = new Group { GroupName = groupName };
                GroupsManager.Data.Groups.Add(group);
            }
            if (!group.GroupUsers.Any(u => u.Name == target.Name))
                group.GroupUsers.Add(new SimpleGroupUser { Name = target.Name, SteamID = target.SteamId ?? string.Empty, SlgID = target.SlgId ?? string.Empty });
            GroupsManager.Save();
            user.Msg($"{target.Name} is in group {group.GroupName}.");
        }

        [ChatCommand("grp-del", "Deletes a group.", ChatAuthorizationLevel.Admin)]
        public static void GroupDelete(User user, string groupName)
        {
            var group = GroupsManager.Find(groupName);
            if (group == null)
            {
                user.Msg($"There is no group {groupName}.");
                return;
            }
            GroupsManager.Data.Groups.Remove(group);
            GroupsManager.Save();
            user.Msg($"Group {group.GroupName} deleted.");
        }
    }
}

namespace Eco.EM.Framework.Utils
{
    // Imported by the mod, which uses nothing from it; the marker makes the namespace visible.
    internal static class Marker { }
}
