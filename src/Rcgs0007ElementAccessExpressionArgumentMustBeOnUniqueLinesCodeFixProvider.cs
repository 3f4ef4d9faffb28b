#nullable enable

namespace Blazor.Common.Analyzers
{
    using System.Composition;
    using System.Threading.Tasks;
    using Microsoft.CodeAnalysis;
    using Microsoft.CodeAnalysis.CodeActions;
    using Microsoft.CodeAnalysis.CodeFixes;
    using Microsoft.CodeAnalysis.CSharp;
    using Microsoft.CodeAnalysis.CSharp.Syntax;

    /// <summary>
    /// Implements a code fix for <see cref="Rcgs0007ElementAccessExpressionArgumentMustBeOnUniqueLinesAnalyzer.DiagnosticId" />.
    /// </summary>
    [ExportCodeFixProvider(LanguageNames.CSharp, Name = nameof(Rcgs0007ElementAccessExpressionArgumentMustBeOnUniqueLinesCodeFixProvider)), Shared]
    public sealed class Rcgs0007ElementAccessExpressionArgumentMustBeOnUniqueLinesCodeFixProvider : CodeFixProvider
    {
        /// <summary>
        /// Gets a value indicating which diagnostics this code fix addresses.
        /// </summary>
        public override System.Collections.Immutable.ImmutableArray<string> FixableDiagnosticIds => System.Collections.Immutable.ImmutableArray.Create(Rcgs0007ElementAccessExpressionArgumentMustBeOnUniqueLinesAnalyzer.DiagnosticId);

        /// <summary>
        /// Gets the provider used to fix all occurrences.
        /// </summary>
        /// <returns>
        /// The <see cref="FixAllProvider" />.
        /// </returns>
        public override FixAllProvider? GetFixAllProvider()
        {
            // See https://github.com/dotnet/roslyn/blob/master/docs/analyzers/FixAllProvider.md for more information on Fix All Providers
            return WellKnownFixAllProviders.BatchFixer;
        }

        /// <inheritdoc/>
        public override async Task RegisterCodeFixesAsync(CodeFixContext context)
        {
            // When the document has no syntax tree there is no root, so no fix is registered.
            var root = await context.Document.GetSyntaxRootAsync(context.CancellationToken).ConfigureAwait(false);

            if (root is null)
            {
                return;
            }

            // Stops after the first diagnostic that resolves to an element access; the others in
            // this context get no action.
            foreach (var diagnostic in context.Diagnostics)
            {
                // The located node can be wider than the diagnostic span, so only an indexer
                // access itself is accepted.
                var node = root.FindNode(diagnostic.Location.SourceSpan, getInnermostNodeForTie: true);

                if (node is ElementAccessExpressionSyntax potentialSyntaxNode)
                {
                    // Register a code action that will invoke the fix.
                    context.RegisterCodeFix(
                        CodeAction.Create(
                            CodeFixResources.RCGS0001CodeFixTitle,
                            _ => FixAsync(context.Document, root, potentialSyntaxNode),
                            nameof(Rcgs0007ElementAccessExpressionArgumentMustBeOnUniqueLinesCodeFixProvider) + "-Add"),
                        diagnostic);

                    // A single action is enough here; Fix All covers the other occurrences through
                    // the batch fixer.
                    break;
                }
            }
        }

        /// <summary>
        /// An indexer access always has a bracketed argument list, so its open bracket is read
        /// without a null check. A null result from the helper leaves the node as it was.
        /// </summary>
        private static Task<Document> FixAsync(Document document, SyntaxNode root, ElementAccessExpressionSyntax node)
        {
            // Get the end of line.
            var endOfLineTrivia = UniqueLineCodeFixerHelper.GetEndOfLine(node, true);

            // Put each argument on its own line.
            var newNode = UniqueLineCodeFixerHelper.ConvertNodeIfAble(
                              node,
                              a => a.ArgumentList?.Arguments,
                              (a, arguments) => a.WithArgumentList(SyntaxFactory.BracketedArgumentList(arguments).WithOpenBracketToken(a.ArgumentList.OpenBracketToken.WithTrailingTrivia(endOfLineTrivia)))) ?? node;

            // Return the document with replaced node.
            return Task.FromResult(document.WithSyntaxRoot(root.ReplaceNode(node, newNode)));
        }
    }
}
