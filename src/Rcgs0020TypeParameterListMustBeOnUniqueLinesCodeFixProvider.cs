/*
 * Supplies the code fix for the diagnostic on a generic type parameter list, rewriting `<TKey,
 * TValue>` so `<` ends its line. RegisterCodeFixesAsync resolves a diagnostic to the
 * TypeParameterListSyntax itself and registers a single action. That action calls FixAsync on the
 * root read at registration; FixAsync gets the reworked entries from
 * UniqueLineCodeFixerHelper.SplitEntriesOntoOwnLines and builds a new list around them.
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
    /// Rcgs0020TypeParameterListMustBeOnUniqueLines CodeFixProvider.
    /// </summary>
    [ExportCodeFixProvider(LanguageNames.CSharp, Name = nameof(Rcgs0020TypeParameterListMustBeOnUniqueLinesCodeFixProvider)), Shared]
    public sealed class Rcgs0020TypeParameterListMustBeOnUniqueLinesCodeFixProvider : CodeFixProvider
    {
        /// <summary>
        /// Gets the fixable diagnostic ids.
        /// </summary>
        public override ImmutableArray<string> FixableDiagnosticIds => ImmutableArray.Create(Rcgs0020TypeParameterListMustBeOnUniqueLinesAnalyzer.DiagnosticId);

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
            // A null root means the document has no syntax tree and no fix is offered.
            var root = await context.Document.GetSyntaxRootAsync(context.CancellationToken).ConfigureAwait(false);
            if (root is null)
            {
                return;
            }

            foreach (var diagnostic in context.Diagnostics)
            {
                // The outermost node with this exact span must be a type parameter list; any other
                // node kind is skipped.
                if (root.FindNode(diagnostic.Location.SourceSpan, getInnermostNodeForTie: false, findInsideTrivia: false) is not TypeParameterListSyntax syntaxNode)
                {
                    continue;
                }

                context.RegisterCodeFix(
                    CodeAction.Create(
                        CodeFixResources.RCGS0001CodeFixTitle,
                        _ => FixAsync(context.Document, root, syntaxNode),
                        equivalenceKey: $"{nameof(Rcgs0020TypeParameterListMustBeOnUniqueLinesCodeFixProvider)}-Add"),
                    diagnostic);

                // Once one action is registered, the remaining diagnostics in this context are
                // left alone.
                break;
            }
        }

        private static Task<Document> FixAsync(Document document, SyntaxNode root, TypeParameterListSyntax node)
        {
            // Unlike the parameter-list fixes, this one asks the helper for a non-elastic
            // end-of-line.
            var endOfLine = UniqueLineCodeFixerHelper.GetEndOfLine(node, useElasticIfAvailable: false);
            // The helper returns a nullable list; null leaves the original list in place below.
            var maybeParameters = UniqueLineCodeFixerHelper.SplitEntriesOntoOwnLines(node, node.Parameters);
            // For `Map<TKey, TValue>`, `<` is kept with the end-of-line as its trailing trivia, so
            // TKey starts the next line, and the original `>` token is put back over the one the
            // factory creates, keeping its trivia.
            var replacement = maybeParameters is not null ? SyntaxFactory.TypeParameterList(maybeParameters.Value).WithLessThanToken(node.LessThanToken.WithTrailingTrivia(endOfLine)).WithGreaterThanToken(node.GreaterThanToken) : node;

            // If the list was not rebuilt, replacing the node with itself leaves the document as
            // it was.
            return Task.FromResult(document.WithSyntaxRoot(root.ReplaceNode(node, replacement)));
        }
    }
}
