// Stand-in for the Eco game server: loads every mod in its folder, creates and initializes their
// plugins, then reads standard input a line at a time (see the README):
//   name: text      a chat line from that user; text that starts with '/' is a command
//   tooltip name    prints that user's tooltip
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Eco.Core.Plugins.Interfaces;
using Eco.Gameplay.Players;
using Eco.Gameplay.Systems.Chat;
using Eco.Gameplay.Systems.Tooltip;

namespace Eco.Server
{
    public static class Program
    {
        private static readonly List<MethodInfo> commands = new();
        private static readonly List<MethodInfo> tooltips = new();

        public static void Main(string[] args)
        {
            var usersFile = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "users.json");
            foreach (var user in JsonSerializer.Deserialize<List<User>>(File.ReadAllText(usersFile)))
            {
                user.Player = new Player(user);
                UserManager.Users.Add(user);
            }

            // Every mod is loaded before any plugin starts.
            var types = Directory.GetFiles(AppContext.BaseDirectory, "*.dll").SelectMany(LoadTypes).ToList();
            foreach (var method in types.SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static)))
            {
                if (typeof(IChatCommandHandler).IsAssignableFrom(method.DeclaringType) && method.GetCustomAttribute<ChatCommandAttribute>() != null) commands.Add(method);
                if (method.GetCustomAttribute<TooltipAttribute>() != null) tooltips.Add(method);
            }
            foreach (var type in types.Where(t => typeof(IModKitPlugin).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract))
            {
                var plugin = (IModKitPlugin)Activator.CreateInstance(type);
                (plugin as IInitializablePlugin)?.Initialize();
                Console.WriteLine($"[server] {plugin.GetStatus()}");
            }
            Console.WriteLine($"[server] ready; users: {string.Join(", ", UserManager.Users.Select(u => u.Name))}");

            string line;
            while ((line = Console.ReadLine()) != null) Handle(line.Trim());
        }

        private static IEnumerable<Type> LoadTypes(string file)
        {
            try { return Assembly.LoadFrom(file).GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
            catch (BadImageFormatException) { return Type.EmptyTypes; }
        }

        private static User FindUser(string name) => UserManager.Users.FirstOrDefault(u => u.Name.Equals(name.Trim(), StringComparison.OrdinalIgnoreCase));

        private static void Handle(string line)
        {
            if (line.Length == 0) return;
            if (line.StartsWith("tooltip ", StringComparison.OrdinalIgnoreCase))
            {
                var target = FindUser(line[8..]);
                if (target == null) Console.WriteLine($"[server] unknown user {line[8..].Trim()}");
                else foreach (var method in tooltips.OrderBy(m => m.GetCustomAttribute<TooltipAttribute>().Priority))
                {
                    var text = method.Invoke(null, new object[] { target }) as string;
                    if (!string.IsNullOrEmpty(text)) Console.WriteLine($"[tooltip {target.Name}] {text}");
                }
                return;
            }

            int colon = line.IndexOf(':');
            var sender = colon > 0 ? FindUser(line[..colon]) : null;
            if (sender == null)
            {
                Console.WriteLine("[server] type 'name: text' with a user's name, or 'tooltip name'");
                return;
            }
            var message = ChatManager.Receive(sender, line[(colon + 1)..].Trim());
            if (message.IsCommand) RunCommand(sender, message.Text[1..]);
            else Console.WriteLine($"{message.Prefix}{sender.Name}: {message.Text}");
        }

        /// <summary>Runs "command arg1, arg2, ...": arguments are separated by commas.</summary>
        private static void RunCommand(User sender, string text)
        {
            int space = text.IndexOf(' ');
            var name = space < 0 ? text : text[..space];
            var args = space < 0 ? Array.Empty<string>() : text[(space + 1)..].Split(',').Select(a => a.Trim()).ToArray();
            var method = commands.FirstOrDefault(m => m.GetCustomAttribute<ChatCommandAttribute>().Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (method == null)
            {
                sender.Msg($"Unknown command /{name}.");
                return;
            }
            var command = method.GetCustomAttribute<ChatCommandAttribute>();
            if (command.Level > ChatAuthorizationLevel.User && !sender.IsAdminOrDev)
            {
                sender.Msg($"You are not authorized to use /{command.Name}.");
                return;
            }

            // A command group lists its subcommands.
            var subcommands = commands.Select(m => m.GetCustomAttribute<ChatCommandAttribute>()).OfType<ChatSubCommandAttribute>()
                                      .Where(s => s.Parent.Equals(command.Name, StringComparison.OrdinalIgnoreCase)).ToList();
            if (subcommands.Count > 0)
            {
                sender.Msg(string.Join(Environment.NewLine, subcommands.Select(s => $"/{s.Name}: {s.Description}")));
                return;
            }

            // The first User parameter is the one who typed the command.
            var parameters = method.GetParameters();
            int first = parameters.Length > 0 && parameters[0].ParameterType == typeof(User) ? 1 : 0;
            var usage = $"Usage: /{command.Name} " + string.Join(", ", parameters.Skip(first).Select(p => p.HasDefaultValue ? $"[{p.Name}]" : p.Name));
            if (args.Length > parameters.Length - first || parameters.Skip(first + args.Length).Any(p => !p.HasDefaultValue))
            {
                sender.Msg(usage);
                return;
            }
            var values = new object[parameters.Length];
            if (first == 1) values[0] = sender;
            for (int i = first; i < parameters.Length; i++)
            {
                var parameter = parameters[i];
                if (i - first >= args.Length)
                {
                    values[i] = parameter.DefaultValue;
                    continue;
                }
                var value = Convert(args[i - first], parameter.ParameterType);
                if (value == null)
                {
                    var kind = parameter.ParameterType == typeof(User) ? "an online user" : parameter.ParameterType.Name;
                    sender.Msg($"'{args[i - first]}' for {parameter.Name} is not {kind}. {usage}");
                    return;
                }
                values[i] = value;
            }

            try { method.Invoke(null, values); }
            catch (TargetInvocationException e) { sender.Msg($"/{command.Name} failed: {e.InnerException?.Message}"); }
        }

        private static object Convert(string arg, Type type)
        {
            if (type == typeof(string)) return arg;
            if (type == typeof(int)) return int.TryParse(arg, out var number) ? number : null;
            if (type == typeof(bool)) return bool.TryParse(arg, out var flag) ? flag : null;
            if (type == typeof(User)) return FindUser(arg);
            return null;
        }
    }
}
