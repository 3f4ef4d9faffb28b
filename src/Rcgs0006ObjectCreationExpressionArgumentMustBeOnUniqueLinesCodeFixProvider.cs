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
    /// Implements a code fix for <see cref="Rcgs0006ObjectCreationExpressionArgumentMustBeOnUniqueLinesAnalyzer.DiagnosticId" />.
    /// </summary>
    [ExportCodeFixProvider(LanguageNames.CSharp, Name = nameof(Rcgs0006ObjectCreationExpressionArgumentMustBeOnUniqueLinesCodeFixProvider)), Shared]
    public sealed class Rcgs0006ObjectCreationExpressionArgumentMustBeOnUniqueLinesCodeFixProvider : CodeFixProvider
    {
        /// <summary>
        /// Gets a value indicating which diagnostics this code fix addresses.
        /// </summary>
        public override System.Collections.Immutable.ImmutableArray<string> FixableDiagnosticIds => System.Collections.Immutable.ImmutableArray.Create(Rcgs0006ObjectCreationExpressionArgumentMustBeOnUniqueLinesAnalyzer.DiagnosticId);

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
            // The syntax root can be null only for documents without a syntax tree; with nothing
            // to rewrite, no fix is offered.
            var root = await context.Document.GetSyntaxRootAsync(context.CancellationToken).ConfigureAwait(false);

            if (root is null)
            {
                return;
            }

            // Only the first diagnostic that lands on an object creation gets a fix; the break
            // below stops the loop after one registration.
            foreach (var diagnostic in context.Diagnostics)
            {
                // FindNode returns the node whose span covers the diagnostic span, which may be a
                // parent or a different kind of node, hence the type test below. Of nodes with the
                // same span it takes the innermost, so an object creation that is a whole argument
                // is found rather than the argument around it.
                var node = root.FindNode(diagnostic.Location.SourceSpan, getInnermostNodeForTie: true);

                if (node is ObjectCreationExpressionSyntax potentialSyntaxNode)
                {
                    // Register a code action that will invoke the fix.
                    context.RegisterCodeFix(
                        CodeAction.Create(
                            CodeFixResources.RCGS0001CodeFixTitle,
                            _ => FixAsync(context.Document, root, potentialSyntaxNode),
                            nameof(Rcgs0006ObjectCreationExpressionArgumentMustBeOnUniqueLinesCodeFixProvider) + "-Add"),
                        diagnostic);

                    // One code action per call is enough; Fix All relies on the batch fixer to
                    // visit the rest.
                    break;
                }
            }
        }

        /// <summary>
        /// The root captured at registration is reused, so the replacement assumes the document has
        /// not changed since. When ConvertNodeIfAble returns null, the original node is put back
        /// and the document is rewritten unchanged.
        /// </summary>
        private static Task<Document> FixAsync(Document document, SyntaxNode root, ObjectCreationExpressionSyntax node)
        {
            // Get the end of line.
            var endOfLineTrivia = UniqueLineCodeFixerHelper.GetEndOfLine(node, true);

            // Put each argument on its own line.
            var newNode = UniqueLineCodeFixerHelper.ConvertNodeIfAble(
                              node,
                              a => a.ArgumentList?.Arguments,
                              (a, arguments) => a.WithArgumentList(SyntaxFactory.ArgumentList(arguments).WithOpenParenToken(a.ArgumentList!.OpenParenToken.WithTrailingTrivia(endOfLineTrivia)))) ?? node;

            // Return the document with replaced node.
            return Task.FromResult(document.WithSyntaxRoot(root.ReplaceNode(node, newNode)));
        }
    }
}
