using System;
using System.Reflection;

namespace Helpers
{
    /// <summary>
    /// What an enum value is called on screen, read from the CommandDescription attribute on it.
    /// </summary>
    public static class EnumMetadata
    {
        /// <summary>
        /// The title and description of a command; the third text is kept by no reader.
        /// </summary>
        [AttributeUsage(AttributeTargets.Field)]
        public sealed class CommandDescriptionAttribute : Attribute
        {
            public CommandDescriptionAttribute(string title, string description, string category)
            {
                Title = title;
                Description = description;
            }

            public string Title { get; }

            public string Description { get; }
        }

        /// <summary>
        /// The attribute's title, or the value's name when the value has none.
        /// </summary>
        public static string ToTitle(Enum value) => Describe(value)?.Title ?? value.ToString();

        public static string ToDescription(Enum value) => Describe(value)?.Description ?? "";

        private static CommandDescriptionAttribute Describe(Enum value) =>
            value.GetType().GetField(value.ToString())?.GetCustomAttribute<CommandDescriptionAttribute>();
    }
}
