// Stand-in for Yarn Spinner for Unity (Yarn.Unity): YarnProject (.yarn text parsed into nodes) and
// Dialogue (the current node, header values).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Yarn.Unity
{
    public class YarnProject : ScriptableObject
    {
        internal readonly Dictionary<string, YarnNode> nodes = new Dictionary<string, YarnNode>();

        // Paths are relative to the data path (StandIn.Host.DataPath).
        public static YarnProject FromFiles(params string[] relativePaths) =>
            FromText(relativePaths.Select(p => File.ReadAllText(Path.Combine(StandIn.Host.DataPath, p))).ToArray());

        public static YarnProject FromText(params string[] sources)
        {
            var project = CreateInstance<YarnProject>();
            foreach (var source in sources) project.Parse(source.Replace("\r", "").Split('\n'));
            return project;
        }

        void Parse(string[] rows)
        {
            for (int i = 0; i < rows.Length; i++)
            {
                var headers = new Dictionary<string, string>();
                for (; i < rows.Length && rows[i].Trim() != "---"; i++)
                {
                    var m = Regex.Match(rows[i], @"^\s*(\w+)\s*:(.*)$");
                    if (m.Success) headers[m.Groups[1].Value] = m.Groups[2].Value.Trim();
                }
                var body = new List<(int indent, string text)>();
                for (i++; i < rows.Length && rows[i].Trim() != "==="; i++)
                {
                    var row = rows[i].Replace("\t", "    ");
                    if (row.Trim().Length > 0 && !row.Trim().StartsWith("//"))
                        body.Add((row.Length - row.TrimStart().Length, row.Trim()));
                }
                int at = 0;
                if (headers.TryGetValue("title", out var title))
                    nodes[title] = new YarnNode { Headers = headers, Body = ParseBlock(body, ref at, -1) };
            }
        }

        // The rows indented deeper than parent; consecutive "->" rows at one indent make one group.
        static List<YarnStatement> ParseBlock(List<(int indent, string text)> rows, ref int i, int parent)
        {
            var block = new List<YarnStatement>();
            while (i < rows.Count && rows[i].indent > parent)
            {
                var (indent, text) = rows[i++];
                if (text.StartsWith("->"))
                {
                    var group = new List<(string, List<YarnStatement>)>();
                    for (i--; i < rows.Count && rows[i].indent == indent && rows[i].text.StartsWith("->");)
                        group.Add((Strip(rows[i++].text.Substring(2)), ParseBlock(rows, ref i, indent)));
                    block.Add(new YarnStatement { Options = group });
                }
                else if (text.StartsWith("<<") && text.EndsWith(">>"))
                {
                    var words = Regex.Matches(text.Substring(2, text.Length - 4), "\"[^\"]*\"|\\S+");
                    block.Add(new YarnStatement { Command = words.Select(w => w.Value.Trim('"')).ToArray() });
                }
                else
                {
                    block.Add(new YarnStatement { Line = Strip(text) });
                }
            }
            return block;
        }

        // Drops a trailing <<condition>> and #hashtags.
        static string Strip(string text) => Regex.Replace(text, @"(<<|(?<=\s)#).*$", "").Trim();
    }

    internal sealed class YarnNode
    {
        public Dictionary<string, string> Headers;
        public List<YarnStatement> Body;
    }

    // One of: a line, a command (name, then arguments), an option group.
    internal sealed class YarnStatement
    {
        public string Line;
        public string[] Command;
        public List<(string text, List<YarnStatement> body)> Options;
    }

    public class Dialogue
    {
        readonly DialogueRunner runner;
        internal Dialogue(DialogueRunner runner) { this.runner = runner; }

        // The node being run; null when no dialogue runs.
        public string CurrentNode { get; internal set; }
        public bool NodeExists(string nodeName) => Node(nodeName) != null;

        // The text after "header:" in the node's headers; null when the node or the header is missing.
        public string GetHeaderValue(string nodeName, string headerName) =>
            Node(nodeName) is YarnNode n && n.Headers.TryGetValue(headerName, out var value) ? value : null;

        internal YarnNode Node(string name) =>
            runner.yarnProject != null && name != null && runner.yarnProject.nodes.TryGetValue(name, out var n) ? n : null;
    }
}
