namespace CalibrationToolGUI
{
	/// <summary>
	/// What a run works on: the motion sensors, the ambient light sensor, or the pre-test.
	/// </summary>
	public enum SensorsType
	{
		ACC,
		GYR,
		MAG,
		ALS,
		PRETEST
	}
}
