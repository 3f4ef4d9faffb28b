/*
 * Offers a code fix for the diagnostic on a primary-constructor base-type call, such as `: Base(a,
 * b)` in a type header, that rebuilds its argument list so the opening parenthesis ends its line.
 * RegisterCodeFixesAsync resolves a diagnostic's span to the base-type node and registers one
 * action. That action runs FixAsync against the syntax root read at registration, and FixAsync
 * lets UniqueLineCodeFixerHelper rearrange the arguments before swapping the node into the tree.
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
    /// Rcgs0016PrimaryConstructorBaseTypeArgumentMustBeOnUniqueLines CodeFixProvider.
    /// </summary>
    [ExportCodeFixProvider(LanguageNames.CSharp, Name = nameof(Rcgs0016PrimaryConstructorBaseTypeArgumentMustBeOnUniqueLinesCodeFixProvider)), Shared]
    public sealed class Rcgs0016PrimaryConstructorBaseTypeArgumentMustBeOnUniqueLinesCodeFixProvider : CodeFixProvider
    {
        /// <summary>
        /// Gets the fixable diagnostic ids.
        /// </summary>
        public override ImmutableArray<string> FixableDiagnosticIds => ImmutableArray.Create(Rcgs0016PrimaryConstructorBaseTypeArgumentMustBeOnUniqueLinesAnalyzer.DiagnosticId);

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
            // A document without a syntax tree yields null here, and then no fix is offered.
            var root = await context.Document.GetSyntaxRootAsync(context.CancellationToken).ConfigureAwait(false);
            if (root is null)
            {
                return;
            }

            foreach (var diagnostic in context.Diagnostics)
            {
                // With getInnermostNodeForTie false, FindNode returns the outermost node covering
                // exactly the diagnostic's span, so the match lands on the base-type node rather
                // than a child with the same span; other node kinds are skipped.
                if (root.FindNode(diagnostic.Location.SourceSpan, getInnermostNodeForTie: false, findInsideTrivia: false) is not PrimaryConstructorBaseTypeSyntax syntaxNode)
                {
                    continue;
                }

                // The equivalence key is the same for every diagnostic of this provider, which
                // lets the batch fixer apply them together.
                context.RegisterCodeFix(
                    CodeAction.Create(
                        CodeFixResources.RCGS0001CodeFixTitle,
                        _ => FixAsync(context.Document, root, syntaxNode),
                        equivalenceKey: $"{nameof(Rcgs0016PrimaryConstructorBaseTypeArgumentMustBeOnUniqueLinesCodeFixProvider)}-Add"),
                    diagnostic);

                // Only the first diagnostic that resolves to a base-type node gets an action in
                // one call.
                break;
            }
        }

        private static Task<Document> FixAsync(Document document, SyntaxNode root, PrimaryConstructorBaseTypeSyntax node)
        {
            var endOfLine = UniqueLineCodeFixerHelper.GetEndOfLine(node, useElasticIfAvailable: true);
            // The selector yields null when the node has no argument list. The builder makes a new
            // list from the helper's arguments but keeps the original `(` with its trailing trivia
            // replaced by the end-of-line, so the first argument starts on the next line.
            var maybeNode = UniqueLineCodeFixerHelper.ConvertNodeIfAble(node, static a => a.ArgumentList?.Arguments, (a, arguments) => a.WithArgumentList(
                SyntaxFactory.ArgumentList(arguments).WithOpenParenToken(a.ArgumentList!.OpenParenToken.WithTrailingTrivia(endOfLine))));
            // When the helper returns null, the original node is put back and the document is
            // unchanged.
            var replacement = maybeNode ?? node;

            // ReplaceNode works only within the root the node was found in; nothing here awaits,
            // so a completed task is returned.
            return Task.FromResult(document.WithSyntaxRoot(root.ReplaceNode(node, replacement)));
        }
    }
}
