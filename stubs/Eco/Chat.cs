// Stand-in for the Eco game server's modding API: chat commands and the chat-line event.
using System;
using Eco.Gameplay.Players;

namespace Eco.Gameplay.Systems.Chat
{
    /// <summary>Marks a class whose static [ChatCommand] methods the server registers.</summary>
    public interface IChatCommandHandler { }

    public enum ChatAuthorizationLevel { User, Mod, Admin }

    [AttributeUsage(AttributeTargets.Method)]
    public class ChatCommandAttribute : Attribute
    {
        public ChatCommandAttribute(string name, string description, ChatAuthorizationLevel level)
        {
            Name = name;
            Description = description;
            Level = level;
        }

        public string Name { get; }
        public string Description { get; }
        public ChatAuthorizationLevel Level { get; }
    }

    /// <summary>A command listed under its parent command.</summary>
    public class ChatSubCommandAttribute : ChatCommandAttribute
    {
        public ChatSubCommandAttribute(string parent, string description, string name, ChatAuthorizationLevel level) : base(name, description, level)
        {
            Parent = parent;
        }

        public string Parent { get; }
    }

    /// <summary>A line typed in chat. Handlers may set Prefix, which is shown before the sender's name.</summary>
    public class ChatMessage
    {
        public ChatMessage(User sender, string text)
        {
            Sender = sender;
            Text = text;
        }

        public User Sender { get; }
        public string Text { get; }
        public string Prefix { get; set; } = string.Empty;
        public bool IsCommand => Text.StartsWith("/");
    }

    public static class ChatManager
    {
        /// <summary>Raised for every chat line, commands included, before the server handles it.</summary>
        public static event Action<ChatMessage> MessageReceived;

        public static ChatMessage Receive(User sender, string text)
        {
            var message = new ChatMessage(sender, text);
            MessageReceived?.Invoke(message);
            return message;
        }
    }
}
