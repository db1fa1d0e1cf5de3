/*
 * Collects options keyed by each of their switch names and drives parsing of a command line. The
 * Add overloads build an Option whose expected value count follows from the delegate type, then
 * register every '|' alternative name, rejecting a name already present. Parse walks a copy of the
 * arguments, looks up each switch-like argument's name, and hands control to that option's Run,
 * which may advance the shared index past consumed values; anything not handled is returned in
 * order. WriteOptionDescriptions prints one aligned line per distinct definition.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;


namespace Options
{
    /// <summary>
    /// Value mode chosen by Option from its definition: None without '=' or ':', Required with '=',
    /// Optional with ':', and the list mode with '=' plus a variable count.
    /// </summary>
    public enum SwitchValueType
    {
        None,
        Required,
        Optional,
        VariableNumberOfArgumentsst,
    }

    public class OptionSet:Dictionary<string, Option>
    {
        private readonly string[] flags = { "-", "--", "/" };
        
        /// <summary>
        /// Group 2 captures the name after the prefix and allows '?', so '-?' can be registered; a
        /// trailing '=value' or ':value' is not part of the key.
        /// </summary>
        private readonly string flagPattern1 = @"^(--|-|\/)(\?|\w*)";

        /// <summary>
        /// Names are compared ignoring case, so '-N' finds an option registered as 'n', and 'n' and
        /// 'N' conflict on Add.
        /// </summary>
        public OptionSet():base(StringComparer.OrdinalIgnoreCase) { }
  
        public List<string> Parse(IEnumerable<string> args)
        {
            var len = args.Count();
            //this varible to avoid loop change args 
            var parsingArray = new string[args.Count()];
            // The index i is passed by ref to Run, which moves it past the values an option
            // consumes.
            Array.Copy(args.ToArray(), parsingArray, len);
            
   
            var nonParsedArgs = new List<string>();

            for (var i = 0; i < parsingArray.Length; i++)
            {
                var key = string.Empty;
                var argument = parsingArray[i];


                var match = Regex.Match(argument, flagPattern1);
                if (match.Success)
                {
                    key = match.Groups[2].Value;
                    // Arguments with a prefix but an unknown name, such as '--unknown', go to the
                    // returned list like plain values.
                    if (ContainsKey(key))
                    {
                        base[key].Run(parsingArray, ref i);
                    }
                    else
                    {
                        nonParsedArgs.Add(argument);
                    }
                }
                else
                {
                    nonParsedArgs.Add(argument);
                }
            }

            return nonParsedArgs;
        }

        public void Add(string switchDefinition, string description, Action<string, string[]> action)
        {
            // It only yields list mode when the definition contains '='.
            var option = new Option(switchDefinition, description, Option.VariableParameterCount, action);
            this.Add(option);
        }
        /// <summary>
        /// Each overload fixes the count by delegate shape: Action gives 0, Action&lt;string&gt;
        /// gives 1, and Action&lt;string, string&gt; gives 2; overloads without a description use
        /// an empty one.
        /// </summary>
        public void Add(string switchDefinition, string description, Action action)
        {
            var option = new Option(switchDefinition, description, 0, action);
            this.Add(option);
        }



        public void Add(string switchDefinition, string description, Action<string> action)
        {
            var option = new Option(switchDefinition, description, 1, action);
            this.Add(option);
        }

        public void Add(string switchDefinition, string description, Action<string, string> action)
        {
            var option = new Option(switchDefinition, description, 2, action);
            this.Add(option);
        }

        public void Add(string switchDefinition, Action<string, string> action)
        {
            var option = new Option(switchDefinition, string.Empty, 2, action);
            this.Add(option);
        }
        public void Add(string switchDefinition, Action<string> action)
        {
            var option = new Option(switchDefinition, string.Empty, 1, action);
            this.Add(option);
        }
        public void Add(string switchDefinition, Action action)
        {
            var option = new Option(switchDefinition, string.Empty, 0, action);
            this.Add(option);
        }





        public void Add(Option option)
        {
            // Every alternative name maps to the same Option instance; a duplicate throws partway
            // through, leaving the earlier names of this option registered.
            foreach (var switchName in option.Switches)
            {
                if (!this.ContainsKey(switchName))
                {
                    this.Add(switchName, option);
                }
                else
                {
                    throw new Exception(String.Format("Same Definition name conflict, switch definition :{0} , conflict switch:  ",
                        option.SwitchDefinition,switchName));
                }

            }
        }

        public void WriteOptionDescriptions(TextWriter textOut)
        {
            // Keyed by definition so an option registered under several names is listed once.
            var applicationSwitches = new Dictionary<string, Option>();
            //remove the duplicate items
            foreach (var item in this)
            {
                if (!applicationSwitches.ContainsKey(item.Value.SwitchDefinition))
                {
                    applicationSwitches.Add(item.Value.SwitchDefinition, item.Value);
                }
            }
            
            int maxDefinitionLen = 0;
            
            foreach (var t in applicationSwitches)
            {
                 maxDefinitionLen = t.Value.SwitchDefinition.Length > maxDefinitionLen ? t.Value.SwitchDefinition.Length : maxDefinitionLen;
            }

            // Sorted by definition text with the default string comparer, and each line is padded
            // to the longest definition so the descriptions line up.
            var result = applicationSwitches.OrderBy(p => p.Value.SwitchDefinition).Select(p =>
            {
                return p.Value.DescriptionMessage(maxDefinitionLen);
            });

            textOut.WriteLine("\nUsage: ");
            foreach (var d in result)
            {
                textOut.WriteLine(d);
            }
            textOut.WriteLine("");
        }
    }
}
