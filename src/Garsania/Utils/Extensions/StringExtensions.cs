using System.Text;

namespace Garsania.Utils.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// "SoundsOn" gives "sounds_on": an underscore goes before each capital but the first, and
        /// all letters are lowered.
        /// </summary>
        public static string ToSnakeCase(this string text)
        {
            var snake = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (i > 0 && char.IsUpper(text[i]))
                    snake.Append('_');
                snake.Append(char.ToLowerInvariant(text[i]));
            }
            return snake.ToString();
        }
    }
}
