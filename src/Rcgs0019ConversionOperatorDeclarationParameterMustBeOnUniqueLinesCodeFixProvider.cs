/*
 * Handles the code fix for the diagnostic on a conversion operator's parameter list, as in
 * `implicit operator Money(decimal value)`, moving the text after its `(` onto a new line.
 * RegisterCodeFixesAsync locates the conversion operator declaration at a diagnostic's span and
 * registers one action for it. The action invokes FixAsync with the root read during registration,
 * which delegates the parameter rearrangement to UniqueLineCodeFixerHelper and swaps in the
 * result.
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
    /// Rcgs0019ConversionOperatorDeclarationParameterMustBeOnUniqueLines CodeFixProvider.
    /// </summary>
    [ExportCodeFixProvider(LanguageNames.CSharp, Name = nameof(Rcgs0019ConversionOperatorDeclarationParameterMustBeOnUniqueLinesCodeFixProvider)), Shared]
    public sealed class Rcgs0019ConversionOperatorDeclarationParameterMustBeOnUniqueLinesCodeFixProvider : CodeFixProvider
    {
        /// <summary>
        /// Gets the fixable diagnostic ids.
        /// </summary>
        public override ImmutableArray<string> FixableDiagnosticIds => ImmutableArray.Create(Rcgs0019ConversionOperatorDeclarationParameterMustBeOnUniqueLinesAnalyzer.DiagnosticId);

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
            // Without a syntax root there is nothing to search, so no fix is registered.
            var root = await context.Document.GetSyntaxRootAsync(context.CancellationToken).ConfigureAwait(false);
            if (root is null)
            {
                return;
            }

            foreach (var diagnostic in context.Diagnostics)
            {
                // Because ties go to the outermost node, a span covering the whole declaration
                // resolves to the declaration, not an inner node with the same span; other kinds
                // are skipped.
                if (root.FindNode(diagnostic.Location.SourceSpan, getInnermostNodeForTie: false, findInsideTrivia: false) is not ConversionOperatorDeclarationSyntax syntaxNode)
                {
                    continue;
                }

                // The lambda captures the root read above, so the fix applies to that snapshot of
                // the tree.
                context.RegisterCodeFix(
                    CodeAction.Create(
                        CodeFixResources.RCGS0001CodeFixTitle,
                        _ => FixAsync(context.Document, root, syntaxNode),
                        equivalenceKey: $"{nameof(Rcgs0019ConversionOperatorDeclarationParameterMustBeOnUniqueLinesCodeFixProvider)}-Add"),
                    diagnostic);

                // Only one action per call is registered, for the first diagnostic that matches.
                break;
            }
        }

        private static Task<Document> FixAsync(Document document, SyntaxNode root, ConversionOperatorDeclarationSyntax node)
        {
            var endOfLine = UniqueLineCodeFixerHelper.GetEndOfLine(node, useElasticIfAvailable: true);
            // With no parameter list the selector returns null. The builder rebuilds the list from
            // the helper's parameters and carries over the original `(`, whose trailing trivia
            // becomes the end-of-line, so the parameters begin on a new line.
            var maybeNode = UniqueLineCodeFixerHelper.ConvertNodeIfAble(node, static a => a.ParameterList?.Parameters, (a, parameters) => a.WithParameterList(
                SyntaxFactory.ParameterList(parameters).WithOpenParenToken(a.ParameterList!.OpenParenToken.WithTrailingTrivia(endOfLine))));
            // A null from the helper falls back to the unchanged declaration.
            var replacement = maybeNode ?? node;

            // Nothing is awaited; the rewritten document is returned as an already-completed task.
            return Task.FromResult(document.WithSyntaxRoot(root.ReplaceNode(node, replacement)));
        }
    }
}
