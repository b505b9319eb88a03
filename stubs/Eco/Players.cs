// Stand-in for the Eco game server's modding API: users, players and the user manager.
// Messages and info panels go to standard output, marked with the user they are for.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Eco.Gameplay.Players
{
    public class User
    {
        public string Name { get; set; }
        public string SteamId { get; set; }
        public string SlgId { get; set; }
        public bool IsAdmin { get; set; }
        public bool IsAdminOrDev => IsAdmin;

        /// <summary>Set while the user is online, null otherwise.</summary>
        [JsonIgnore]
        public Player Player { get; set; }

        /// <summary>A chat message to this user.</summary>
        public void Msg(string text) => Console.WriteLine($"[to {Name}] {text}");
    }

    public class Player
    {
        private readonly User user;

        public Player(User user) { this.user = user; }

        public void OpenInfoPanel(string title, string text, string id) =>
            Console.WriteLine($"[panel to {user.Name}] {title}{Environment.NewLine}{text}");
    }

    public static class UserManager
    {
        public static List<User> Users { get; } = new();

        /// <summary>The user with either id, where that id isn't empty; null when there is none.</summary>
        public static User FindUserById(string steamId, string slgId) =>
            Users.FirstOrDefault(u => !string.IsNullOrEmpty(steamId) && u.SteamId == steamId ||
                                      !string.IsNullOrEmpty(slgId) && u.SlgId == slgId);
    }
}
