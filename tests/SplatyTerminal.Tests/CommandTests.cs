/*
 * Drives the terminal end to end: each test feeds typed lines through Terminal.Run, cuts away the
 * start-up banner with After, and compares what the script printed. Lines that answer read or
 * pause sit in the same list, right after the command that consumes them.
 */
using System;
using System.IO;
using Xunit;

namespace SplatyTerminal.Tests
{
    public class CommandTests
    {
        /// <summary>
        /// Keeps only the text after the banner's closing line, so assertions see just what the
        /// commands printed.
        /// </summary>
        static string After(string output)
        {
            return output.Substring(output.IndexOf("'exit' to exit.\n") + "'exit' to exit.\n".Length);
        }

        [Fact]
        public void StartAndExit()
        {
            string output = Terminal.Run();
            // With a fresh folder, the banner reports that it cannot read the parser version.
            Assert.StartsWith("-- SplatyScript Terminal --\nInfo:\nSplatyScript Parser Version:Error while reading version.\nTerminal ver:0.1-Alpha\n", output);
            Assert.DoesNotContain("out-dated", output);
        }

        [Fact]
        public void VariablesAndOutput()
        {
            string output = Terminal.Run("var a:int=5", "  var s:string=hello%world", "print a", "set a 7", "# println a", "println a", "println s");
            // print a writes 5 with no newline and the # line is skipped, so the first line is 57;
            // % prints as a space.
            Assert.Equal("57\nhello world\n", After(output));
        }

        [Fact]
        public void ArithmeticAndText()
        {
            string output = Terminal.Run("var a:int=5", "calc a + 3", "println a", "calc a / 3", "println a",
                "var s:string=hello", "calc s + !!", "println s", "var t:string=x", "substring s 1 3 t", "println t",
                "var r:int=0", "ran 1 3 r", "println r", "var u:string=a1", "calc u + 2", "println u");
            // Traced: 5+3=8, then 8/3=2 by integer division; substring from index 1, length 3
            // gives ell; ran 1 3 yields 1 or 2; + on string a1 appends to give a12.
            Assert.Matches("^8\n2\nhello!!\nell\n[12]\na12\n$", After(output));
        }

        [Fact]
        public void ConditionsAndLoops()
        {
            string output = Terminal.Run("var a:int=3", "if a == 3", "println yes", "end_if", "if a > 3", "println no", "end_if",
                "var i:int=0", "while i < 3", "print i", "calc i + 1", "end_while", "println %", "if read == yes", "yes", "println read%once", "end_if");
            // The loop prints 012, and println % ends the line with a space; read takes the next
            // input line, yes.
            Assert.Equal("yes\n012 \nread once\n", After(output));
        }

        [Fact]
        public void Functions()
        {
            string output = Terminal.Run("function sq a:int", "var r:int=0", "set r a", "calc r * a", "return r", "end",
                "var y:int=0", "set y sq 3", "println y", "set y sq 4", "println y",
                "function cnt n:int", "var k:int=0", "while k < n", "print k", "calc k + 1", "end_while", "println %", "end",
                "cnt 3", "cnt 4");
            Assert.Equal("9\n16\n012 \n0123 \n", After(output));
        }

        [Fact]
        public void ReturnEndsTheCall()
        {
            string output = Terminal.Run("function pick a:int", "if a == 1", "return one", "end_if", "var k:int=0", "while k < a", "calc k + 1",
                "if k == 2", "return two", "end_if", "end_while", "end",
                "var y:string=0", "set y pick 1", "println y", "set y pick 5", "println y", "set y pick 0", "if y == two", "println stale", "end_if");
            // pick 5 leaves the while loop at k==2 through return two; for the stale line to stay
            // absent, y must no longer hold two after pick 0.
            Assert.Equal("one\ntwo\n", After(output));
        }

        [Fact]
        public void FunctionWithoutReturnRunsOncePerCall()
        {
            string output = Terminal.Run("function greet who:string", "print hi%", "println who", "end",
                "call greet bob", "var x:string=0", "set x greet ann");
            Assert.Equal("hi bob\nhi ann\n", After(output));
        }

        [Fact]
        public void Classes()
        {
            string output = Terminal.Run("class Dog", "var name:string=rex", "function bark", "print woof%", "println name", "end",
                "function rename n:string", "set name n", "end", "function twice", "bark", "bark", "end", "end_class",
                "var d:Dog=0", "var e:Dog=0", "d.rename fido", "d.bark", "e.bark", "d.twice",
                "class Puppy", "der Dog", "var age:int=1", "end_class", "var p:Puppy=0", "p.bark", "println p.age",
                "class Box", "var arr:_array=2", "var i:int=1", "set arr@0 a", "function put v:string", "set arr@i v", "end", "end_class",
                "var b:Box=0", "var c:Box=0", "b.put x", "set b.arr@0 y", "println b.arr@1", "println c.arr@1", "println c.arr@0");
            // Fields are per object: rename changes only d, Puppy inherits bark with the default
            // rex, and c keeps a at index 0 and an empty slot 1 while b gets x.
            Assert.Equal("woof fido\nwoof rex\nwoof fido\nwoof fido\nwoof rex\n1\nx\n\na\n", After(output));
        }

        [Fact]
        public void MethodSetsFieldFromRead()
        {
            string output = Terminal.Run("class Dog", "var name:string=rex", "function ask", "set name read", "end", "end_class",
                "var d:Dog=0", "d.ask", "fido", "println d.name");
            Assert.Equal("fido\n", After(output));
        }

        [Fact]
        public void Arrays()
        {
            string output = Terminal.Run("var arr:_array=3", "var i:int=0", "set arr@i ten", "println arr@i", "set i 1", "println arr@i", "println arr.length");
            // Index 1 was never set, so it prints an empty line.
            Assert.Equal("ten\n\n3\n", After(output));
        }

        [Fact]
        public void Files()
        {
            string dir = Terminal.NewFolder();
            File.WriteAllText(Path.Combine(dir, "lib.ss"), "println from%import\nvar imported:int=42\n");
            // Paths are relative to dir; import runs lib.ss, so its println fires and its variable
            // stays defined.
            string output = Terminal.RunIn(dir, null, "io_make dir out", "io_make file out/a.txt text", "var v:string=0", "io_read v out/a.txt", "println v",
                "import lib.ss", "println imported");
            Assert.Equal("text\nfrom import\n42\n", After(output));
        }

        [Fact]
        public void ConsoleAndInput()
        {
            string output = Terminal.Run("set_fore_color 12", "set_back_color 1", "set_cursor_pos 10 5", "var x:int=9", "set x get_cursor_x",
                "title My%Title", "beep", "pause", "println skipped", "var n:string=0", "set n read", "typed", "println n");
            // pause swallows the next line, so println skipped never runs; read then takes typed.
            Assert.EndsWith("typed\n", output);
            Assert.DoesNotContain("skipped", output);
        }
    }
}
