/*
 * Numbers the inner performance record kinds: map path, physics, actor sync.
 */
namespace Welritra
{
    public enum InnerPerfRecordId
    {
        MapPath = 1,
        Physics = 2,
        SyncActor = 3,
    }
}
