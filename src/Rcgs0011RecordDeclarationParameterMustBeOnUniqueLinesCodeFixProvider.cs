/*
 * Rewrites a flagged record's primary-constructor parameter list so that a line break follows its
 * opening parenthesis. RegisterCodeFixesAsync finds the record declaration at the diagnostic and
 * registers one action. When that action runs, FixAsync rebuilds the list through
 * ConvertNodeIfAble and swaps the result into the root that was captured at registration.
 */
using System.Collections.Immutable;
using System.Composition;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CodeActions;
using Microsoft.CodeAnalysis.CodeFixes;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Blazor.Common.Analyzers
{
    [ExportCodeFixProvider(LanguageNames.CSharp, Name = nameof(Rcgs0011RecordDeclarationParameterMustBeOnUniqueLinesCodeFixProvider))]
    [Shared]
    public sealed class Rcgs0011RecordDeclarationParameterMustBeOnUniqueLinesCodeFixProvider : CodeFixProvider
    {
        public override ImmutableArray<string> FixableDiagnosticIds => ImmutableArray.Create(Rcgs0011RecordDeclarationParameterMustBeOnUniqueLinesAnalyzer.DiagnosticId);

        public override FixAllProvider GetFixAllProvider() => WellKnownFixAllProviders.BatchFixer;

        public override async Task RegisterCodeFixesAsync(CodeFixContext context)
        {
            var root = await context.Document.GetSyntaxRootAsync(context.CancellationToken).ConfigureAwait(false);
            // A document with no syntax tree yields a null root, so no fix is offered.
            if (root == null) return;

            foreach (var diagnostic in context.Diagnostics)
            {
                var diagnosticSpan = diagnostic.Location.SourceSpan;

                var node = root.FindNode(diagnosticSpan);

                // FindNode returns the node whose span covers the diagnostic, and any other node
                // kind is skipped.
                if (!(node is RecordDeclarationSyntax syntaxNode))
                    continue;

                context.RegisterCodeFix(
                    CodeAction.Create(
                        title: CodeFixResources.RCGS0001CodeFixTitle,
                        createChangedDocument: _ => FixAsync(context.Document, root, syntaxNode),
                        equivalenceKey: nameof(Rcgs0011RecordDeclarationParameterMustBeOnUniqueLinesCodeFixProvider) + "-Add"),
                    diagnostic);
                // Only the first record declaration found gets an action in each call.
                return;
            }
        }

        private static Task<Document> FixAsync(Document document, SyntaxNode root, RecordDeclarationSyntax node)
        {
            var eol = node.GetEndOfLine(true);

            // The open parenthesis is kept, but its trailing trivia becomes eol, which pushes the
            // first parameter onto a new line. A null result from ConvertNodeIfAble keeps the
            // declaration unchanged.
            var newNode =
                node.ConvertNodeIfAble(x => x.ParameterList?.Parameters,
                        (x, parameters) => x.WithParameterList(SyntaxFactory.ParameterList(parameters)
                            .WithOpenParenToken(x.ParameterList.OpenParenToken.WithTrailingTrivia(eol)))) ??
                node;

            var newRoot = root.ReplaceNode(node, newNode);

            return Task.FromResult(document.WithSyntaxRoot(newRoot));
        }
    }
}
