/*
 * Holds a restriction type and the version bounds that VersionCommand checks.
 */
namespace MideVia.Classes.Objects
{
    public class BuildRestriction
    {
        public BuildRestrictionType Type { get; set; }
        public string ExactOrLowerVersion { get; set; }
        public string HigherVersion { get; set; }
    }
}
