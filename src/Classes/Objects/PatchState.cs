namespace MideVia.Classes.Objects
{
    public class PatchState
    {
        public string PatchId { get; set; }
        public PatchStatus Status { get; set; }
    }
}
