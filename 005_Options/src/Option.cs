/*
 * Holds one command-line switch definition and consumes its arguments from a shared argument
 * array. The constructor derives the value mode from the definition's '=' or ':' marker and splits
 * the '|'-separated names into Switches. OptionSet registers those names and, when it meets one,
 * calls Run with the whole array and its current index. Run picks up values according to the mode
 * and expected count, calls the stored delegate dynamically, and moves the caller's index past any
 * arguments it used, so the caller's loop resumes after them.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Options
{
    public class Option
    {
        /// <summary>
        /// Matches any argument that starts with '--', '-' or '/', even with nothing after it, so a
        /// bare '-' or a negative number such as '-5' also counts as a switch here.
        /// </summary>
        private const string SWITCH_KEY_PATTERN = @"^(--|-|\/)(\w*)([:=]?)((\w*)?)";

        /// <summary>
        /// Marks an option whose value is a name followed by a list of arguments.
        /// </summary>
        public const int VariableParameterCount = -1;

        public List<string> Switches
        {
            // Created on first read so ParseSwitches can add to it without the constructor
            // allocating the list.
            get { return switches ?? (switches = new List<string>()); }
            private set { switches = value; }
        }

        public string SwitchDefinition { get { return switchDefinition; } private set { switchDefinition = value; } }

        public SwitchValueType SwitchValueType { get { return switchValueType; } private set { switchValueType = value; } }

        /// <summary>
        /// Delegate of one of the Action shapes accepted by OptionSet.Add; since the call is bound
        /// at run time through dynamic, its parameter count must match what Run passes for this
        /// option's mode and count.
        /// </summary>
        private object action;
        private string switchDefinition;
        /// <summary>
        /// Expected value count: 0, 1, 2 or VariableParameterCount, set by the OptionSet.Add
        /// overload according to the delegate type.
        /// </summary>
        private int maxValueCount;
        private List<string> switches;
        private string description;
    


        private const int OUTPUT_ONE_TABLE_LEN = 8;
 
        private SwitchValueType switchValueType;

        public Option(string switchDefinition, string description, int count, object switchAction)
        {
            this.SwitchDefinition = switchDefinition;
            this.description = description;
            this.maxValueCount = count;
            this.action = switchAction;

            // SetValueType reads switchDefinition, so the property must be assigned first.
            SetValueType();
            ParseSwitches();
        }

        private void SetValueType()
        {
            // '=' is checked before ':', so a definition holding both becomes Required (or list
            // mode), not Optional; one with neither is None whatever the count.
            if (switchDefinition.Contains('='))
            {
                if (maxValueCount == VariableParameterCount)
                {
                    SwitchValueType = SwitchValueType.VariableNumberOfArgumentsst;
                    return;
                }
                SwitchValueType = SwitchValueType.Required;
                return;
            }
            if (switchDefinition.Contains(':'))
            {
                SwitchValueType = SwitchValueType.Optional;
                return;
            }
            SwitchValueType = SwitchValueType.None;
        }

        private void ParseSwitches()
        {
            foreach (var s in this.switchDefinition.Split('|'))
            {
                // Each '|' alternative becomes a lookup name with trailing ';', '=' and ':' removed, so
                // "name|n=" registers "name" and "n".
                Switches.Add(s.Trim(';', '=', ':'));
            }
        }

        /// <summary>
        /// Succeeds when the argument begins with a switch prefix; Run uses it only as a gate and
        /// reads values from the raw argument itself.
        /// </summary>
        private bool TryParseParameters(string argument, out string flag, out string switchName, out string switchValue)
        {
            var match = Regex.Match(argument, SWITCH_KEY_PATTERN);

            flag = null;
            switchName = null;
            switchValue = null;

            if (match.Success)
            {
                flag = String.Empty;
                switchName = String.Empty;
                if (match.Groups.Count==5)
                {
                    switchValue = String.Empty;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Called with parsingIndex on the switch itself; on return parsingIndex points at the last
        /// argument consumed, and the caller's loop increment moves past it.
        /// </summary>
        public void Run(string[] parsingArray,ref int parsingIndex)
        {
            string  flag;
            string switchName;
            string switchValue;
            if (!TryParseParameters(parsingArray[parsingIndex], out flag, out switchName, out switchValue))
            {
                throw new Exception("Invalid parameters: " + parsingArray[parsingIndex]);
            }

            switch (SwitchValueType)
            {
                case SwitchValueType.None:
                    if (maxValueCount == 0)
                    {
                        ((dynamic)action)();
                    }
                    else
                    {
                        ((dynamic)action)(switchName);
                    }
                    break;
                case SwitchValueType.Required:
                    if (maxValueCount == 1)
                    {
                        // Example: '-n=5' yields '5' with the index unchanged; '-n 5' takes '5'
                        // from the next element and advances the index so it is not parsed again.
                        if (parsingArray[parsingIndex].Contains('='))
                        {
                            switchValue = parsingArray[parsingIndex].Split('=')[1];
                        }
                        else
                        {
                            // A switch given last with no value following it passes null to the
                            // handler.
                            switchValue = parsingIndex + 1 < parsingArray.Length ? parsingArray[parsingIndex + 1] : null;
                            parsingIndex++;
                        }
                        ((dynamic)action)(switchValue);
                    }
                    else if (maxValueCount == 2)
                    {
                        ((dynamic)action)(parsingArray[parsingIndex + 1], parsingArray[parsingIndex + 2]);
                        parsingIndex += 2;
                    }
                    break;
                // Splitting into at most two parts keeps any later ':' or '=' in the value, so
                // '-o:a:b' passes 'a:b'.
                case SwitchValueType.Optional:
                    // The value may only be given inline, as "-n:5" or "-n=5"; otherwise null is passed.
                    var optionalParts = parsingArray[parsingIndex].Split(new[] { ':', '=' }, 2);
                    if (maxValueCount == 0)
                    {
                        ((dynamic)action)();
                    }
                    else
                    {
                        ((dynamic)action)(optionalParts.Length > 1 ? optionalParts[1] : null);
                    }
                    break;
                case SwitchValueType.VariableNumberOfArgumentsst:
                    // The argument right after the switch is the name, so at least one argument
                    // must follow.
                    var name = parsingArray[parsingIndex + 1];

                    var endParseIndex = parsingIndex + 1;
                    // Collects following elements until one matches SWITCH_KEY_PATTERN. Example:
                    // at index 0 with ['-d=', 'key', 'a', 'b', '-x'], name is 'key', the loop
                    // stops at '-x' with endParseIndex 3, argArray is ['a', 'b'], and parsingIndex
                    // becomes 3 so '-x' is parsed next.
                    for (int i = parsingIndex + 2; i < parsingArray.Length; i++)
                    {
                        endParseIndex = i;
                        if (Regex.Match(parsingArray[i], SWITCH_KEY_PATTERN).Success)
                        {
                            endParseIndex--;
                            break;
                        }
                    }
                    // No list elements follow the name (end of input or a switch right after it),
                    // so null is passed rather than an empty array.
                    if (endParseIndex == parsingIndex + 1)
                    {
                        ((dynamic)action)(name, null);
                    }
                    else
                    {
                        var argArray = new string[endParseIndex - parsingIndex - 1];
                        Array.Copy(parsingArray, parsingIndex + 2, argArray, 0, endParseIndex - parsingIndex - 1);
                        ((dynamic)action)(name, argArray);
                    }

                    parsingIndex = endParseIndex;
                    break;
            }
        }

        public string DescriptionMessage(int tableLenCount)
        {
            // Left-aligns the definition in a column tableLenCount wide, then adds three spaces
            // and the description; for example 'v' with width 4 gives 'v' followed by six spaces
            // before the text.
            return string.Format("{0,-" + tableLenCount + "}   ", this.switchDefinition) + this.description;
        }
    }
}
