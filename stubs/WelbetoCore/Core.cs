// Stand-in for the maker's core module (welbeto-core): console and log lines, messages to users,
// localisation that returns the text as it is, and small helpers about users.
using System;
using System.Text;
using Eco.Gameplay.Players;

namespace Eco.Welbeto
{
    public class Errors
    {
        /// <summary>Lines on the server console: the report, then the hints where given.</summary>
        public static void ErrorConsole(string info, string hints = null)
        {
            Helpers.Textual.WriteLine(info);
            if (hints != null) Helpers.Textual.WriteLine(hints);
        }

        /// <summary>An error message to the user, naming the command.</summary>
        public static void Error(User user, string command, string parameters, string usage, string message) =>
            user.Msg($"Error in /{command}: {message}");
    }
}

namespace Eco.Welbeto.Helpers
{
    public static class Textual
    {
        public static string LocalizeStr(string text) => text;

        public static string LocalizeFormat(string format, params object[] args) => string.Format(format, args);

        public static void WriteLine(string text) => Console.WriteLine($"[console] {text}");
    }

    public static class Player
    {
        public static bool HasSteamId(User user) => !string.IsNullOrEmpty(user.SteamId);

        public static bool HasSlgId(User user) => !string.IsNullOrEmpty(user.SlgId);

        public static bool IsOnline(User user) => user.Player != null;
    }

    public static class Defaults
    {
        /// <summary>Where configs are kept, under the server's working folder.</summary>
        public static readonly string configsPath = "Configs";
    }

    public static class Display
    {
        /// <summary>One row of columns: each text followed by its count of tabs.</summary>
        public static string TextDisplayColumn(string first, int firstTabs, string second, int secondTabs, string third)
        {
            var row = new StringBuilder(first);
            row.Append('\t', firstTabs).Append(second).Append('\t', secondTabs).Append(third);
            return row.ToString();
        }
    }

    public static class Log
    {
        public static void LogMe(string text) => Console.WriteLine($"[log] {text}");
    }

    public static class Chat
    {
        public static void SendPlayerConf(User user, string text) => user.Msg(text);
    }
}
