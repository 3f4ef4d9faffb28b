/*
 * Provides the code fix for the diagnostic on a generic type argument list, such as `<string,
 * int>` in `Dictionary<string, int>`, so that `<` ends its line. RegisterCodeFixesAsync maps a
 * diagnostic's span to the TypeArgumentListSyntax and registers one action. The action runs
 * FixAsync on the root read at registration, which gets the arguments from
 * UniqueLineCodeFixerHelper.SplitEntriesOntoOwnLines and wraps them in a new list.
 */
using System.Collections.Immutable;
using System.Composition;
using System.Threading.Tasks;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CodeActions;
using Microsoft.CodeAnalysis.CodeFixes;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Blazor.Common.Analyzers
{
    /// <summary>
    /// Rcgs0021TypeArgumentListMustBeOnUniqueLines CodeFixProvider.
    /// </summary>
    [ExportCodeFixProvider(LanguageNames.CSharp, Name = nameof(Rcgs0021TypeArgumentListMustBeOnUniqueLinesCodeFixProvider)), Shared]
    public sealed class Rcgs0021TypeArgumentListMustBeOnUniqueLinesCodeFixProvider : CodeFixProvider
    {
        /// <summary>
        /// Gets the fixable diagnostic ids.
        /// </summary>
        public override ImmutableArray<string> FixableDiagnosticIds => ImmutableArray.Create(Rcgs0021TypeArgumentListMustBeOnUniqueLinesAnalyzer.DiagnosticId);

        /// <summary>
        /// Gets the fix all provider.
        /// </summary>
        /// <returns>Fix all provider.</returns>
        public override FixAllProvider GetFixAllProvider() => WellKnownFixAllProviders.BatchFixer;

        /// <summary>
        /// Registers the fixes.
        /// </summary>
        /// <param name="context">Context.</param>
        /// <returns>Task.</returns>
        public override async Task RegisterCodeFixesAsync(CodeFixContext context)
        {
            // When the document has no syntax root, no action is registered.
            var root = await context.Document.GetSyntaxRootAsync(context.CancellationToken).ConfigureAwait(false);
            if (root is null)
            {
                return;
            }

            foreach (var diagnostic in context.Diagnostics)
            {
                // Ties resolve to the outermost node, and only a type argument list with exactly
                // this span is fixed.
                if (root.FindNode(diagnostic.Location.SourceSpan, getInnermostNodeForTie: false, findInsideTrivia: false) is not TypeArgumentListSyntax syntaxNode)
                {
                    continue;
                }

                // All actions from this provider share one equivalence key, letting the batch
                // fixer combine them.
                context.RegisterCodeFix(
                    CodeAction.Create(
                        CodeFixResources.RCGS0001CodeFixTitle,
                        _ => FixAsync(context.Document, root, syntaxNode),
                        equivalenceKey: $"{nameof(Rcgs0021TypeArgumentListMustBeOnUniqueLinesCodeFixProvider)}-Add"),
                    diagnostic);

                // Only the first matching diagnostic is given an action in each call.
                break;
            }
        }

        private static Task<Document> FixAsync(Document document, SyntaxNode root, TypeArgumentListSyntax node)
        {
            // The end-of-line is requested without an elastic form here.
            var endOfLine = UniqueLineCodeFixerHelper.GetEndOfLine(node, useElasticIfAvailable: false);
            // A null from the helper means the arguments are not rearranged.
            var maybeArguments = UniqueLineCodeFixerHelper.SplitEntriesOntoOwnLines(node, node.Arguments);
            // For `Dictionary<string, int>`, the rebuilt list keeps `<` with end-of-line trailing
            // trivia, so `string` begins the next line, and restores the original `>` token
            // instead of the factory default.
            var replacement = maybeArguments is not null ? SyntaxFactory.TypeArgumentList(maybeArguments.Value).WithLessThanToken(node.LessThanToken.WithTrailingTrivia(endOfLine)).WithGreaterThanToken(node.GreaterThanToken) : node;

            // A node replaced by itself yields an unchanged document; otherwise the new list takes
            // the old one's place in this root.
            return Task.FromResult(document.WithSyntaxRoot(root.ReplaceNode(node, replacement)));
        }
    }
}
