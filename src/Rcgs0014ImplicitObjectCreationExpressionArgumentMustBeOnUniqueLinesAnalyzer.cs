#nullable enable

namespace Blazor.Common.Analyzers
{
    using System.Collections.Immutable;
    using Microsoft.CodeAnalysis;
    using Microsoft.CodeAnalysis.CSharp;
    using Microsoft.CodeAnalysis.CSharp.Syntax;
    using Microsoft.CodeAnalysis.Diagnostics;

    /// <summary>
    /// Reports the wrapped arguments of a target-typed object creation that are not each on a line of their own.
    /// </summary>
    [DiagnosticAnalyzer(LanguageNames.CSharp)]
    public sealed class Rcgs0014ImplicitObjectCreationExpressionArgumentMustBeOnUniqueLinesAnalyzer : DiagnosticAnalyzer
    {
        /// <summary>
        /// The id of the diagnostic that this analyzer reports.
        /// </summary>
        public const string DiagnosticId = "RCGS0014";

        private static readonly DiagnosticDescriptor Rule = new DiagnosticDescriptor(
            DiagnosticId,
            "The arguments of a target-typed object creation must be on unique lines",
            "Each of the arguments of a target-typed object creation must start on a line of its own once the list is wrapped",
            "Layout",
            DiagnosticSeverity.Warning,
            isEnabledByDefault: true);

        /// <inheritdoc/>
        public override ImmutableArray<DiagnosticDescriptor> SupportedDiagnostics => ImmutableArray.Create(Rule);

        /// <inheritdoc/>
        public override void Initialize(AnalysisContext context)
        {
            context.ConfigureGeneratedCodeAnalysis(GeneratedCodeAnalysisFlags.None);
            context.EnableConcurrentExecution();
            context.RegisterSyntaxNodeAction(Analyze, SyntaxKind.ImplicitObjectCreationExpression);
        }

        private static void Analyze(SyntaxNodeAnalysisContext context)
        {
            var node = (ImplicitObjectCreationExpressionSyntax)context.Node;

            // The code fix finds the reported node again from this location.
            if (UniqueLineCodeFixerHelper.SplitEntriesOntoOwnLines(node, node.ArgumentList.Arguments) is not null)
            {
                context.ReportDiagnostic(Diagnostic.Create(Rule, node.GetLocation()));
            }
        }
    }
}
