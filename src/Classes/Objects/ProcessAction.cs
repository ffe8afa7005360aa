namespace MideVia.Classes.Objects
{
    public class ProcessAction
    {
        public ProcessCall ProcessCall { get; set; }
    }
}
