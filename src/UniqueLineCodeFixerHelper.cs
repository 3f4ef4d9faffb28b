#nullable enable

namespace Blazor.Common.Analyzers
{
    using System;
    using System.Linq;
    using Microsoft.CodeAnalysis;
    using Microsoft.CodeAnalysis.CSharp;
    using Microsoft.CodeAnalysis.Text;

    /// <summary>
    /// The logic that the unique line rules share: the check that a wrapped list has every entry on
    /// a line of its own, and the layout that their code fixes give.
    /// </summary>
    internal static class UniqueLineCodeFixerHelper
    {
        /// <summary>
        /// One level of indentation, added to the indentation of the line on which the node starts.
        /// </summary>
        private const string IndentationStep = "    ";

        /// <summary>
        /// Gets the line break that the node's file already uses.
        /// </summary>
        /// <param name="node">A node of the file.</param>
        /// <param name="useElasticIfAvailable">Whether the formatter may still adjust the line break.</param>
        /// <returns>The file's first line break, or "\n" where the file has none.</returns>
        public static SyntaxTrivia GetEndOfLine(this SyntaxNode node, bool useElasticIfAvailable)
        {
            var text = node.SyntaxTree.GetText();
            var firstLine = text.Lines[0];
            var endOfLine = text.Lines.Count > 1 ? text.ToString(TextSpan.FromBounds(firstLine.End, firstLine.EndIncludingLineBreak)) : "\n";

            return useElasticIfAvailable ? SyntaxFactory.ElasticEndOfLine(endOfLine) : SyntaxFactory.EndOfLine(endOfLine);
        }

        /// <summary>
        /// Puts each entry of a wrapped list on a line of its own.
        /// </summary>
        /// <typeparam name="T">The type of the entries.</typeparam>
        /// <param name="node">The node that owns the list; the entries are indented one level deeper than the line on which it starts.</param>
        /// <param name="entries">The entries of the list.</param>
        /// <returns>
        /// The same entries and separators, each separator followed by a line break and each entry
        /// starting its own line; null when the list is not wrapped or already on unique lines.
        /// </returns>
        public static SeparatedSyntaxList<T>? SplitEntriesOntoOwnLines<T>(SyntaxNode node, SeparatedSyntaxList<T> entries)
            where T : SyntaxNode
        {
            if (entries.Count == 0)
            {
                return null;
            }

            // The list is wrapped when an entry starts on a later line than the open token, and on
            // unique lines when each entry starts on a later line than the token or entry before it.
            var lines = node.SyntaxTree.GetText().Lines;
            var openTokenLine = lines.GetLineFromPosition(entries[0].Parent!.SpanStart).LineNumber;
            var previousLine = openTokenLine;
            var onUniqueLines = true;

            foreach (var entry in entries)
            {
                var line = lines.GetLineFromPosition(entry.SpanStart).LineNumber;
                onUniqueLines &= line > previousLine;
                previousLine = line;
            }

            if (previousLine == openTokenLine || onUniqueLines)
            {
                return null;
            }

            var nodeLine = lines.GetLineFromPosition(node.SpanStart).ToString();
            var indentation = SyntaxFactory.Whitespace(nodeLine.Substring(0, nodeLine.Length - nodeLine.TrimStart().Length) + IndentationStep);
            var endOfLine = node.GetEndOfLine(false);

            // Comments around the entries stay; only the white space between them is laid anew.
            return SyntaxFactory.SeparatedList(
                entries.Select(entry =>
                {
                    var leading = TrimEnd(entry.GetLeadingTrivia(), endOfLine);
                    return entry
                        .WithLeadingTrivia((leading.Count == 0 ? leading : EndLine(leading, endOfLine)).Add(indentation))
                        .WithTrailingTrivia(TrimEnd(entry.GetTrailingTrivia(), endOfLine));
                }),
                entries.GetSeparators().Select(separator => separator.WithTrailingTrivia(EndLine(TrimEnd(separator.TrailingTrivia, endOfLine), endOfLine))));
        }

        /// <summary>
        /// Converts the node when its list must be put on unique lines.
        /// </summary>
        /// <typeparam name="T">The type of the node.</typeparam>
        /// <typeparam name="TEntry">The type of the list's entries.</typeparam>
        /// <param name="node">The node that owns the list.</param>
        /// <param name="selector">Gives the node's list, or null where the node has none.</param>
        /// <param name="factory">Gives the node with the entries put on unique lines.</param>
        /// <returns>The converted node, or null when there is no list or nothing to change.</returns>
        public static T? ConvertNodeIfAble<T, TEntry>(this T node, Func<T, SeparatedSyntaxList<TEntry>?> selector, Func<T, SeparatedSyntaxList<TEntry>, T> factory)
            where T : SyntaxNode
            where TEntry : SyntaxNode
        {
            var entries = selector(node);
            var splitEntries = entries is null ? null : SplitEntriesOntoOwnLines(node, entries.Value);

            return splitEntries is null ? null : factory(node, splitEntries.Value);
        }

        /// <summary>
        /// Drops the white space and line breaks at the end of the trivia, keeping the line break
        /// that ends a single line comment.
        /// </summary>
        private static SyntaxTriviaList TrimEnd(SyntaxTriviaList trivia, SyntaxTrivia endOfLine)
        {
            var count = trivia.Count;

            while (count > 0 && (trivia[count - 1].IsKind(SyntaxKind.WhitespaceTrivia) || trivia[count - 1].IsKind(SyntaxKind.EndOfLineTrivia)))
            {
                count--;
            }

            var trimmed = SyntaxFactory.TriviaList(trivia.Take(count));

            return count > 0 && trivia[count - 1].IsKind(SyntaxKind.SingleLineCommentTrivia) ? trimmed.Add(endOfLine) : trimmed;
        }

        /// <summary>
        /// Ends the trivia with a line break.
        /// </summary>
        private static SyntaxTriviaList EndLine(SyntaxTriviaList trivia, SyntaxTrivia endOfLine)
        {
            return trivia.Count > 0 && trivia.Last().IsKind(SyntaxKind.EndOfLineTrivia) ? trivia : trivia.Add(endOfLine);
        }
    }
}
