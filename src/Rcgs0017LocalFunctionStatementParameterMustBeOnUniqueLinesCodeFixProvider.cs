/*
 * Supplies the code fix for the diagnostic on a local function's parameter list, rewriting a
 * header like `int Add(int a, int b)` so the `(` ends its line. RegisterCodeFixesAsync maps a
 * diagnostic to its local function statement and registers one action. That action calls FixAsync
 * with the root read at registration, and FixAsync lets UniqueLineCodeFixerHelper reshape the
 * parameters before replacing the statement in that root.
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
    /// Rcgs0017LocalFunctionStatementParameterMustBeOnUniqueLines CodeFixProvider.
    /// </summary>
    [ExportCodeFixProvider(LanguageNames.CSharp, Name = nameof(Rcgs0017LocalFunctionStatementParameterMustBeOnUniqueLinesCodeFixProvider)), Shared]
    public sealed class Rcgs0017LocalFunctionStatementParameterMustBeOnUniqueLinesCodeFixProvider : CodeFixProvider
    {
        /// <summary>
        /// Gets the fixable diagnostic ids.
        /// </summary>
        public override ImmutableArray<string> FixableDiagnosticIds => ImmutableArray.Create(Rcgs0017LocalFunctionStatementParameterMustBeOnUniqueLinesAnalyzer.DiagnosticId);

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
            // No syntax root, as for a document without a tree, means no action is registered.
            var root = await context.Document.GetSyntaxRootAsync(context.CancellationToken).ConfigureAwait(false);
            if (root is null)
            {
                return;
            }

            foreach (var diagnostic in context.Diagnostics)
            {
                // The outermost node with the diagnostic's exact span is taken; only a local
                // function statement continues, so a diagnostic on any other kind is passed over.
                if (root.FindNode(diagnostic.Location.SourceSpan, getInnermostNodeForTie: false, findInsideTrivia: false) is not LocalFunctionStatementSyntax syntaxNode)
                {
                    continue;
                }

                // The action captures this root and node, so the fix edits the tree as it was when
                // registered.
                context.RegisterCodeFix(
                    CodeAction.Create(
                        CodeFixResources.RCGS0001CodeFixTitle,
                        _ => FixAsync(context.Document, root, syntaxNode),
                        equivalenceKey: $"{nameof(Rcgs0017LocalFunctionStatementParameterMustBeOnUniqueLinesCodeFixProvider)}-Add"),
                    diagnostic);

                // At most one action is registered per call, for the first matching diagnostic.
                break;
            }
        }

        private static Task<Document> FixAsync(Document document, SyntaxNode root, LocalFunctionStatementSyntax node)
        {
            var endOfLine = UniqueLineCodeFixerHelper.GetEndOfLine(node, useElasticIfAvailable: true);
            // The selector returns null when there is no parameter list. Otherwise the builder
            // rebuilds the list from the helper's parameters and reuses the original `(` with the
            // end-of-line as its trailing trivia, pushing the first parameter down a line.
            var maybeNode = UniqueLineCodeFixerHelper.ConvertNodeIfAble(node, static a => a.ParameterList?.Parameters, (a, parameters) => a.WithParameterList(
                SyntaxFactory.ParameterList(parameters).WithOpenParenToken(a.ParameterList!.OpenParenToken.WithTrailingTrivia(endOfLine))));
            // A null result keeps the original statement, so the replacement below changes
            // nothing.
            var replacement = maybeNode ?? node;

            // The edit is synchronous; a completed task wraps the new document.
            return Task.FromResult(document.WithSyntaxRoot(root.ReplaceNode(node, replacement)));
        }
    }
}
