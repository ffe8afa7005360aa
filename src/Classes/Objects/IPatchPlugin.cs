/*
 * Contract for plugins that run a patch step and its rollback.
 */
namespace MideVia.Classes.Objects
{
    public interface IPatchPlugin
    {
        EndResult StartPlugin(string[] args);

        EndResult StartRollback(string[] args);
    }
}
