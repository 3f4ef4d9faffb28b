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
    /// Implements a code fix for <see cref="Rcgs0009AnonymousMethodExpressionParameterMustBeOnUniqueLinesAnalyzer.DiagnosticId" />.
    /// </summary>
    [ExportCodeFixProvider(LanguageNames.CSharp, Name = nameof(Rcgs0009AnonymousMethodExpressionParameterMustBeOnUniqueLinesCodeFixProvider)), Shared]
    public sealed class Rcgs0009AnonymousMethodExpressionParameterMustBeOnUniqueLinesCodeFixProvider : CodeFixProvider
    {
        /// <summary>
        /// Gets a value indicating which diagnostics this code fix addresses.
        /// </summary>
        public override System.Collections.Immutable.ImmutableArray<string> FixableDiagnosticIds => System.Collections.Immutable.ImmutableArray.Create(Rcgs0009AnonymousMethodExpressionParameterMustBeOnUniqueLinesAnalyzer.DiagnosticId);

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
            // Without a syntax root no rewrite can be made, so the method ends quietly.
            var root = await context.Document.GetSyntaxRootAsync(context.CancellationToken).ConfigureAwait(false);

            if (root is null)
            {
                return;
            }

            // Only the first diagnostic resolving to an anonymous method gets an action, since the
            // loop breaks after it.
            foreach (var diagnostic in context.Diagnostics)
            {
                // The covering node can be an ancestor of the flagged one, so only an anonymous
                // method is matched. Of nodes with the same span the innermost is taken, so an
                // anonymous method that is a whole argument is found rather than the argument.
                var node = root.FindNode(diagnostic.Location.SourceSpan, getInnermostNodeForTie: true);

                // Anonymous methods written as delegate { } have no parameter list, which is why
                // the selector below uses a null-conditional access.
                if (node is AnonymousMethodExpressionSyntax potentialSyntaxNode)
                {
                    // Register a code action that will invoke the fix.
                    context.RegisterCodeFix(
                        CodeAction.Create(
                            CodeFixResources.RCGS0001CodeFixTitle,
                            _ => FixAsync(context.Document, root, potentialSyntaxNode),
                            nameof(Rcgs0009AnonymousMethodExpressionParameterMustBeOnUniqueLinesCodeFixProvider) + "-Add"),
                        diagnostic);

                    // A single registration per call; the remaining occurrences are left to Fix
                    // All.
                    break;
                }
            }
        }

        /// <summary>
        /// Without a parameter list the helper is expected to return null, the original node is put
        /// back, and the document stays the same.
        /// </summary>
        private static Task<Document> FixAsync(Document document, SyntaxNode root, AnonymousMethodExpressionSyntax node)
        {
            // Get the end of line.
            var endOfLineTrivia = UniqueLineCodeFixerHelper.GetEndOfLine(node, true);

            // Put each parameter on its own line.
            var newNode = UniqueLineCodeFixerHelper.ConvertNodeIfAble(
                              node,
                              a => a.ParameterList?.Parameters,
                              (a, parameters) => a.WithParameterList(SyntaxFactory.ParameterList(parameters).WithOpenParenToken(a.ParameterList!.OpenParenToken.WithTrailingTrivia(endOfLineTrivia)))) ?? node;

            // Return the document with replaced node.
            return Task.FromResult(document.WithSyntaxRoot(root.ReplaceNode(node, newNode)));
        }
    }
}
