/*
 * One node of the nested component tree written to JSON. Children nests the same type, while
 * Parent holds the parent's path as text rather than a reference, so serializing never loops.
 * Dictionaries left null appear as null in the output.
 */
using System;
using System.Collections.Generic;

namespace model_reader
{
    public class TreeItem
    {
        public string Name { get; set; }
        public List<TreeItem> Children { get; set; }
        public string Path { get; set; }
        public string Parent { get; set; }
        public Dictionary<string, Dictionary<string, string>> Properties { get; set; }
        public Dictionary<string, double> Equations { get; set; }
        public Dictionary<string, double> Mass { get; set; }
        public Dictionary<string, double> Box { get; set; }
        public Dictionary<string, string> Material { get; set; }
        public Dictionary<string, string> States { get; set; }
        public Dictionary<string, string> LaserParts { get; set; }
        public bool IsSuppressed { get; set; }

        public String activeConfiguration { get; set; }
    }
}
