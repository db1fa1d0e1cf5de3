namespace PelteRex.CommonResources.SharedContracts
{
    using System.ServiceModel;
    using CommonResources;

    /// <summary>
    /// Represents the interface contract that <see cref="RemoteListenerService"/> must provide.
    /// </summary>
    [ServiceContract]
    public interface IRemoteSensorDataListener
    {
        /// <summary>
        /// This operation is to be called by a data provider to send a <see cref="SensorRecord"/> across the network.
        /// </summary>
        /// <param name="sensorRecord">A <c>SensorRecord</c> specifying a sample, at a point in time, of a sensor.</param>
        /// <param name="sensorID">The id associated with the <c>sensorRecord</c>.</param>
        [OperationContract(IsOneWay = true)]
        void TransmitSensorRecord(SensorRecord sensorRecord, uint sensorID);

        /// <summary>
        /// Two-way on purpose: a caller gets a reply or a fault, which a one-way call would not
        /// give, so it serves as a reachability check.
        /// </summary>
        [OperationContract]
        void IsAlive();

        /// <summary>
        /// One-way, so the caller gets no confirmation that the change took effect.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ChangeApiType();
    }

    #region Supporting classes

    /// <summary>
    /// Defaults for hosting the listener when no other port or name is configured.
    /// </summary>
    public static class RemoteListenerServiceDefaultConfigurations
    {
        /// <summary>
        /// Port 8000 together with DEFAULT_NAME forms the default endpoint, so both sides must
        /// agree on these values.
        /// </summary>
        public const int DEFAULT_PORT = 8000;
        public const string DEFAULT_NAME = "SensorDataListener";
    }
    #endregion
}
