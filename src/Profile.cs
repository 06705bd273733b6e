/*
 * Profile keeps all run state in static members: paths, settings from Profile.xml, scripts, the
 * current device, variables and the open collection file. The expected order is init, which fixes
 * the directories, then parse, which reads the profile element and builds the script table. After
 * that start creates the variable store and stream manager, waits for the start time and hands off
 * to runMain. runMain repeats the main script until the end time or a failure. Text from the
 * profile passes through subVars, which replaces [name] references until nothing changes, and
 * prepare, which also turns {n} codes into characters. Logging, console output and debug output
 * can each be overridden at run time by the _logFile, _consoleOutput and _debug variables.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Threading;
using System.Globalization;
using System.Diagnostics;
using System.Text.RegularExpressions;


namespace WelveLio
{
	public class Profile
    {
		//
		// Public Static Variables
		//

		public static bool debugMode = false;
		/// <summary>
		/// When false, log and logBuffer write nothing at all, not even to the console. It also
		/// serves as the default for _logFile.
		/// </summary>
		public static bool logging = true;
		public static string logFileName = "log.txt";
		public static string profileFileName = "Profile.xml";
		public static string configFileName = "config.xml";
		public static string collectionFileDir = "data/";
		/// <summary>
		/// Together with variablePostfix, marks a variable reference in text as [name].
		/// </summary>
		public static string variablePrefix = "[";
		public static string variablePostfix = "]";
		public static string libraryPath = "libraries/";
		public static string javascriptLibrary = "javascript.w2w.js";
		public static String logFileDateFormat = "MM/dd/yyyy HH:mm:ss";
		public static string ds = Path.DirectorySeparatorChar.ToString();
		public static string failScript = "";
		/// <summary>
		/// Cleared at the start of runMain. When set, a run is reported as successful and
		/// failScript is skipped.
		/// </summary>
		public static bool killed = false;
		public static Dictionary<string, CommandScript> commandScriptHash;
		public static Dictionary<string, EmailAccount> emailAccounts = null;
		public static string defaultEmail = "";
		public static Dictionary<string, Device> deviceHash = null;
		public static Dictionary<string, Variable> variables = null;
		public static Device device = null;
		public static CommandScript currentScript = null;
		/// <summary>
		/// Null whenever no collection file is open; startCollectionFile sets it and
		/// closeCollectionFile clears it.
		/// </summary>
		public static StreamWriter collectionFile = null;
		public static ComScript.Logger logger = null;
		public static string appDir = "";
		public static TextReader textReader = null;

		/// <summary>
		/// MinValue and MaxValue mean no wait before the first run and no end time unless the
		/// profile element sets start or end.
		/// </summary>
		public static DateTime startTime = DateTime.MinValue;
		public static DateTime endTime = DateTime.MaxValue;

		public static string javascript = String.Empty;

		public static string name = String.Empty;
		public static string profileDirectory = String.Empty;
		/// <summary>
		/// Seconds between the starts of successive runs; 0 means the runs follow each other
		/// immediately.
		/// </summary>
		public static int interval = 0;

		public static bool complete = false;
		public static bool consoleOutput = true;

		public static Process terminalProcess = null;

		//
		// Data Transfer Variables
		//
		public static string variableInStream = String.Empty;
		public static string variableOutStream = String.Empty;
		public static VariableStreamManager varStream;

		//
		// TimeZero
		// time that profile started executing
		//
		public static DateTime timeZero;

		//
		// Byte Parser
		//
		public static ByteParser byteParser;

		public static Thread logThread;


		//
		// initialize
		//
		public static void init(string name)
		{
			Profile.name = name;
			// Relative and ending in a separator, for example "profiles/lab/", so file names are
			// appended directly.
			Profile.profileDirectory = "profiles" + Profile.ds + name + Profile.ds;
			Profile.appDir = Directory.GetCurrentDirectory() + Profile.ds;
		}

		//
		// Returns the path to the Log File
		//
		public static string logFilePath()
		{
			return Profile.profileDirectory + Profile.logFileName;
		}

		//
		// Starts the Collection File
		//
		public static void startCollectionFile(string file)
		{
			Profile.debug("starting collection file: " + file);
			// A blank or whitespace-only name opens no file and leaves collectionFile as it was,
			// null unless a file is open.
			file = file.Trim();
			if (file != String.Empty)
			{
				if (!Directory.Exists(Profile.profileDirectory + Profile.collectionFileDir)) Directory.CreateDirectory(Profile.profileDirectory + Profile.collectionFileDir);
				Profile.createFile(Profile.profileDirectory + Profile.collectionFileDir + file);
				// Opened for appending, so data from earlier runs is kept.
				Profile.collectionFile = File.AppendText(Profile.profileDirectory + Profile.collectionFileDir + file);
			}
		}

		//
		// Creates a file if the file does not exist.
		//
		public static void createFile(string path)
		{
			// Only creates an absent file, so existing content is never truncated.
			if (!File.Exists(path))
			{
				StreamWriter sw = File.CreateText(path);
				sw.Close();
				sw.Dispose();
			}
		}

		//
		// Closes the Collection File
		//
		public static void closeCollectionFile()
		{
			
			// Requires an open file; called while collectionFile is null this throws
			// NullReferenceException.
			Profile.collectionFile.Close();
			Profile.collectionFile = null;
		}

		//
		// Logs a message with a newline at the end.
		//
		public static void log(string message)
		{
			if ( Profile.logging )
			{
				// The timestamp follows logFileDateFormat, which the profile's dateformat
				// attribute can replace.
				message = DateTime.Now.ToString(logFileDateFormat) + " - " + message;
				if (Profile.consoleOutputEnabled()) Console.WriteLine(message);
				if ( Profile.logToFile() ) Profile.logger.log(message + "\n");
			}
		}

		/// <summary>
		/// With includeDate false the message is written exactly as given, still followed by a
		/// newline in the log file.
		/// </summary>
		public void log(string message, bool includeDate)
		{
			if ( Profile.logging )
			{
				if ( includeDate ) message = DateTime.Now.ToString(logFileDateFormat) + " - " + message;
				if (Profile.consoleOutputEnabled()) Console.WriteLine(message);
				if ( Profile.logToFile() ) Profile.logger.log( message + "\n" );
			}
		}

		/// <summary>
		/// Adds no timestamp and no newline, so fragments written one after another join on one
		/// line.
		/// </summary>
		public static void logBuffer( string message )
		{
			if ( Profile.logging )
			{
				if (Profile.consoleOutputEnabled()) Console.Write(message);
				if ( Profile.logToFile() ) Profile.logger.log( message );
			}
		}

		//
		// Logs to the device's collection file.
		//
		public static void logCollection(string message)
		{
			// Writes without checking collectionFile, so a collection file must already be open.
			if (Profile.consoleOutputEnabled()) Console.Write(message);
			Profile.collectionFile.Write(message);
		}

		//
		// Parses Profile and Fills out Device Hash
		//
		public static bool parse()
		{
			// Any exception, including a missing file or a missing profile element, is printed to
			// the console and turned into a false result.
			try
			{
				log("Parsing profile");

				XmlReaderSettings xmlSettings = new XmlReaderSettings();
				xmlSettings.IgnoreWhitespace = true;
				xmlSettings.IgnoreComments = true;
				XmlDocument doc;
				using (XmlReader xmlReader = XmlReader.Create(Profile.profileDirectory + Profile.profileFileName, xmlSettings))
				{
					doc = new XmlDocument();
					doc.Load(xmlReader);
				}

				XmlNodeList profileNode = doc.GetElementsByTagName("profile");
				// Uses the first profile element only; if there is none, setupProfile fails and
				// parse returns false.
				Profile.setupProfile(profileNode[0]);

				// Devices and email accounts are reset to empty tables on every parse.
				Profile.deviceHash = new Dictionary<string, Device>();
				Profile.emailAccounts = new Dictionary<string, EmailAccount>();
				Profile.defaultEmail = "";

				Profile.buildCommandScriptHash(doc.GetElementsByTagName("script"));

				log("Profile parsing complete");
				return true;

			}
			catch (System.Exception e) 
			{
				Console.WriteLine("Profile Parsing Exception: " + e.Message);
				return false;
			}
		}

		//
		// Sets up the profile
		//
		public static void setupProfile(XmlNode profileNode)
		{
			CultureInfo cultInformation = CultureInfo.CreateSpecificCulture("en-US");
			// Dates are parsed with en-US rules, so month/day order does not depend on the
			// machine's culture. interval goes through Int16.Parse, so values above 32767 throw.
			if (profileNode.Attributes.GetNamedItem("start") != null ) startTime = DateTime.Parse(profileNode.Attributes.GetNamedItem("start").Value,cultInformation);
			if (profileNode.Attributes.GetNamedItem("end") != null ) endTime = DateTime.Parse(profileNode.Attributes.GetNamedItem("end").Value,cultInformation);
			if (profileNode.Attributes.GetNamedItem("interval") != null ) interval = Int16.Parse(profileNode.Attributes.GetNamedItem("interval").Value);
			if (profileNode.Attributes.GetNamedItem("consoleoutput") != null ) consoleOutput = bool.Parse( profileNode.Attributes.GetNamedItem("consoleoutput").Value );
			if ( profileNode.Attributes.GetNamedItem("debug") != null ) debugMode = bool.Parse( profileNode.Attributes.GetNamedItem("debug").Value );
			if (profileNode.Attributes.GetNamedItem("logfile") != null ) logging = bool.Parse( profileNode.Attributes.GetNamedItem("logfile").Value );
			if ( profileNode.Attributes.GetNamedItem("failscript") != null ) failScript = profileNode.Attributes.GetNamedItem("failscript").Value;
			if (profileNode.Attributes.GetNamedItem("dateformat") != null ) logFileDateFormat = profileNode.Attributes.GetNamedItem("dateformat").Value;
		}

		private static void importExternalScripts(XmlNodeList scriptList) {
			if (scriptList.Count > 0) 
			{
				log("Importing external scripts");
				for (int i = 0; i < scriptList.Count; i++) 
				{
					Import import = new Import();
					import.buildFromXmlNode(scriptList[i]);
					import.process();
				}
			}
		}

		//
		// Builds Script Hash
		//
		public static void buildCommandScriptHash(XmlNodeList scriptList)
		{
			debug("Building command script hash");
			Profile.commandScriptHash = new Dictionary<string, CommandScript>();
			for (int i = 0; i < scriptList.Count; i++)
			{
				CommandScript c = new CommandScript();
				c.buildFromXmlNode(scriptList[i]);
				// Scripts are keyed by name, so a later script with the same name replaces an
				// earlier one.
				Profile.commandScriptHash[c.name] = c;
			}
			debug("Finished building command script hash");
		}
		public static void buildDeviceHash(XmlNodeList deviceList) {
		}

		//
		// Builds Email Hash
		//
		public static void buildEmailConfig(XmlNodeList emails) 
		{
			Profile.emailAccounts = new Dictionary<string, EmailAccount>();
			Profile.defaultEmail = "";
		}

		//
		// Time controls when the profile begins to execute
		// profile will wait until the start time
		//
		public static void waitToBegin()
		{
			// Polls every three seconds until startTime; it returns at once if startTime has
			// already passed.
			if (DateTime.Now.CompareTo(startTime) == -1)
			{
				log("Waiting to begin");
				while (DateTime.Now.CompareTo(startTime) == -1) 
				{ 
					Thread.Sleep(3000);
				}
			}
		}

		//
		// Time controls whether the profile should wait to execute
		// again after it has run.
		//
		public static void waitForInterval(DateTime start, DateTime end)
		{
			// Sleeps for whatever remains of the interval. With interval 60 and a run of 12.5 s,
			// milli is 12500 and the sleep is 47500 ms; a run longer than the interval gets no
			// sleep.
			TimeSpan span = end.Subtract(start);
			int milli = (int)(span.TotalSeconds*1000.0);

			// interval is in seconds turn it into milliseconds
			int normalInterval = (Profile.interval*1000);

			if ((normalInterval - milli) > 0)
			{
				Thread.Sleep(normalInterval - milli);
			}
		}

		public static bool checkEndTime()
		{
			// Returns false once the current time reaches endTime, which ends the runMain loop.
			if (DateTime.Now.CompareTo(endTime) >= 0)
			{
				Console.WriteLine(endTime.ToString());
				return false;
			}
			return true;
		}
				

		public static void start()
		{
			// The variable table is recreated on each start. The input and output pipes start only
			// when both stream names are non-empty.
			Profile.variables = new Dictionary<string, Variable>();
			Profile.byteParser = new ByteParser();

			Profile.varStream = new VariableStreamManager(ref Profile.variables, Profile.variableInStream, Profile.variableOutStream);
			if (!Profile.variableInStream.Equals(String.Empty) && !Profile.variableOutStream.Equals(String.Empty))
			{
				Profile.varStream.startOutputPipe();
				Profile.varStream.startInputPipe();
			}

			Profile.waitToBegin();
			// Recorded after waiting for the start time, so it marks the first real run.
			Profile.timeZero = DateTime.Now;
			Profile.runMain();

			log("Execution complete");

		}

		//
		// This runs the profile by running the startup script once
		// and then the main script on each pass.
		// 
		public static void runMain()
		{
			bool fail = false;
			bool startupDone = false;
			Profile.killed = false;
			// The startup script runs at most once, before the first main run, and its failure
			// skips main altogether. A "main" script must exist, or the lookup throws
			// KeyNotFoundException.
			while (Profile.checkEndTime() && !fail)
			{
				DateTime start = DateTime.Now.ToUniversalTime();
				Profile.log("Executing profile");
				if (!startupDone) {
					if (Profile.commandScriptHash.ContainsKey("startup")) {
						Profile.log("Executing startup script");
						bool result = Profile.commandScriptHash["startup"].run();
						if (!result) {
							fail = true;
						}
					}
					startupDone = true;
				}

				if ( !fail && !Profile.commandScriptHash["main"].run() ) fail = true;
				if ( !fail || Profile.killed )
				{
					Profile.log("Profile executed successfully");
				}
				else
				{
					Profile.log("Profile executed unsuccessfully");
				}

				// wait until the interval has passed again before
				// running the profile again
				if ( !fail ) 
				{
					DateTime end = DateTime.Now.ToUniversalTime();
					waitForInterval(start,end);
					GC.Collect(0);
				}
			}
			if (!Profile.killed) 
			{
				// failScript runs only after a failure that was not a kill, and only if that name
				// is in the script table; its own result is ignored.
				if ( fail && Profile.failScript != "" && Profile.commandScriptHash.ContainsKey(Profile.failScript))
				{
					Profile.log("Running failScript " + Profile.failScript);
					Profile.commandScriptHash[Profile.failScript].run();
				}
			}
		}

		//
		// Displays all the devices and scripts
		//
		public static void info()
		{
			Console.WriteLine("--- DEVICES ---");
			foreach (string device in Profile.deviceHash.Keys)
			{
				Console.WriteLine(Profile.deviceHash[device].name);
			}
			Console.WriteLine();
			Console.WriteLine("--- SCRIPTS ---");
			foreach ( string script in Profile.commandScriptHash.Keys )
			{
				Console.WriteLine("* " + Profile.commandScriptHash[script].name + " *");
				Profile.commandScriptHash[script].info();
			}		
		}

		//
		// Loads a Variable XML file into memory
		//
		public static void loadVariableFile( string path ) {
			// The path is relative to the profile directory. Each var element is stored under its
			// name property, replacing any variable of the same name, so start must already have
			// created the table.
			XmlReaderSettings xmlSettings = new XmlReaderSettings();
			xmlSettings.IgnoreWhitespace = true;
			xmlSettings.IgnoreComments = true;
			XmlDocument doc;
			using (XmlReader xmlReader = XmlReader.Create( Profile.profileDirectory + path, xmlSettings))
			{
				doc = new XmlDocument();
				doc.Load(xmlReader);
			}
			XmlNodeList varNodes = doc.GetElementsByTagName( "var" );
			for ( int i = 0; i < varNodes.Count; i++ ) {
				Variable v = new Variable();
				v.buildFromXmlNode( varNodes[i] );
				Profile.variables[ v.get( "name" ) ] = v;
			}
		}

		//
		// Saves Variables in Memory into an XML File
		//
		public static void saveVariableFile( string path ) {
			// Names starting with "_" are skipped, so run-time switches such as _debug are not
			// saved. Each variable property becomes an attribute, and the file is overwritten.
			Profile.createFile(Profile.profileDirectory + path);
			XmlDocument doc = new XmlDocument();
			XmlElement vars = doc.CreateElement( "variables" );

			foreach ( string name in Profile.variables.Keys ) {
				if (!name.StartsWith("_")) {
					XmlElement var = doc.CreateElement("var");
					Variable v = Profile.variables[name];
					foreach (string property in v.getProperties().Keys) {
						XmlAttribute attribute = doc.CreateAttribute(property);
						attribute.Value = v.get(property).ToString();
						var.SetAttributeNode(attribute);
					}

					vars.AppendChild(var);
				}
			}
			doc.AppendChild( vars );
			doc.Save( Profile.profileDirectory + path );
		}

		//
		// Substitutes variables until no more
		// substitutions can be made
		//
		public static string subVars(string value)
		{
			// One pass may leave a reference that came from another variable's value, for example
			// a="[b]"; later passes replace it, and recursion stops at the first pass that changes
			// nothing.
			string current = subVarsOnce(value);
			return subVarsR(value, current);
		}

		public static string subVarsR(string value, string current) {
			if (current != value) return subVarsR( current, subVarsOnce(current) );
			return value;
		}

		public static string subVarsOnce(string value) {
			foreach (string name in Profile.variables.Keys) {
				// Plain text replacement, done once for each variable in the table.
				value = value.Replace(Profile.variablePrefix + name + Profile.variablePostfix, Profile.variables[name].Value);
			}
			return value;
		}

		public static string prepare(string value)
		{
			// Variables are substituted first, so {n} codes held inside variable values are
			// converted too.
			return Profile.convertAsciiChars(Profile.subVars(value));
		}

		//
		// Substitutes Variables, Converts Ascii Chars,
		// and Parses the result as a number
		//
		public static double prepareNumber( string value )
		{
			value = Profile.prepare(value);
			double result;
			// Text that does not parse as a number gives 0.0 instead of an error.
			if ( Double.TryParse( value, out result ) == true ) return result;
			else return 0.0;
		}

		public static int prepareInt( string value ) {
			// Rounds down, so "3.7" gives 3 and "-1.2" gives -2.
			return Convert.ToInt32( System.Math.Floor( Profile.prepareNumber( value ) ) );
		}

		public static bool compare( string expression ) {
			// True only when the evaluated result prints exactly "True", as a .NET boolean does.
			if ( Profile.evalJavascript( Profile.prepare( expression ) ) == "True" ) return true;
			return false;
		}


		public static string eval( string expression ) {
			// Unlike compare, no variable substitution or {n} conversion is applied here.
			return Profile.evalJavascript( expression );
					
		}


		//
		// Replaces Operator Keywords and Evaluates the Expression
		//
		public static string evalJavascript( string expression) {
			// The order matters: XOR goes before OR, ZFRS before RS, GTE before GT and LTE before
			// LT, so "a GTE b" becomes "a >= b" and not "a >E b".
			expression = expression.Replace( "BWAND", "&" );
			expression = expression.Replace( "BWOR", "|" );
			expression = expression.Replace( "XOR", "^" );
			expression = expression.Replace( "NOT", "~" );
			expression = expression.Replace( "LS", "<<" );
			expression = expression.Replace( "ZFRS", ">>>" );
			expression = expression.Replace( "RS", ">>" );
			expression = expression.Replace( "GTE", ">=" );
			expression = expression.Replace( "GT", ">" );
			expression = expression.Replace( "LTE", "<=" );
			expression = expression.Replace( "LT", "<" );
			expression = expression.Replace( "AND", "&&" );
			expression = expression.Replace( "OR", "||" );
			// The rewritten text is evaluated with NCalc, and its result is returned as text.
			NCalc.Expression value = new NCalc.Expression( expression );
			return value.Evaluate().ToString();
		}

		//
		// Converts ASCII Characters signified by {#}
		//
		public static string convertAsciiChars(string str)
		{
			// The digits inside each {n} are parsed as Int16 and cast to a character, so "A{66}C"
			// gives "ABC". An unclosed brace runs past the end and throws, and non-digits throw
			// FormatException.
			string ret = "";

			for (int i = 0; i < str.Length; i++)
			{
				if (str[i] != '{')
				{
					ret += str[i];
				}
				else
				{
					i++;
					string s = "";
					while (str[i]!='}')
					{
						s += str[i];
						i++;
					}

					ret += Convert.ToString((char)(Int16.Parse(s)));
				}
			}
			
			return ret;
		}

		//
		// Parse a string by chars into variables
		//
		public static bool parseStringChars(string line, string variables, int chars)
		{
			// Splits fixed-width fields: the line "AB12CD" with "x,y,z" and width 2 gives x="AB",
			// y="12" and z="CD". It stops before a chunk that would run past the end, and a blank
			// name skips its chunk. Errors are logged and return false.
			try  {
				string[] vars = variables.Split(',');
				line = Profile.prepare(line);
					

				for (int i = 0;i < vars.Length && ((i+1) * chars) <= line.Length; i++)
				{
					vars[i] = vars[i].Trim();
					if (!vars[i].Equals(String.Empty)) {
						Profile.setVariable(vars[i], line.Substring(i * chars, chars));
					}
				}
				
				return true;
			}
			catch (Exception e) {
				Profile.log("ParseStringChars Error: " + e.Message);
				return false;
			}
		}



		//
		// Parse a string with delimeter and sets it to matching variables
		//
		public static bool parseStringIntoVars(string line, string delim, string variables) {
			return parseStringIntoVars(line, delim, variables, false);
		}

		public static bool parseStringIntoVars(string line, string delim, string variables, bool multi) {
			try {
				// The line "1,2,,3" with delimiter "," and names "a,b,c" gives a="1", b="2" and
				// c="". Extra tokens are ignored, and names with no token are left unchanged.
				string[] vars = variables.Split(',');
				line = Profile.prepare(line);
				string[] tokens = new string[]{Profile.prepare(delim)};
				// Multi collapses runs of the prepared delimiter into one, matched as plain text.
				if ( multi ) line = Regex.Replace(line,"(?:" + Regex.Escape(tokens[0]) + ")+",tokens[0].Replace("$", "$$"));
				string[] lineTokens = line.Split(tokens,StringSplitOptions.None);

				for (int i = 0; i < lineTokens.Length && i < vars.Length; i++)
				{
					vars[i] = vars[i].Trim();
					if (!vars[i].Equals(String.Empty)) {
						Profile.setVariable(vars[i], lineTokens[i]);
					}
				}
				
				return true;
			}
			catch (Exception e) 
			{
				Profile.log("ParseStringIntoVars Error: " + e.Message);
				return false;
			}
		}

		
		public static bool setVariable(string name, string value)
		{
			// The name gets only variable substitution, while the value is fully prepared. This
			// needs start to have created varStream.
			Profile.varStream.setVariable(Profile.subVars(name),Profile.prepare(value),true);
			return true;
		}

		public static bool setVariableType(string name, string value) {
			Profile.varStream.setVariableType(Profile.subVars(name), Profile.prepare(value));
			return true;
		}

		//
		// get's the value of a variable. Returns "" if the variable does not exist.
		//
		public static string getVariable(string name) {
			// Returns "" before start has created the table; the name is substituted first, so it
			// may itself contain references.
			if (Profile.variables != null) {
				name = Profile.subVars(name);
				if (Profile.variables.ContainsKey(name)) {
					return Profile.variables[name].Value;
				}
			}
			return "";
		}

		public static string prepFile(string fileName)
		{
			fileName = prepare(fileName);
			// relative paths are resolved against the profile directory
			if ( !fileName.StartsWith( "/") && !Regex.IsMatch( fileName, @"^[A-Za-z]:\\" ))
			{
				// For example, appDir "C:\app\" with profile "lab" turns "out.csv" into
				// "C:\app\profiles\lab\out.csv".
				return Profile.appDir + Profile.profileDirectory + fileName;
			}
			return fileName;
		}

		public static void debug(string msg)
		{
			// Debug lines go to the console only, prefixed with asterisks, and never to the log
			// file.
			if (Profile.debugging()) Console.WriteLine("*****" + msg);
		}

		public static bool logToFile() {
			return Profile.getVarValue( "_logFile", Profile.logging );
		}

		public static bool consoleOutputEnabled() {
			return Profile.getVarValue( "_consoleOutput", Profile.consoleOutput );
		}

		public static bool debugging() {
			return Profile.getVarValue("_debug", Profile.debugMode);
		}

		/// <summary>
		/// A non-empty variable overrides the default, and a missing or empty one falls back to it.
		/// A value that is not true/false throws FormatException.
		/// </summary>
		public static bool getVarValue(string name, bool defaultValue) {
			string value = Profile.getVariable(name);
			if (value != "") {
				return bool.Parse(value);
			}
			return defaultValue;
		}

	}
}
