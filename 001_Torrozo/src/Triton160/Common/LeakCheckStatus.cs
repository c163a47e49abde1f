/*
 * How a leak check ended: finished, or aborted by the user.
 */
namespace Torrozo.Triton160.Common
{
    public enum LeakCheckStatus
    {
        Finished,
        AbortByUser,
    }
}
