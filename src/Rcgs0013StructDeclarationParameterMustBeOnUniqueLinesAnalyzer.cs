#nullable enable

namespace Blazor.Common.Analyzers
{
    using System.Collections.Immutable;
    using Microsoft.CodeAnalysis;
    using Microsoft.CodeAnalysis.CSharp;
    using Microsoft.CodeAnalysis.CSharp.Syntax;
    using Microsoft.CodeAnalysis.Diagnostics;

    /// <summary>
    /// Reports the wrapped parameters of a struct's primary constructor that are not each on a line of their own.
    /// </summary>
    [DiagnosticAnalyzer(LanguageNames.CSharp)]
    public sealed class Rcgs0013StructDeclarationParameterMustBeOnUniqueLinesAnalyzer : DiagnosticAnalyzer
    {
        /// <summary>
        /// The id of the diagnostic that this analyzer reports.
        /// </summary>
        public const string DiagnosticId = "RCGS0013";

        private static readonly DiagnosticDescriptor Rule = new DiagnosticDescriptor(
            DiagnosticId,
            "The parameters of a struct's primary constructor must be on unique lines",
            "Each of the parameters of a struct's primary constructor must start on a line of its own once the list is wrapped",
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
            context.RegisterSyntaxNodeAction(Analyze, SyntaxKind.StructDeclaration);
        }

        private static void Analyze(SyntaxNodeAnalysisContext context)
        {
            var node = (StructDeclarationSyntax)context.Node;

            // The code fix finds the reported node again from this location.
            if (node.ParameterList is { } list && UniqueLineCodeFixerHelper.SplitEntriesOntoOwnLines(node, list.Parameters) is not null)
            {
                context.ReportDiagnostic(Diagnostic.Create(Rule, node.GetLocation()));
            }
        }
    }
}
