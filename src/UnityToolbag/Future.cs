using UnityEngine;

namespace UnityToolbag
{
    /**
     * Callback delegated used by IFuture
     */
    public delegate void FutureCallback<T>(IFuture<T> future);

    /**
     * Internal state of a Future
     */
    public enum FutureState
    {
        /**
         * Waiting/not started
         */
        Pending,

        /**
         * In progress
         */
        Processing,

        /**
         * Completed successfully
         */
        Success,

        /**
         * Completed with error
         */
        Error
    }

}
