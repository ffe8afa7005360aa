/*
 * Wraps one database script as a patch execution's action.
 */
namespace MideVia.Classes.Objects
{
    public class DatabaseChangeAction
    {
        public DatabaseScript DatabaseScript { get; set; }
    }
}
