/*
 * Declares the command-line options that CommandLineParser fills into one object for the run.
 * Source and target are required, and every other option has a default. Flags and swv are plain
 * integers that Run casts to the document-state and SolidWorks-version enums, so any integer
 * parses even if it matches no enum member.
 */
using CommandLine;
using System;
using Xarial.XCad.Documents.Enums;
using Xarial.XCad.SolidWorks.Enums;

namespace model_reader
{
    internal class Options
    {
        [Option('s', "source", Required = true, HelpText = "Input file path")]
        public string Source { get; set; }

        [Option('t', "target", Required = true, HelpText = "Output file path")]
        public string Target { get; set; }

        /// <summary>
        /// Run passes this name to ShowConfiguration2. If the switch fails, only a warning is
        /// printed and the run carries on.
        /// </summary>
        [Option('c', "configuration", Required = false, HelpText = "SolidWorks configuration name", Default = "Default")]
        public string Configuration { get; set; }

        [Option('p', "pipeName", Required = false, HelpText = "Named pipe name for IPC", Default = "solrodor-cad")]
        public string PipeName { get; set; }

        [Option('l', "logFilePath", Required = false, HelpText = "File path to redirect SolidWorks stdout", Default = "log.txt")]
        public string LogFilePath { get; set; }

        [Option('h', "hidden", Required = false, HelpText = "Hide Solidworks window", Default = "true")]
        public string Hidden { get; set; }

        [Option("tree", Required = false, HelpText = "Dump Model Tree Data", Default = "false")]
        public string Tree { get; set; }

        [Option('f', "flags", Required = false, HelpText = "Document Open Flags", Default = DocumentState_e.Silent | DocumentState_e.ReadOnly)]
        public int flags { get; set; }

        [Option("swv", Required = false, HelpText = "Solidworks version, 30=2022", Default = (int)SwVersion_e.Sw2024)]
        public int swv { get; set; }
    }
}
