// Stand-in for the Eco game server's modding API: text links, tooltips, plugin interfaces and utilities.
using System;
using System.Collections.Generic;
using Eco.Gameplay.Players;

namespace Eco.Gameplay.Systems.TextLinks
{
    public static class TextLinkExtensions
    {
        /// <summary>A link to the user, showing the name.</summary>
        public static string UILink(this User user) => $"<link=user:{user.Name}>{user.Name}</link>";
    }
}

namespace Eco.Gameplay.Systems.Tooltip
{
    /// <summary>Marks a static method on User whose text the tooltip shows; lower priority comes first.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(int priority) { Priority = priority; }

        public int Priority { get; }
    }
}

namespace Eco.Core.Plugins.Interfaces
{
    /// <summary>A class that the server creates once at start.</summary>
    public interface IModKitPlugin
    {
        string GetStatus();
    }

    /// <summary>A plugin that the server initializes once, after every mod is loaded.</summary>
    public interface IInitializablePlugin
    {
        void Initialize();
    }
}

namespace Eco.Shared.Utils
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items) action(item);
        }

        public static void AddRange<T>(this HashSet<T> set, IEnumerable<T> items)
        {
            foreach (var item in items) set.Add(item);
        }
    }
}

// Namespaces that the mod imports and uses nothing from. A namespace reaches another assembly
// only through a type, so each holds one internal marker.
namespace Eco.Gameplay.GameActions { internal static class Marker { } }
namespace Eco.Gameplay.Economy { internal static class Marker { } }
namespace Eco.Gameplay.Civics { internal static class Marker { } }
namespace Eco.Gameplay.Utils { internal static class Marker { } }
namespace Eco.Shared.Items { internal static class Marker { } }
namespace Eco.Shared.Logging { internal static class Marker { } }
namespace Eco.Shared.Serialization { internal static class Marker { } }
