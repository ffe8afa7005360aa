/*
 * Results of the service kill dialog: skip, kill, retry or abort.
 */
namespace MideVia.Forms
{
    public enum ServiceKillDialogResult
    {
        None,
        Skip,
        Kill,
        Retry,
        Abort,
    }
}
