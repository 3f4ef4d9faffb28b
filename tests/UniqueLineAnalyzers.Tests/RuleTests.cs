/*
 * Holds xUnit tests for the rules RCGS0006 to RCGS0021 that flag wrapped lists whose entries share
 * a line. Each test passes marked-up source and the expected fixed source to VerifyAsync, which
 * runs one analyzer and its code fix through the Roslyn testing library. The expected text always
 * breaks the line after the open token and puts each entry on its own line. Entries sit four
 * spaces deeper than the line on which the marked node starts, and the closing token stays after
 * the last entry. The last tests cover lists that must not be reported, the two ways a list can be
 * jagged, nodes nested inside an argument, and files with "\r\n" line breaks.
 */
namespace Blazor.Common.Analyzers.Tests
{
    using System.Threading.Tasks;
    using Microsoft.CodeAnalysis.CodeFixes;
    using Microsoft.CodeAnalysis.CSharp.Testing;
    using Microsoft.CodeAnalysis.Diagnostics;
    using Microsoft.CodeAnalysis.Testing;
    using Xunit;

    /// <summary>
    /// Each rule reports a jagged list at the place its code fix looks for, and the fix, one
    /// occurrence or all of them, puts each entry on a line of its own.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// The markup {|RCGS0006:...|} says which diagnostic id must be reported and over which
        /// span. The node starts on the "var box" line, which has eight spaces in the test text, so
        /// the entries get twelve. That is the node line's leading white space plus
        /// IndentationStep, as SplitEntriesOntoOwnLines computes it.
        /// </summary>
        [Fact]
        public Task Rcgs0006ObjectCreationExpression() => VerifyAsync<Rcgs0006ObjectCreationExpressionArgumentMustBeOnUniqueLinesAnalyzer, Rcgs0006ObjectCreationExpressionArgumentMustBeOnUniqueLinesCodeFixProvider>(
            """
            class Box
            {
                public Box(int a, int b, int c) { }

                static void M()
                {
                    var box = {|RCGS0006:new Box(1, 2,
                        3)|};
                }
            }
            """,
            """
            class Box
            {
                public Box(int a, int b, int c) { }

                static void M()
                {
                    var box = new Box(
                        1,
                        2,
                        3);
                }
            }
            """);

        /// <summary>
        /// An element access with three indices uses the same bracketed argument list as an array
        /// access. The expected output keeps "grid[" on the return line and puts each index four
        /// spaces deeper than that line.
        /// </summary>
        [Fact]
        public Task Rcgs0007ElementAccessExpression() => VerifyAsync<Rcgs0007ElementAccessExpressionArgumentMustBeOnUniqueLinesAnalyzer, Rcgs0007ElementAccessExpressionArgumentMustBeOnUniqueLinesCodeFixProvider>(
            """
            class C
            {
                static int M(int[,,] grid)
                {
                    return {|RCGS0007:grid[1, 2,
                        3]|};
                }
            }
            """,
            """
            class C
            {
                static int M(int[,,] grid)
                {
                    return grid[
                        1,
                        2,
                        3];
                }
            }
            """);

        /// <summary>
        /// The attribute starts at column zero inside its brackets, so the arguments are indented
        /// by exactly one step. The closing "]" of the attribute list stays after "2)".
        /// </summary>
        [Fact]
        public Task Rcgs0008Attribute() => VerifyAsync<Rcgs0008AttributeArgumentMustBeOnUniqueLinesAnalyzer, Rcgs0008AttributeArgumentMustBeOnUniqueLinesCodeFixProvider>(
            """
            using System;

            class PairAttribute : Attribute
            {
                public PairAttribute(int a, int b) { }
            }

            [{|RCGS0008:Pair(1,
                2)|}]
            class C
            {
            }
            """,
            """
            using System;

            class PairAttribute : Attribute
            {
                public PairAttribute(int a, int b) { }
            }

            [Pair(
                1,
                2)]
            class C
            {
            }
            """);

