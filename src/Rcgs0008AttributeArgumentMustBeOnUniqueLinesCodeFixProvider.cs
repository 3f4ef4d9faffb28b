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
    /// Implements a code fix for <see cref="Rcgs0008AttributeArgumentMustBeOnUniqueLinesAnalyzer.DiagnosticId" />.
    /// </summary>
    [ExportCodeFixProvider(LanguageNames.CSharp, Name = nameof(Rcgs0008AttributeArgumentMustBeOnUniqueLinesCodeFixProvider)), Shared]
    public sealed class Rcgs0008AttributeArgumentMustBeOnUniqueLinesCodeFixProvider : CodeFixProvider
    {
        /// <summary>
        /// Gets a value indicating which diagnostics this code fix addresses.
        /// </summary>
        public override System.Collections.Immutable.ImmutableArray<string> FixableDiagnosticIds => System.Collections.Immutable.ImmutableArray.Create(Rcgs0008AttributeArgumentMustBeOnUniqueLinesAnalyzer.DiagnosticId);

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
            // A missing root means there is nothing to edit, so the method returns without
            // registering anything.
            var root = await context.Document.GetSyntaxRootAsync(context.CancellationToken).ConfigureAwait(false);

            if (root is null)
            {
                return;
            }

            // Only the first diagnostic matching an attribute is fixed; the loop ends after
            // registering it.
            foreach (var diagnostic in context.Diagnostics)
            {
                // FindNode may return an enclosing node instead of the attribute, so the type
                // check filters out other kinds.
                var node = root.FindNode(diagnostic.Location.SourceSpan);

                if (node is AttributeSyntax potentialSyntaxNode)
                {
                    // Register a code action that will invoke the fix.
                    context.RegisterCodeFix(
                        CodeAction.Create(
                            CodeFixResources.RCGS0001CodeFixTitle,
                            _ => FixAsync(context.Document, root, potentialSyntaxNode),
                            nameof(Rcgs0008AttributeArgumentMustBeOnUniqueLinesCodeFixProvider) + "-Add"),
                        diagnostic);

                    // Leaving after the first registration keeps a single action in the light-bulb
                    // menu for this context.
                    break;
                }
            }
        }

        /// <summary>
        /// An attribute written without parentheses has no argument list; the helper is expected to
        /// return null there, and the original node is kept.
        /// </summary>
        private static Task<Document> FixAsync(Document document, SyntaxNode root, AttributeSyntax node)
        {
            // Get the end of line.
            var endOfLineTrivia = UniqueLineCodeFixerHelper.GetEndOfLine(node, true);

            // Put each argument on its own line.
            var newNode = UniqueLineCodeFixerHelper.ConvertNodeIfAble(
                              node,
                              a => a.ArgumentList?.Arguments,
                              (a, arguments) => a.WithArgumentList(SyntaxFactory.AttributeArgumentList(arguments).WithOpenParenToken(a.ArgumentList!.OpenParenToken.WithTrailingTrivia(endOfLineTrivia)))) ?? node;

            // Return the document with replaced node.
            return Task.FromResult(document.WithSyntaxRoot(root.ReplaceNode(node, newNode)));
        }
    }
}
