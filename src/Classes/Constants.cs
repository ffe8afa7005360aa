namespace MideVia.Classes
{
    public static class Constants
    {
        /// <summary>
        /// Determines whether the text is a token such as #Name#, which stands for a localized string.
        /// </summary>
        public static bool IsTokenString(string text)
        {
            return text != null && text.Length > 2 && text.StartsWith("#") && text.EndsWith("#");
        }
    }
}
