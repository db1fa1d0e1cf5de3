/*
 * Turns command-line arguments into a ParsedArgs through an OptionSet whose callbacks fill a
 * ParsedArgsBuilder as each option is met. After parsing, it prints help and throws
 * ParserHelpException when help was asked for. It then checks the options the chosen mode requires
 * and builds ParsedArgs, which decides between standard and config-creation mode. Each error
 * prints its message with the help text and then throws ParserArgumentException, so callers handle
 * every failure by catching ParserException types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PelteRex.CommonResources;
using Options;
using SensorViewer.Common.Enums;

namespace SensorViewer.CLI.CliManagement
{
	public class Parser
	{
		public ParsedArgs Parse(IEnumerable<string> args)
		{
			OptionSet parser = new OptionSet();
			ParsedArgsBuilder result = new ParsedArgsBuilder();

			Boolean showHelp = false;
		    Boolean createXml = false;

			parser.Add("?|help", "Shows application help information.",
				v => showHelp = true);

            // The trailing = makes the value mandatory; giving this option at all switches the
            // required-parameter check below to config-creation rules.
            parser.Add("x|xml|createConfig=", "Creates new default settings for specified API(ApiType parameter) and saves it to specified xml file.",
		        v =>
		        {
		            createXml = true;
		            if (String.IsNullOrEmpty(v))
		            {
		                RaiseParserError(parser, "Path to file is necessary.");
		            }
		            result.ConfigToCreate = v;
		        } );

			parser.Add("t|timeout=", "Optional. After VALUE seconds, the program will automatically close.",
				v =>
				{
					Int64 arg;
					// RaiseParserError throws, so an unparsable value never reaches the assignment
					// below.
					if (!Int64.TryParse(v, out arg))
					{
						RaiseParserError(parser, "Timeout must be a number.");
					}

			        result.Timeout = arg;
				});

            
		    parser.Add("c|config=", "Without createConfig parameter, this parameter is required. The path to the file with application state to be loaded.",
		        v =>
		        {
		            if (String.IsNullOrEmpty(v))
		            {
		                RaiseParserError(parser, "Configuration file is necessary.");
		            }
		            result.SensorsConfig = v;
		        } );

            // Lists every ApiType except None for the help text; a value whose description differs
            // from its name is shown as "description" (Name), otherwise by name alone.
            string apiTypes = String.Join(", ", Enum.GetValues(typeof(ApiType)).Cast<ApiType>().Where(type=> type != ApiType.None).Select(
                apiType =>
                {
                    String description = EnumerationTools.GetDescriptionOrDefault(apiType);
                    if (description == apiType.ToString())
                    {
                        return description;
                    }
                    return String.Format("\"{0}\" ({1})", description, apiType);
                }));

            parser.Add("a|api|apiType=", String.Format("With createConfig parameter, this parameter is required. Type of api, for which default settings will be saved. Possible values are: {0}",apiTypes),
                v =>
                {
                    ApiType apType;
                    // Only a value that parses is stored; anything else raises a parser error.
                    if (EnumerationTools.TryParseByDescriptionOrDefault(v, out apType))
                    {
                        result.ApiType = apType;
                        return;
                    }
                    RaiseParserError(parser, "Incorrect api type."); 
                });

            // Option callbacks run here in argument order, and any of them may throw before the
            // checks below.
            parser.Parse(args);
			if (showHelp)
			{
				PrintHelp(parser);
				throw new ParserHelpException();
			}

            //guard for required parameters, they can't be null;
            Dictionary<string, Object> optionValues = new Dictionary<string, object>();
            // Unset values stay null; an unset nullable ApiType boxes to null, so a missing api
            // type is caught as well.
            if (createXml)
            {
                optionValues.Add("apiType", result.ApiType);
                optionValues.Add("PathFile", result.ConfigToCreate);
            }
            else
            {
                optionValues.Add("config", result.SensorsConfig);
            }

            VerifyRequiredParams(parser, optionValues);

			return new ParsedArgs(result);
		}

        private static void VerifyRequiredParams(OptionSet parser, IEnumerable<KeyValuePair<String,Object>> optionValues)
        {
            // Throws on the first unset option, so only one missing option is reported per run.
            foreach (var unsetOption in optionValues.Where(entry => entry.Value == null))
            {
                RaiseParserError(parser, String.Format("The option {0} is required, please provide value.", unsetOption.Key));
            }
        }

        /// <summary>
        /// Prints the message ahead of the help text and always throws, so callers can treat it as
        /// not returning.
        /// </summary>
        static void RaiseParserError(OptionSet parser, string message)
        {
            PrintHelp(parser, new ParserError(message));
            throw new ParserArgumentException();
        }

		static void PrintHelp(OptionSet parser, ParserError error = null)
		{
			StringBuilder buff = new StringBuilder();
			if (error != null)
			{
				buff.AppendLine(error.Message);
				buff.AppendLine();
			}
			buff.AppendLine(
					"Intel(R) SensorViewer is a tool that enables you to view and monitor a list of available sensor and their properties, edit property values, receive sensor data and log them to CSV file.");
			buff.AppendLine("To open GUI run SensorViewer with no parameter. In CLI mode necessary data are read from Configuration File.");
			buff.AppendLine();
			buff.AppendLine("Possible CLI parameters:");

			Console.Write(buff.ToString());
			parser.WriteOptionDescriptions(Console.Out);
		}
	}

    /// <summary>
    /// Mutable holder filled by the option callbacks; a null field means that option was not given.
    /// </summary>
    public class ParsedArgsBuilder
    {
        public String SensorsConfig;
        public String ConfigToCreate;
        public long? Timeout;
        public ApiType? ApiType;
    }

	/// <summary>
	/// Represents parsed and verified command line arguments.
	/// </summary>
	public sealed class ParsedArgs
	{
		/// <summary>
		/// Example: -c in.xml -t 30 gives Standard with Timeout 30, while -x out.xml plus a valid
		/// non-None -a gives ConfigCreation, and any timeout is reset to -1.
		/// </summary>
		public ParsedArgs(ParsedArgsBuilder args)
		{
            ArgsType = ArgsType.Standard;
            // -1 stands for no timeout; CliManager treats any value of zero or less as an
            // unlimited wait.
            Timeout = -1;
            ApiType = ApiType.None;
			InputConfigFilePath = args.SensorsConfig;
            OutputConfigFilePath = args.ConfigToCreate;

            if (args.ApiType.HasValue)
		    {
		        ApiType = args.ApiType.Value;
		    }

            if (args.Timeout.HasValue)
            {
                Timeout = args.Timeout.Value;
            }

            // Config creation needs both a non-None API type and a non-empty output path; if
            // either is missing, the arguments stay in standard mode.
            if (ApiType == ApiType.None || String.IsNullOrEmpty(OutputConfigFilePath))
            {
                return;
            }
            ArgsType = ArgsType.ConfigCreation;
            Timeout = -1;
		}

		public long Timeout { get; private set; }
		public String InputConfigFilePath { get; private set; }
        public String OutputConfigFilePath { get; private set; }
        public ApiType ApiType { get; private set; }

        public ArgsType ArgsType { get; private set; }

		public override string ToString()
		{
            return String.Format("Timeout: {0}, ConfigFilePath: {1}", Timeout, InputConfigFilePath);
		}
	}

	public class ParserException : Exception
	{
	}

	public class ParserHelpException : ParserException
	{
	}

	public class ParserArgumentException : ParserException
	{
	}

	/// <summary>
	/// Carries only the error text that PrintHelp prints above the help.
	/// </summary>
	class ParserError
	{
		private readonly String _message;

		public ParserError(String message)
		{
			_message = message;
		}

		public String Message
		{
			get { return _message; }
		}
	}

    public enum ArgsType
    {
        Standard,
        ConfigCreation
    }
}
