/*
 * Contract for plugins that evaluate a patch condition from string arguments.
 */
namespace MideVia.Classes.Objects
{
    public interface IPatchConditionPlugin
    {
        bool GetConditionResult(string[] args);
        string GetConditionDescription();
    }
}
