namespace CalibrationToolGUI
{
	/// <summary>
	/// The calibration parameter a sensor failed on, as the tool writes it in its log.
	/// </summary>
	public enum FailureType
	{
		None,
		Offset,
		Scaling,
		AxisMapping,
		WhiteNoise
	}
}