        /// <summary>
        /// Only the parameter list is relaid. The delegate body and its braces keep their places,
        /// and so does the semicolon after the closing brace. The parameters are indented from the
        /// line that holds "Func&lt;...&gt; first =", where the delegate starts.
        /// </summary>
        [Fact]
        public Task Rcgs0009AnonymousMethodExpression() => VerifyAsync<Rcgs0009AnonymousMethodExpressionParameterMustBeOnUniqueLinesAnalyzer, Rcgs0009AnonymousMethodExpressionParameterMustBeOnUniqueLinesCodeFixProvider>(
            """
            using System;

            class C
            {
                static int M()
                {
                    Func<int, int, int, int> first = {|RCGS0009:delegate (int a, int b,
                        int c)
                    {
                        return a;
                    }|};

                    return first(1, 2, 3);
                }
            }
            """,
            """
            using System;

            class C
            {
                static int M()
                {
                    Func<int, int, int, int> first = delegate (
                        int a,
                        int b,
                        int c)
                    {
                        return a;
                    };

                    return first(1, 2, 3);
                }
            }
            """);

        /// <summary>
        /// The lambda starts on the field line, so its parameters go one level deeper than that
        /// line. The expression body "=&gt; a" stays after the closing parenthesis.
        /// </summary>
        [Fact]
        public Task Rcgs0010ParenthesizedLambdaExpression() => VerifyAsync<Rcgs0010ParenthesizedLambdaExpressionParameterMustBeOnUniqueLinesAnalyzer, Rcgs0010ParenthesizedLambdaExpressionParameterMustBeOnUniqueLinesCodeFixProvider>(
            """
            using System;

            class C
            {
                static Func<int, int, int, int> f = {|RCGS0010:(a, b,
                    c) => a|};
            }
            """,
            """
            using System;

            class C
            {
                static Func<int, int, int, int> f = (
                    a,
                    b,
                    c) => a;
            }
            """);

        /// <summary>
        /// Two diagnostics are marked in one source, one on a record and one on a record struct.
        /// Both fall under RCGS0011, so the fixed text also checks that fixing every occurrence in
        /// the file leaves both declarations laid out alike.
        /// </summary>
        [Fact]
        public Task Rcgs0011RecordAndRecordStructDeclaration() => VerifyAsync<Rcgs0011RecordDeclarationParameterMustBeOnUniqueLinesAnalyzer, Rcgs0011RecordDeclarationParameterMustBeOnUniqueLinesCodeFixProvider>(
            """
            {|RCGS0011:record Point(int X, int Y,
                int Z);|}

            {|RCGS0011:record struct Size(int Width,
                int Height);|}
            """,
            """
            record Point(
                int X,
                int Y,
                int Z);

            record struct Size(
                int Width,
                int Height);
            """);

        /// <summary>
        /// The marked span is the whole class declaration, but only the primary constructor's
        /// parameter list changes. The class body, which uses the parameters, stays as it was.
        /// </summary>
        [Fact]
        public Task Rcgs0012ClassDeclaration() => VerifyAsync<Rcgs0012ClassDeclarationParameterMustBeOnUniqueLinesAnalyzer, Rcgs0012ClassDeclarationParameterMustBeOnUniqueLinesCodeFixProvider>(
            """
            {|RCGS0012:class Point(int x, int y,
                int z)
            {
                public int Sum => x + y + z;
            }|}
            """,
            """
            class Point(
                int x,
                int y,
                int z)
            {
                public int Sum => x + y + z;
            }
            """);

        /// <summary>
        /// Covers a struct with a primary constructor. It has two parameters, so the list is jagged
        /// only because the first one shares a line with the open parenthesis.
        /// </summary>
        [Fact]
        public Task Rcgs0013StructDeclaration() => VerifyAsync<Rcgs0013StructDeclarationParameterMustBeOnUniqueLinesAnalyzer, Rcgs0013StructDeclarationParameterMustBeOnUniqueLinesCodeFixProvider>(
            """
            {|RCGS0013:struct Point(int x,
                int y)
            {
                public int Sum => x + y;
            }|}
            """,
            """
            struct Point(
                int x,
                int y)
            {
                public int Sum => x + y;
            }
            """);

