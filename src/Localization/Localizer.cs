namespace MideVia.Localization
{
    public static class Localizer
    {
        /// <summary>
        /// Gets the string of that name from the resources, or the name itself when there is none.
        /// </summary>
        public static string GetString(string name)
        {
            return Properties.Resources.ResourceManager.GetString(name, Properties.Resources.Culture) ?? name;
        }
    }
}
