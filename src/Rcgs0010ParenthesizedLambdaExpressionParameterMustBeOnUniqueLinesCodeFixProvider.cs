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
    /// Implements a code fix for <see cref="Rcgs0010ParenthesizedLambdaExpressionParameterMustBeOnUniqueLinesAnalyzer.DiagnosticId" />.
    /// </summary>
    [ExportCodeFixProvider(LanguageNames.CSharp, Name = nameof(Rcgs0010ParenthesizedLambdaExpressionParameterMustBeOnUniqueLinesCodeFixProvider)), Shared]
    public sealed class Rcgs0010ParenthesizedLambdaExpressionParameterMustBeOnUniqueLinesCodeFixProvider : CodeFixProvider
    {
        /// <summary>
        /// Gets a value indicating which diagnostics this code fix addresses.
        /// </summary>
        public override System.Collections.Immutable.ImmutableArray<string> FixableDiagnosticIds => System.Collections.Immutable.ImmutableArray.Create(Rcgs0010ParenthesizedLambdaExpressionParameterMustBeOnUniqueLinesAnalyzer.DiagnosticId);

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
            // When there is no syntax root there is nothing to rewrite, so no fix is offered.
            var root = await context.Document.GetSyntaxRootAsync(context.CancellationToken).ConfigureAwait(false);

            if (root is null)
            {
                return;
            }

            // The loop stops at the first diagnostic that maps to a parenthesized lambda.
            foreach (var diagnostic in context.Diagnostics)
            {
                // FindNode may give back a wider node than the flagged lambda, so the kind is
                // checked first. Of nodes with the same span the innermost is taken, so a lambda
                // that is a whole argument is found rather than the argument.
                var node = root.FindNode(diagnostic.Location.SourceSpan, getInnermostNodeForTie: true);

                if (node is ParenthesizedLambdaExpressionSyntax potentialSyntaxNode)
                {
                    // Register a code action that will invoke the fix.
                    context.RegisterCodeFix(
                        CodeAction.Create(
                            CodeFixResources.RCGS0001CodeFixTitle,
                            _ => FixAsync(context.Document, root, potentialSyntaxNode),
                            nameof(Rcgs0010ParenthesizedLambdaExpressionParameterMustBeOnUniqueLinesCodeFixProvider) + "-Add"),
                        diagnostic);

                    // Registering once per call keeps a single action; other lambdas are handled
                    // by Fix All.
                    break;
                }
            }
        }

        /// <summary>
        /// A parenthesized lambda always has a parameter list, so its open paren is read directly.
        /// The trailing end of line on that paren moves the first parameter onto a new line.
        /// </summary>
        private static Task<Document> FixAsync(Document document, SyntaxNode root, ParenthesizedLambdaExpressionSyntax node)
        {
            // Get the end of line.
            var endOfLineTrivia = UniqueLineCodeFixerHelper.GetEndOfLine(node, true);

            // Put each parameter on its own line.
            var newNode = UniqueLineCodeFixerHelper.ConvertNodeIfAble(
                              node,
                              a => a.ParameterList?.Parameters,
                              (a, parameters) => a.WithParameterList(SyntaxFactory.ParameterList(parameters).WithOpenParenToken(a.ParameterList.OpenParenToken.WithTrailingTrivia(endOfLineTrivia)))) ?? node;

            // Return the document with replaced node.
            return Task.FromResult(document.WithSyntaxRoot(root.ReplaceNode(node, newNode)));
        }
    }
}