        /// <summary>
        /// A target-typed "new(" has no type name, so the open parenthesis directly follows "new".
        /// The arguments are indented from the "Box box" line as in the RCGS0006 test.
        /// </summary>
        [Fact]
        public Task Rcgs0014ImplicitObjectCreationExpression() => VerifyAsync<Rcgs0014ImplicitObjectCreationExpressionArgumentMustBeOnUniqueLinesAnalyzer, Rcgs0014ImplicitObjectCreationExpressionArgumentMustBeOnUniqueLinesCodeFixProvider>(
            """
            class Box
            {
                public Box(int a, int b, int c) { }

                static void M()
                {
                    Box box = {|RCGS0014:new(1, 2,
                        3)|};
                }
            }
            """,
            """
            class Box
            {
                public Box(int a, int b, int c) { }

                static void M()
                {
                    Box box = new(
                        1,
                        2,
                        3);
                }
            }
            """);

        /// <summary>
        /// Both constructor initializers are reported. Each initializer starts on its own line at
        /// eight spaces in the test text, so the arguments get twelve, one step deeper than the ":
        /// base" or ": this" line and not the constructor's line.
        /// </summary>
        [Fact]
        public Task Rcgs0015BaseAndThisConstructorInitializer() => VerifyAsync<Rcgs0015ConstructorInitializerArgumentMustBeOnUniqueLinesAnalyzer, Rcgs0015ConstructorInitializerArgumentMustBeOnUniqueLinesCodeFixProvider>(
            """
            class Base
            {
                public Base(int a, int b) { }
            }

            class Derived : Base
            {
                public Derived(int a, int b)
                    {|RCGS0015:: base(a,
                        b)|}
                {
                }

                public Derived()
                    {|RCGS0015:: this(1,
                        2)|}
                {
                }
            }
            """,
            """
            class Base
            {
                public Base(int a, int b) { }
            }

            class Derived : Base
            {
                public Derived(int a, int b)
                    : base(
                        a,
                        b)
                {
                }

                public Derived()
                    : this(
                        1,
                        2)
                {
                }
            }
            """);

        /// <summary>
        /// The marked node is the base type with its arguments, and it starts on the "class
        /// Derived()" line at column zero. Its arguments are therefore indented by a single step.
        /// </summary>
        [Fact]
        public Task Rcgs0016PrimaryConstructorBaseType() => VerifyAsync<Rcgs0016PrimaryConstructorBaseTypeArgumentMustBeOnUniqueLinesAnalyzer, Rcgs0016PrimaryConstructorBaseTypeArgumentMustBeOnUniqueLinesCodeFixProvider>(
            """
            class Base(int a, int b, int c);

            class Derived() : {|RCGS0016:Base(1, 2,
                3)|};
            """,
            """
            class Base(int a, int b, int c);

            class Derived() : Base(
                1,
                2,
                3);
            """);

        /// <summary>
        /// The local function is declared after the return statement that calls it. The fix relays
        /// only its parameters and leaves the expression body after the closing parenthesis.
        /// </summary>
        [Fact]
        public Task Rcgs0017LocalFunctionStatement() => VerifyAsync<Rcgs0017LocalFunctionStatementParameterMustBeOnUniqueLinesAnalyzer, Rcgs0017LocalFunctionStatementParameterMustBeOnUniqueLinesCodeFixProvider>(
            """
            class C
            {
                static int M()
                {
                    return Add(1, 2);

                    {|RCGS0017:static int Add(int a,
                        int b) => a + b;|}
                }
            }
            """,
            """
            class C
            {
                static int M()
                {
                    return Add(1, 2);

                    static int Add(
                        int a,
                        int b) => a + b;
                }
            }
            """);

        /// <summary>
        /// Covers a binary operator: the parameters go one step deeper than the line that holds the
        /// "public static" modifiers, where the declaration starts.
        /// </summary>
        [Fact]
        public Task Rcgs0018OperatorDeclaration() => VerifyAsync<Rcgs0018OperatorDeclarationParameterMustBeOnUniqueLinesAnalyzer, Rcgs0018OperatorDeclarationParameterMustBeOnUniqueLinesCodeFixProvider>(
            """
            class C
            {
                {|RCGS0018:public static C operator +(C a,
                    C b) => a;|}
            }
            """,
            """
            class C
            {
                public static C operator +(
                    C a,
                    C b) => a;
            }
            """);

