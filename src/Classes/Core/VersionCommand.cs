/*
 * Compares the installed build, Common.BuildVersionString, with the patch's build restriction and
 * throws when the restriction does not hold. The restriction's type picks the bound: Equals and
 * GreaterThan read ExactOrLowerVersion, LessThan reads HigherVersion, and Between reads both with
 * inclusive ends. A missing restriction, or the type None, passes without parsing anything.
 */
using System;
using MideVia.Classes.Objects;
using MideVia.Classes.Statics;

namespace MideVia.Classes.Core
{
    public class VersionCommand
    {
        /// <summary>
        /// Checks the installed build against the patch's build restriction; throws when it does not match.
        /// </summary>
        public void ProductVersionCheck()
        {
            BuildRestriction restriction = Common.Patch.BuildRestriction;
            if (restriction == null || restriction.Type == BuildRestrictionType.None)
            {
                Common.LogInThread("No build restriction");
                return;
            }

            Common.LogInThread("Installed build: {0}", Common.BuildVersionString);
            // An unparsable installed build throws here, before any bound is parsed.
            Version build = ParseVersion(Common.BuildVersionString);
            // This stays false for a restriction type the switch does not handle, so such a
            // restriction fails the check.
            bool isMatch = false;
            switch (restriction.Type)
            {
                case BuildRestrictionType.Equals:
                    isMatch = build == ParseVersion(restriction.ExactOrLowerVersion);
                    break;
                case BuildRestrictionType.GreaterThan:
                    isMatch = build > ParseVersion(restriction.ExactOrLowerVersion);
                    break;
                case BuildRestrictionType.LessThan:
                    isMatch = build < ParseVersion(restriction.HigherVersion);
                    break;
                // Example: bounds 5.2 and 5.4 accept 5.2, 5.3.1 and 5.4 but reject 5.4.1, because
                // Version compares every part it has.
                case BuildRestrictionType.Between:
                    isMatch = build >= ParseVersion(restriction.ExactOrLowerVersion) && build <= ParseVersion(restriction.HigherVersion);
                    break;
            }

            if (!isMatch)
            {
                Common.LogInThread("Build restriction {0} {1} {2} is not met", restriction.Type, restriction.ExactOrLowerVersion, restriction.HigherVersion);
                throw new Exception("Build restriction not met");
            }

            Common.LogInThread("Build restriction met");
        }

        /// <summary>
        /// Parses a version; a build that is a single number is read as that number with minor version 0.
        /// </summary>
        private static Version ParseVersion(string version)
        {
            Version parsed;
            // Version.TryParse needs at least a major and a minor part, so a build without a dot
            // gets ".0": "1234" parses as 1234.0, while null or "abc" throws.
            if (version == null || !Version.TryParse(version.Contains(".") ? version : version + ".0", out parsed))
            {
                throw new Exception(string.Format("'{0}' is not a build version", version));
            }
            return parsed;
        }
    }
}
