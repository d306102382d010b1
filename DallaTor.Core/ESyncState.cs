/*
 * Enumerates the states of a synchronization process.
 */
namespace DallaTor.Core
{
    public enum ESyncState
    {
        /// <summary>
        /// Zero, so an unassigned value reads as this.
        /// </summary>
        Undefined,
        UnInitalized,
        Sleeping,
        Active,
        Stopped,
        Aborting
    }
}