        /// <summary>
        /// A conversion operator with three parameters does not compile, so the markup also expects
        /// compiler error CS1019 over the parameter list. Because the same markup appears in the
        /// fixed text, the test requires the fix to relay the parameters of this declaration too,
        /// and to leave the error over the new span.
        /// </summary>
        [Fact]
        public Task Rcgs0019ConversionOperatorDeclaration() => VerifyAsync<Rcgs0019ConversionOperatorDeclarationParameterMustBeOnUniqueLinesAnalyzer, Rcgs0019ConversionOperatorDeclarationParameterMustBeOnUniqueLinesCodeFixProvider>(
            """
            class C
            {
                {|RCGS0019:public static implicit operator C{|CS1019:(int a, int b,
                    int c)|} => null;|}
            }
            """,
            """
            class C
            {
                public static implicit operator C{|CS1019:(
                    int a,
                    int b,
                    int c)|} => null;
            }
            """);

        /// <summary>
        /// The open token here is "&lt;", and the closing "&gt;" stays after the last type
        /// parameter. The class declaration starts at column zero, so TFirst, TSecond and TThird
        /// are indented by one step.
        /// </summary>
        [Fact]
        public Task Rcgs0020TypeParameterList() => VerifyAsync<Rcgs0020TypeParameterListMustBeOnUniqueLinesAnalyzer, Rcgs0020TypeParameterListMustBeOnUniqueLinesCodeFixProvider>(
            """
            class Triple{|RCGS0020:<TFirst, TSecond,
                TThird>|}
            {
            }
            """,
            """
            class Triple<
                TFirst,
                TSecond,
                TThird>
            {
            }
            """);

        /// <summary>
        /// The list is marked from "&lt;" to "&gt;", and the node starts on the field line. The
        /// type arguments are placed one step deeper than "Dictionary", and "map = new();" follows
        /// "&gt;" on the last line.
        /// </summary>
        [Fact]
        public Task Rcgs0021TypeArgumentList() => VerifyAsync<Rcgs0021TypeArgumentListMustBeOnUniqueLinesAnalyzer, Rcgs0021TypeArgumentListMustBeOnUniqueLinesCodeFixProvider>(
            """
            using System.Collections.Generic;

            class C
            {
                Dictionary{|RCGS0021:<int,
                    string>|} map = new();
            }
            """,
            """
            using System.Collections.Generic;

            class C
            {
                Dictionary<
                    int,
                    string> map = new();
            }
            """);

        /// <summary>
        /// Passing the same text as source and fixed code with no markup means no diagnostic may be
        /// reported and nothing may change.
        /// </summary>
        [Fact]
        public async Task ListsThatAreNotWrappedOrAlreadyOnUniqueLinesAreNotReported()
        {
            // The three locals match the cases in which SplitEntriesOntoOwnLines returns null.
            // oneLine's last entry ends on the open token's line. uniqueLines has each entry on a
            // later line than the entry before it. noArguments uses an object initializer and has
            // no argument list at all.
            const string source = """
                class Box
                {
                    public Box(int a, int b, int c) { }

                    public Box() { }

                    static void M()
                    {
                        var oneLine = new Box(1, 2, 3);
                        var uniqueLines = new Box(
                            1,
                            2,
                            3);
                        var noArguments = new Box { };
                    }
                }
                """;

            // Uses the RCGS0006 pair because all three cases are object creations.
            await VerifyAsync<Rcgs0006ObjectCreationExpressionArgumentMustBeOnUniqueLinesAnalyzer, Rcgs0006ObjectCreationExpressionArgumentMustBeOnUniqueLinesCodeFixProvider>(source, source);
        }

        /// <summary>
        /// Traces the unique-lines check. In first, "&lt;" and the first int share a line L, so L
        /// &gt; L fails for the first entry. In second, "&lt;" is on L and the first two ints are
        /// both on L+1, so L+1 &gt; L+1 fails for the second entry. Both lists end on a later line
        /// than the open token, so both count as wrapped and both are fixed to the same layout.
        /// </summary>
        [Fact]
        public Task ListIsReportedWhenAnEntryStartsOnTheOpenTokensLineOrTwoEntriesShareALine() => VerifyAsync<Rcgs0021TypeArgumentListMustBeOnUniqueLinesAnalyzer, Rcgs0021TypeArgumentListMustBeOnUniqueLinesCodeFixProvider>(
            """
            using System;

            class C
            {
                Func{|RCGS0021:<int,
                    int,
                    int>|} first;

                Func{|RCGS0021:<
                    int, int,
                    int>|} second;
            }
            """,
            """
            using System;

            class C
            {
                Func<
                    int,
                    int,
                    int> first;

                Func<
                    int,
                    int,
                    int> second;
            }
            """);

