/*
 * Contract for a timer that can be started and stopped and raises TimerTickCallback, with a
 * settable Period.
 */
namespace PelteRex.CommonResources
{
    #region using directives

    using System;

    #endregion

    public interface ITimer
    {
        #region Properties

        /// <summary>
        /// The contract does not fix a unit for Period.
        /// </summary>
        double Period { get; set; }

        #endregion

        #region Methods

        void Start();

        void Stop();

        #endregion

        #region Events

        event EventHandler TimerTickCallback;

        #endregion
    }
}
