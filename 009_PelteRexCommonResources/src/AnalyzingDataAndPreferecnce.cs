/*
 * Holds the inputs and outcome of one comparison between an expected-data file and an actual-data
 * file for a named sensor. The constructor fills the inputs, and every value can also be changed
 * later through its matching property. ValidateInput checks only the two file names and the sensor
 * name. SetOutput records the text, pass flag and error flag in one call. Threshold and Result are
 * never set by the constructor, so they must be assigned through their properties.
 */
using System.Collections.Generic;

namespace PelteRex.CommonResources
{
    public class AnalyzingDataAndPreferecnce
    {
        private string _expectedDataFileName;
        private string _actualDataFileName;
        private InterpolationType _typeOfInterpolation;
        private bool _isCalculateActualError;
        private string _sensorNameString;
        /// <summary>
        /// Only the array reference is stored, so any later change the caller makes to that array
        /// is seen here too.
        /// </summary>
        private double[] _expectedCalculationResultPerAxis;
        private double _expectedCalculationResult;
        /// <summary>
        /// The constructor does not set this, so it stays 0 until Threshold is assigned.
        /// </summary>
        private double _threshold;
        private TypeOfDataMatching _typeOfDataMatching;
        private double _startTime;
        /// <summary>
        /// Stays null until a caller assigns Result.
        /// </summary>
        private List<double> _result;
        private string _outputString;
        private bool _passed;
        private bool _error;

        /// <summary>
        /// When startTime is omitted it is 0. The output fields keep their defaults (null text,
        /// false flags) until SetOutput or the output properties are used.
        /// </summary>
        public AnalyzingDataAndPreferecnce(string expectedDataFileName, string actualDataFileName, InterpolationType typeOfInterpolation, bool isCalculateActualError, string sensorNameString, double[] expectedCalculationResultPerAxis, double expectedCalculationResult, TypeOfDataMatching typeOfDataMatching, double startTime = 0)
        {
            _expectedDataFileName = expectedDataFileName;
            _actualDataFileName = actualDataFileName;
            _typeOfInterpolation = typeOfInterpolation;
            _isCalculateActualError = isCalculateActualError;
            _sensorNameString = sensorNameString;
            _expectedCalculationResultPerAxis = expectedCalculationResultPerAxis;
            _expectedCalculationResult = expectedCalculationResult;
            _typeOfDataMatching = typeOfDataMatching;
            _startTime = startTime;
        }

        /// <summary>
        /// Overwrites all three output fields together, so an earlier outcome is fully replaced.
        /// </summary>
        public void SetOutput(string outputString, bool passed, bool error)
        {
            _outputString = outputString;
            _passed = passed;
            _error = error;
        }

        /// <summary>
        /// Returns false at the first of the three strings that is null, empty or whitespace only.
        /// The per-axis array, the expected results, the threshold and the enum values are not
        /// checked.
        /// </summary>
        public bool ValidateInput()
        {
            if (string.IsNullOrWhiteSpace(_expectedDataFileName))
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(_actualDataFileName))
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(_sensorNameString))
            {
                return false;
            }
            return true;
        }

        public string ExpectedDataFileName
        {
            get { return _expectedDataFileName; }
            set { _expectedDataFileName = value; }
        }

        public string ActualDataFileName
        {
            get { return _actualDataFileName; }
            set { _actualDataFileName = value; }
        }

        public TypeOfDataMatching TypeOfDataMatching
        {
            get { return _typeOfDataMatching; }
            set { _typeOfDataMatching = value; }
        }

        public InterpolationType TypeOfInterpolation
        {
            get { return _typeOfInterpolation; }
            set { _typeOfInterpolation = value; }
        }

        public bool IsCalculateActualError
        {
            get { return _isCalculateActualError; }
            set { _isCalculateActualError = value; }
        }

        public string SensorNameString
        {
            get { return _sensorNameString; }
            set { _sensorNameString = value; }
        }

        public double[] ExpectedCalculationResultPerAxis
        {
            // Returns the stored array itself rather than a copy, so writes to its elements change
            // this object.
            get { return _expectedCalculationResultPerAxis; }
            set { _expectedCalculationResultPerAxis = value; }
        }

        public double ExpectedCalculationResult
        {
            get { return _expectedCalculationResult; }
            set { _expectedCalculationResult = value; }
        }

        public double StartTime
        {
            get { return _startTime; }
            set { _startTime = value; }
        }

        public List<double> Result
        {
            get { return _result; }
            set { _result = value; }
        }

        public string OutputString
        {
            get { return _outputString; }
            set { _outputString = value; }
        }

        public bool Passed
        {
            get { return _passed; }
            set { _passed = value; }
        }

        public bool Error
        {
            get { return _error; }
            set { _error = value; }
        }

        public double Threshold
        {
            get { return _threshold; }
            set { _threshold = value; }
        }
    }
}
