namespace ISHDiagnosticTool.Common.Enums
{
    /// <summary>
    /// The interface the sensor hub is reached through, chosen from the TEE driver device id.
    /// </summary>
    public enum HeciType
    {
        None,
        ISHEthernet,
        ISHBus
    }
}
