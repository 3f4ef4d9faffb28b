/*
 * Provides the code fix for the diagnostic on a user-defined operator's parameters, reshaping a
 * declaration like `operator +(Money a, Money b)` so its `(` ends the line. RegisterCodeFixesAsync
 * finds the operator declaration at a diagnostic's span and registers a single action. That action
 * runs FixAsync on the root captured then, which asks UniqueLineCodeFixerHelper for the reworked
 * parameters and replaces the declaration.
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
    /// Rcgs0018OperatorDeclarationParameterMustBeOnUniqueLines CodeFixProvider.
    /// </summary>
    [ExportCodeFixProvider(LanguageNames.CSharp, Name = nameof(Rcgs0018OperatorDeclarationParameterMustBeOnUniqueLinesCodeFixProvider)), Shared]
    public sealed class Rcgs0018OperatorDeclarationParameterMustBeOnUniqueLinesCodeFixProvider : CodeFixProvider
    {
        /// <summary>
        /// Gets the fixable diagnostic ids.
        /// </summary>
        public override ImmutableArray<string> FixableDiagnosticIds => ImmutableArray.Create(Rcgs0018OperatorDeclarationParameterMustBeOnUniqueLinesAnalyzer.DiagnosticId);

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
            // If the document has no syntax root, the method returns without offering a fix.
            var root = await context.Document.GetSyntaxRootAsync(context.CancellationToken).ConfigureAwait(false);
            if (root is null)
            {
                return;
            }

            foreach (var diagnostic in context.Diagnostics)
            {
                // FindNode is asked for the outermost node spanning exactly the diagnostic; unless
                // that is an operator declaration, the diagnostic is ignored.
                if (root.FindNode(diagnostic.Location.SourceSpan, getInnermostNodeForTie: false, findInsideTrivia: false) is not OperatorDeclarationSyntax syntaxNode)
                {
                    continue;
                }

                // Every action from this provider shares one equivalence key, which the batch
                // fixer uses to group them.
                context.RegisterCodeFix(
                    CodeAction.Create(
                        CodeFixResources.RCGS0001CodeFixTitle,
                        _ => FixAsync(context.Document, root, syntaxNode),
                        equivalenceKey: $"{nameof(Rcgs0018OperatorDeclarationParameterMustBeOnUniqueLinesCodeFixProvider)}-Add"),
                    diagnostic);

                // Later diagnostics in the same context get no action once one is registered.
                break;
            }
        }

        private static Task<Document> FixAsync(Document document, SyntaxNode root, OperatorDeclarationSyntax node)
        {
            var endOfLine = UniqueLineCodeFixerHelper.GetEndOfLine(node, useElasticIfAvailable: true);
            // A missing parameter list makes the selector yield null. The builder creates a new
            // parameter list from the helper's result and keeps the declaration's own `(`, with
            // its trailing trivia set to the end-of-line so the first parameter starts on the
            // following line.
            var maybeNode = UniqueLineCodeFixerHelper.ConvertNodeIfAble(node, static a => a.ParameterList?.Parameters, (a, parameters) => a.WithParameterList(
                SyntaxFactory.ParameterList(parameters).WithOpenParenToken(a.ParameterList!.OpenParenToken.WithTrailingTrivia(endOfLine))));
            // If the helper produced nothing, the declaration stays as it was.
            var replacement = maybeNode ?? node;

            // The node must belong to this root for ReplaceNode to find it; the work is
            // synchronous, hence Task.FromResult.
            return Task.FromResult(document.WithSyntaxRoot(root.ReplaceNode(node, replacement)));
        }
    }
}
