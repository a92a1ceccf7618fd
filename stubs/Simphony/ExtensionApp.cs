// Stand-in for the extension-application part of Oracle MICROS Simphony's SDK, which no registry
// serves: employee prompts, text content and the log. Written from the extension's callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Micros.Ops;
using Micros.Ops.Extensibility;
using Micros.PosCore.Extensibility.DataStore;
using Micros.PosCore.Extensibility.DataStore.DbRecords;

namespace Micros.Simphony.ExtensionApp
{
    public class EntryParameters
    {
        public string Prompt { get; set; }
        public string Title { get; set; }
    }

    public class EmployeePromptParameters
    {
        public EntryParameters EntryParameters { get; } = new EntryParameters();
        public bool Canceled { get; set; }
        public Employee Employee { get; set; }
    }

    public static class EmployeeUtilities
    {
        /// <summary>
        /// Asks for an employee ID: an empty or 0 answer cancels; an unknown ID leaves Employee null.
        /// </summary>
        public static void PromptForEmployee(OpsContext context, DataStore dataStore, EmployeePromptParameters parameters)
        {
            string answer = context.Read(parameters.EntryParameters.Title + ": " + parameters.EntryParameters.Prompt);
            parameters.Canceled = answer is "" or "0";
            parameters.Employee = long.TryParse(answer, out long id) ? dataStore.ReadOperatorByID(id) : null;
        }
    }
}

namespace Micros.Simphony.ExtensionApp.Content
{
    /// <summary>
    /// Text content: &lt;name&gt;.txt beside the loaded extension, one KEY=text a line, kept until Clear().
    /// </summary>
    public class ApplicationContent
    {
        private readonly string _folder;
        private readonly Dictionary<string, Dictionary<string, string>> _texts = new Dictionary<string, Dictionary<string, string>>();

        public ApplicationContent(OpsExtensibilityApplication environment)
        {
            _folder = Path.GetDirectoryName(environment.GetType().Assembly.Location);
        }

        /// <summary>
        /// The stand-in has one language.
        /// </summary>
        public LanguageCollection CreateLanguageCollection(string name, string language)
        {
            return new LanguageCollection(this, name);
        }

        public void Clear()
        {
            _texts.Clear();
        }

        internal Dictionary<string, string> Texts(string name)
        {
            if (!_texts.TryGetValue(name, out var texts))
            {
                texts = File.ReadLines(Path.Combine(_folder, name + ".txt")).Select(line => line.Split('=', 2)).Where(pair => pair.Length == 2).ToDictionary(pair => pair[0], pair => pair[1]);
                _texts[name] = texts;
            }
            return texts;
        }
    }

    public class LanguageCollection
    {
        private readonly ApplicationContent _content;
        private readonly string _name;

        internal LanguageCollection(ApplicationContent content, string name)
        {
            _content = content;
            _name = name;
        }

        public LanguageCollection S => this;

        /// <returns>the text with {0}, {1} filled; the key itself when the content lacks it</returns>
        public string Get(string key, params object[] args)
        {
            return _content.Texts(_name).TryGetValue(key, out var text) ? string.Format(text, args) : key;
        }
    }
}

namespace Micros.Simphony.Extensions
{
    public enum ELogLevel
    {
        Error
    }

    /// <summary>
    /// Writes to standard error.
    /// </summary>
    public static class Logger
    {
        public static void Log(ELogLevel level, string message)
        {
            Console.Error.WriteLine("{0}: {1}", level, message);
        }
    }
}