        /// <summary>
        /// Here the marked node begins partway through a line, after "Use(". The indentation still
        /// comes from that whole line's leading white space, so entries go one step deeper than
        /// "Use" and not deeper than "new".
        /// </summary>
        [Fact]
        public async Task NodeThatIsAWholeArgumentIsFixed()
        {
            // The outer call's closing parenthesis and semicolon stay attached after "3)", giving
            // "3));".
            await VerifyAsync<Rcgs0006ObjectCreationExpressionArgumentMustBeOnUniqueLinesAnalyzer, Rcgs0006ObjectCreationExpressionArgumentMustBeOnUniqueLinesCodeFixProvider>(
                """
                class Box
                {
                    public Box(int a, int b, int c) { }

                    static void Use(Box box) { }

                    static void M()
                    {
                        Use({|RCGS0006:new Box(1, 2,
                            3)|});
                    }
                }
                """,
                """
                class Box
                {
                    public Box(int a, int b, int c) { }

                    static void Use(Box box) { }

                    static void M()
                    {
                        Use(new Box(
                            1,
                            2,
                            3));
                    }
                }
                """);

            // The lambda begins after "Apply(" in an expression-bodied method. Its parameters are
            // indented from the method's line, and "=> a);" stays on the last line.
            await VerifyAsync<Rcgs0010ParenthesizedLambdaExpressionParameterMustBeOnUniqueLinesAnalyzer, Rcgs0010ParenthesizedLambdaExpressionParameterMustBeOnUniqueLinesCodeFixProvider>(
                """
                using System;

                class C
                {
                    static int Apply(Func<int, int, int, int> f) => f(1, 2, 3);

                    static int M() => Apply({|RCGS0010:(a, b,
                        c) => a|});
                }
                """,
                """
                using System;

                class C
                {
                    static int Apply(Func<int, int, int, int> f) => f(1, 2, 3);

                    static int M() => Apply((
                        a,
                        b,
                        c) => a);
                }
                """);
        }

        /// <summary>
        /// The source uses "\r\n" throughout. GetEndOfLine reads the line break that ends the
        /// file's first line, so the line breaks the fix adds must also be "\r\n". The escaped
        /// strings keep those characters exact, which a raw literal in this file might not.
        /// </summary>
        [Fact]
        public Task FileWithCarriageReturnLineFeedsKeepsThem() => VerifyAsync<Rcgs0006ObjectCreationExpressionArgumentMustBeOnUniqueLinesAnalyzer, Rcgs0006ObjectCreationExpressionArgumentMustBeOnUniqueLinesCodeFixProvider>(
            "class Box\r\n{\r\n    public Box(int a, int b) { }\r\n\r\n    static Box M() => {|RCGS0006:new Box(1,\r\n        2)|};\r\n}\r\n",
            "class Box\r\n{\r\n    public Box(int a, int b) { }\r\n\r\n    static Box M() => new Box(\r\n        1,\r\n        2);\r\n}\r\n");

        /// <summary>
        /// Runs the analyzer on the source, checks the diagnostics against its markup, and applies
        /// the code fix and Fix All the way the IDE joins them.
        /// </summary>
        private static Task VerifyAsync<TAnalyzer, TCodeFix>(string source, string fixedSource)
            where TAnalyzer : DiagnosticAnalyzer, new()
            where TCodeFix : CodeFixProvider, new()
        {
            // CSharpCodeFixTest compiles TestCode and compares the analyzer's diagnostics with the
            // markup. It then applies the fix until FixedCode is reached, and by default also
            // checks the Fix All paths. The .NET 8 reference assemblies let types such as Func,
            // Attribute and Dictionary resolve, so no compiler errors appear beyond the ones the
            // markup names.
            return new CSharpCodeFixTest<TAnalyzer, TCodeFix, DefaultVerifier>
            {
                TestCode = source,
                FixedCode = fixedSource,
                ReferenceAssemblies = ReferenceAssemblies.Net.Net80,
            }.RunAsync();
        }
    }
}
