/*
 * Interprets SplatyScript one line at a time. ComandRunner.DoComand splits each line on single
 * spaces and treats the lowercased first token as a keyword. It either runs the line at once or,
 * while a class, while, function or if block is open, routes or records it according to instance
 * flags. Values live in Variable objects: Array holds indexed elements, and Method holds
 * parameters and recorded body lines. Every operand goes through GetValue, and a method call runs
 * its body in a fresh child ComandRunner that sees parameters first, then the caller's variables,
 * classes and methods; a return writes its result onto the Method held by the first runner ever
 * constructed.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SplatyScriptParser
{

    /// <summary>
    /// Named, typed value cell that the script reads and writes through Value; a method's child
    /// runner and its caller share the same Variable objects.
    /// </summary>
    public class Variable {
        public string Name;
        public string Type;
        private object val;

        /// <summary>
        /// When the stored value is the ";read" marker, as for the built-in read variable, each
        /// read returns a fresh console line instead, so var name:string=read stores what the user
        /// types.
        /// </summary>
        public virtual object Value { get {
                if (val==";read") {
                    return Console.ReadLine();
                }
                return val;
            } set {
                val = value;
            } }

        public Variable() { }

        public Variable(string name,string type,object value) {
            Name = name;
            Type = type;
            val = value;
        }


    }

    /// <summary>
    /// Fixed-size list of element Variables with a cursor: callers set index first, then Value
    /// reads or writes that element, as GetValue and SetValue do for name@index.
    /// </summary>
    public class Array:Variable{
        public Variable[] Values;
        public int index=0;

        public Array(){ }

        public override object Value { get {
                // An empty slot is filled with a generic element holding an empty string, so
                // reading an unset element such as nums@3 yields "" rather than null, and GetValue
                // returns it instead of falling back to the token text.
                if (Values[index] == null) Values[index] = new Variable("arr:" + index, "generic", string.Empty);
                return Values[index].Value;
            } set {
                this.Values[index].Value = value;
            } }

        /// <summary>
        /// Capacity given in the var declaration, not the number of filled slots; GetValue reports
        /// it for name.length.
        /// </summary>
        public int Length { get { return Values.Length; } }

        public Array(string name,Variable[] vars) {
            Name = name;
            Type = "_array";
            Values = vars;
        }
    }

    /// <summary>
    /// A script function: Input holds the declared parameters as name/type templates, InCode holds
    /// the recorded body lines, and the inherited Value carries the last returned result for
    /// InvokeFunction to read back.
    /// </summary>
    public class Method : Variable {
        private string Type = "Method";
        public List<Variable> Input;
        public string[] InCode;
        
        public Method() { }

        public Method(string name,List<Variable> input,string[] incode) { 
            Name = name;
            Input = input;
            InCode = incode;
        }


    }

    /// <summary>
    /// One interpreter scope. The top-level runner, each class body and each method call get their
    /// own instance, and the Opened flags make DoComand a small state machine over consecutive
    /// lines.
    /// </summary>
    public class ComandRunner
    {
        /// <summary>
        /// Counts every DoComand call across all runners, including lines replayed by while loops,
        /// imported lines and method bodies.
        /// </summary>
        public static int Line = 0;
        /// <summary>
        /// Class name when this runner holds a class body; ClassByName matches on it.
        /// </summary>
        public string Name = "run_def";
        public List<Variable> Variables = new List<Variable>();
        public List<Method> Methods = new List<Method>();
        public List<ComandRunner> Classes = new List<ComandRunner>();
        public bool ReadOnly = false;
        /// <summary>
        /// Runner that receives class body lines while OpenedClass is set; it is added to Classes
        /// at end_class.
        /// </summary>
        private ComandRunner CurrentClass;
        private bool OpenedIf = false;
        private bool OpenedClass = false;
        private bool OpenedWhile = false;
        /// <summary>
        /// Result of the condition evaluated once at the if line; lines up to end_if run only when
        /// it is true.
        /// </summary>
        private bool IfValue = false;
        /// <summary>
        /// Lines seen since the while line, end_while included; they are replayed after end_while
        /// while the condition holds.
        /// </summary>
        private List<string> WhileCode = new List<string>();
        private bool OpenedMethod = false;
        private List<string> CurrentIn = null;
        private Method Current = null;
        /// <summary>
        /// Set on the child runner by InvokeFunction; return acts only when IsMethod is true and
        /// uses MName to find the Method that receives the result.
        /// </summary>
        public string MName = null;
        public bool IsMethod = false;
        /// <summary>
        /// Once return sets this, DoComand ignores every later line sent to this runner, and the
        /// while replay loop stops.
        /// </summary>
        private bool Returned = false;

        /// <summary>
        /// First runner constructed in the process; later runners leave it unchanged, and return
        /// stores results on the Method found in its list.
        /// </summary>
        public static ComandRunner ScriptParser;

        /// <summary>
        /// Every runner starts with the built-in read variable, so read resolves to a console line
        /// in any scope.
        /// </summary>
        public ComandRunner() {
            if (ScriptParser == null) ScriptParser = this;
            this.Variables.Add(new Variable("read", "string", ";read"));
        }

        public ComandRunner(bool add_basic)
        {
            if (ScriptParser == null) ScriptParser = this;
            this.Variables.Add(new Variable("read", "string", ";read"));
        }

        /// <summary>
        /// Returns the first method with that name in list order, or null.
        /// </summary>
        public Method MByName(string name) {
            foreach (Method a in this.Methods) {
                if (a.Name == name) {
                    return a;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first match in list order. This is how a call's parameters, placed before
        /// the caller's variables, shadow outer variables of the same name.
        /// </summary>
        public Variable ByName(string name) { 
            foreach(Variable a in this.Variables) {
                if (a.Name == name) {
                    return a;
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves one operand token in a fixed order, each step able to overwrite returnobj. The
        /// order is: cursor position, plain variable, array element name@index, array name.length,
        /// a method call found in COMS, and finally the token text itself.
        /// </summary>
        private object GetValue(string com) {
            if (com == "get_cursor_x") { return Console.CursorLeft; }
            if (com == "get_cursor_y") { return Console.CursorTop; }
            Variable a = this.ByName(com);
            object returnobj=null;

            if(a != null)
            {
                // Arrays and methods are skipped here; a variable whose value is null also leaves
                // returnobj null and falls through to the later steps.
                if (a.Type != "_array" && !(a is Method))
                {
                    returnobj = a.Value;
                }     
            }
            // For name@index the index part is resolved recursively, so with i holding 2, nums@i
            // sets the cursor to 2 and reads the third element.
            string[] coms = com.Split('@');
            a = this.ByName(coms[0]);
            if (a != null)
            {
                if(a.Type == "_array")
                {
                    Array ar =(Array)a;
                    ar.index = int.Parse(this.GetValue(coms[1]) + string.Empty);
                    returnobj = ar.Value;
                }
                                    
            }
            else
            {
                // Only reached when no variable has the whole token as its name; class instance
                // fields such as p.x are stored under that full name and so are found earlier.
                if (com.Contains("."))
                {
                    string[] args = com.Split('.');
                    a = this.ByName(args[0]); if (a != null && a.Type == "_array")
                    {
                        Array ar = (Array)a;
                        // Only length is recognised; with nums declared as var nums:_array=5,
                        // nums.length gives 5.
                        if (args[1] == "length")
                        {
                            returnobj = ar.Length;
                        }
                    }

                }
            }
            


            if (returnobj == null)
            {
                int index1 = 0;
                // A token naming a method runs that method, with the tokens after its first
                // position in COMS as arguments. For print sq 4, GetValue("sq") calls sq with 4
                // and yields its returned value.
                foreach (string funcname in COMS)
                {
                    
                    Method func = this.MByName(funcname);
                    if(func != null) { 
                        if (func.Name == com) { return this.InvokeFunction(COMS, index1); }
                    }
                    
                    index1++;
                }
            }

            // Nothing matched, so the token is a literal: print 42 prints 42, and a parameter
            // given no argument reads back as its own name.
            if (returnobj == null) returnobj = com;
            return returnobj;
        }

        private ComandRunner ClassByName(string name) {
            foreach (ComandRunner a in this.Classes) {
                if (a.Name == name) {
                    return a;
                }
            }
            return null;
        }

        /// <summary>
        /// Evaluates a line of the form keyword left op right, such as if i &lt; 10 or the stored
        /// while line; tokens 1 to 3 are used and anything after them is ignored.
        /// </summary>
        private bool GetCondition(string code) {

            bool ifcondition = false;


            ComandRunner.com = code;
            string[] coms = code.Split(' ');
            string arg1 = coms[1];
            string cond_symbol = coms[2];
            string arg2 = coms[3];

            object a1 = this.GetValue(arg1);
            object a2 = this.GetValue(arg2);
            // Ordering operators need both sides to parse as int; otherwise they yield false, so
            // if abc > 1 is false rather than an error.
            bool isnum = IsNumber(a1 + string.Empty) && this.IsNumber(a2 + string.Empty);

            // == and != compare the resolved values as text, so 01 == 1 is false, and any operator
            // other than the six listed gives false.
            if (cond_symbol == "==") { if (a1 + string.Empty == a2 + string.Empty) ifcondition = true; }
            else { if (cond_symbol == "!=") { if (a2 + string.Empty != a1 + string.Empty) ifcondition = true; } else { if (cond_symbol == ">") { if (isnum && int.Parse(a1 + string.Empty) > int.Parse(a2 + string.Empty)) ifcondition = true; } else { if (cond_symbol == "<") { if (isnum && int.Parse(a1 + string.Empty) < int.Parse(a2 + string.Empty)) ifcondition = true; } else { if (cond_symbol == ">=") { if (isnum && int.Parse(a1 + string.Empty) >= int.Parse(a2 + string.Empty)) ifcondition = true; } else { if (cond_symbol == "<=") { if (isnum && int.Parse(a1 + string.Empty) <= int.Parse(a2 + string.Empty)) ifcondition = true; } } } } } }

            return ifcondition;
        }

        /// <summary>
        /// Uses int.TryParse, so decimals and values outside the int range are not numbers here and
        /// take the text paths in GetCondition and calc.
        /// </summary>
        private bool IsNumber(string obj) {
            int num;
            return int.TryParse(obj, out num);
        }

        /// <summary>
        /// Tokens of the command currently running, shared by all runners and overwritten by every
        /// nested DoComand; GetValue scans it to find method arguments.
        /// </summary>
        public static string[] COMS;

        private static string com;

        /// <summary>
        /// Whole while line, re-parsed by GetCondition before each recorded line and each replay.
        /// </summary>
        string WhileCondition;

        /// <summary>
        /// Base directory that import joins with the file name using '/'.
        /// </summary>
        public string Dir;

        /// <summary>
        /// Processes one line in a fixed order: class body routing, while recording, function
        /// recording, if skipping, then keyword dispatch. Any unknown first token is treated as a
        /// method call.
        /// </summary>
        public void DoComand(string comand)
        {
            Line = Line + 1;
            // Line is counted before this check, so lines ignored after a return still advance it.
            if (this.Returned) return;

            if (string.IsNullOrEmpty(comand) || string.IsNullOrWhiteSpace(comand)) return;
            ComandRunner.com = comand;
            // Spaces are removed only to find a leading #, so a comment may be indented with
            // spaces.
            string sendcom = comand.Replace(" ", string.Empty);
            if (sendcom.Substring(0, 1) == "#") return;
            // Tokens are split on single spaces, so doubled spaces create empty tokens; only the
            // keyword is lowercased, while names and arguments keep their case.
            string[] coms = comand.Split(' '); string maincom = coms[0].ToLower();
            ComandRunner.COMS = coms;

            // Lines between class and end_class are run by the class runner, so its variables and
            // methods are defined there, and blocks opened inside the class use that runner's own
            // flags.
            if (OpenedClass) {
                // end_class and der do not return, so they continue through the checks below and,
                // matching no keyword, reach InvokeFunction, which does nothing unless a method
                // has that name.
                if (maincom == "end_class") {
                    OpenedClass = false;
                    Classes.Add(CurrentClass);
                    CurrentClass = null;
                } else if (maincom == "der") {
                    if (ClassByName(coms[1]) != null) {
                        ComandRunner der = ClassByName(coms[1]);
                        this.CurrentClass.Methods.AddRange(der.Methods);
                        this.CurrentClass.Variables.AddRange(der.Variables);
                    }
                } else {
                    CurrentClass.DoComand(comand); return;
                }
            }

            // While a loop is being recorded, every line is stored and the condition is checked
            // first. When it holds, the line also runs immediately, which forms the loop's first
            // pass.
            if (this.OpenedWhile) {
                WhileCode.Add(comand);
                bool while_end_condition = this.GetCondition(this.WhileCondition);

                // When the condition is false the line is only recorded, and end_while closes the
                // loop without replaying it.
                if (!while_end_condition)
                {
                    if (comand.ToLower() == "end_while")
                    {
                        this.OpenedWhile = false;
                        WhileCode.Clear();
                        WhileCondition = string.Empty;
                    }
                    return;
                }
                else
                {
                    if (comand.ToLower() == "end_while")
                    {
                        // OpenedWhile is cleared before replaying so the recursive DoComand calls
                        // run lines instead of recording them. With i at 0 and body calc i + 1
                        // under while i < 3, the first pass sets i to 1 and this loop runs twice
                        // more, stopping at 3.
                        this.OpenedWhile = false;
                        while_end_condition = this.GetCondition(this.WhileCondition);
                        while (while_end_condition && !this.Returned)
                        {
                            for(int index1 = 0; index1 < WhileCode.Count; index1++)
                            {
                                if (WhileCode[index1].ToLower() != "end_while") { this.DoComand(WhileCode[index1]); }
                            }
                            while_end_condition = this.GetCondition(this.WhileCondition);
                            if (!while_end_condition) break;
                        }
                        WhileCode.Clear();
                        WhileCondition = string.Empty;
                    }

                }
            }

            // Between function and end, lines are only collected, so if and while lines inside a
            // body wait until the method is called.
            if(this.OpenedMethod)
            {
                if (comand.ToLower() == "end") {
                    Current.InCode = this.CurrentIn.ToArray();
                    // Added to Variables as well as Methods; as a result, var class instantiation
                    // also rewrites calls to sibling methods to the instance-prefixed names.
                    this.Methods.Add(Current);
                    Variables.Add(Current);
                    Current = null;
                    OpenedMethod = false;
                    CurrentIn = null;
                }
                else
                {
                    if (this.CurrentIn == null) this.CurrentIn = new List<string>();
                    this.CurrentIn.Add(comand);
                }
            }
            else
            {
            
                // Only one if level is tracked, so an inner end_if closes the outer block too.
                // When IfValue is false, every line up to and including end_if is skipped.
                if (this.OpenedIf)
                {
                    if (comand.ToLower() == "end_if")
                    {
                        OpenedIf = false;
                        IfValue = false;
                    }
                    if(!IfValue) return;
                }
                // Runs each line of the file through this runner, so the file's variables and
                // methods join this scope; the lines are used as read, with leading whitespace
                // kept.
                if (maincom == "import")
                {
                    string imp_file = coms[1];
                    string[] parsereadlines = System.IO.File.ReadAllLines(Dir+"/"+imp_file);
                    foreach(string comand1 in parsereadlines)
                    {
                        this.DoComand(comand1);
                    }
                    return;
                }
                if (maincom == "ran")
                {
                    // Random.Next excludes its upper bound, so ran 1 7 die stores 1 to 6 in the
                    // existing variable die.
                    int range1 = int.Parse(this.GetValue(coms[1]).ToString());
                    int range2 = int.Parse(this.GetValue(coms[2]).ToString());
                    Variable target = this.ByName(coms[3]);
                    target.Value = new Random().Next(range1, range2);
                    return;
                }
                // Outside a method call, return is not a keyword and falls through to
                // InvokeFunction.
                if (maincom == "return" && this.IsMethod)
                {
                    object valuereturned = this.GetValue(coms[1]);
                    // The Method is looked up on the first runner. Child runners receive that
                    // runner's Method objects by reference, so the Value set here is what
                    // InvokeFunction returns for top-level methods. With no match there, the value
                    // is dropped.
                    Method func = ComandRunner.ScriptParser.MByName(MName);
                    if (func != null) func.Value = valuereturned;
                    this.Returned = true;
                    return;
                }
                if (maincom == "print")
                {
                    object value1 = this.GetValue(coms[1]);
                    // Tokens cannot contain spaces, so % stands for a space: print Hello%World
                    // prints Hello World.
                    Console.Write((value1 + string.Empty).Replace("%", " "));
                    return;
                }
                if (maincom == "println")
                {
                    object value1 = this.GetValue(coms[1]);
                    Console.WriteLine((value1 + string.Empty).Replace("%", " "));
                    return;
                }
                if (maincom == "set_cursor_pos")
                {
                    object posx = GetValue(coms[1]);
                    object posy = GetValue(coms[2]);
                    Console.SetCursorPosition(int.Parse(posx + string.Empty), int.Parse(posy + string.Empty));
                    return;
                }

                if (maincom == "set_back_color")
                {
                    object backcolor = this.GetValue(coms[1]);
                    // The number is cast to ConsoleColor by its enum value, so 12 selects Red.
                    Console.BackgroundColor = (ConsoleColor)int.Parse(backcolor + string.Empty);
                    return;
                }
                if (maincom == "set_fore_color")
                {
                    object forecolor = this.GetValue(coms[1]);
                    Console.ForegroundColor = (ConsoleColor)int.Parse(forecolor + string.Empty);
                    return;
                }
                if (maincom == "io_make")
                {
                    // io_make file path text writes the text, replacing any existing file; io_make
                    // dir path creates the directory; any other option does nothing.
                    string opt = (GetValue(coms[1]) + string.Empty).ToLower();
                    if (opt == "file")
                    {
                        System.IO.File.WriteAllText(GetValue(coms[2]) + string.Empty, GetValue(coms[3]) + string.Empty);
                    }
                    else
                    {
                        if(opt == "dir")
                        {
                            System.IO.Directory.CreateDirectory(GetValue(coms[2]) + string.Empty);
                        }
                    }
                    return;
                }
                if (maincom == "io_read")
                {
                    // io_read target path stores the whole file text in an existing variable.
                    Variable var1 = this.ByName(coms[1]);
                    string filepath = GetValue(coms[2]) + string.Empty;
                    var1.Value = System.IO.File.ReadAllText(filepath);
                    return;
                }
                if (maincom == "beep")
                {
                    Console.Beep();
                    return;
                }
                if (maincom == "call")
                {
                    string resto = coms[1];
                    // Resolving through GetValue lets a variable hold the function name. When the
                    // token itself names a method, GetValue already runs it through the COMS scan,
                    // and InvokeFunction below then runs only a method named by that result's
                    // text.
                    string funcname = this.GetValue(coms[1]) + string.Empty;
                    coms[1] = funcname;
                    this.InvokeFunction(coms, 1);
                    // coms is the array stored in COMS when this command started, so the original
                    // token is put back.
                    coms[1] = resto;
                    return;
                }
                if (maincom == "substring")
                {
                    // Form is substring source start length target, with source a variable name.
                    // The second number is a length, so on abcdef, substring s 1 3 t stores bcd.
                    string var_get = coms[1];

                    int pos1 = int.Parse(this.GetValue(coms[2]) + string.Empty);
                    int pos2 = int.Parse(this.GetValue(coms[3]) + string.Empty);

                    Variable var1 = this.ByName(coms[4]);
                    var1.Value = (this.ByName(var_get).Value + string.Empty).Substring(pos1, pos2);
                    return;
                }
                if (maincom == "set")
                {
                    this.SetValue(coms);
                    return;
                }
                // Compares the whole line, so pause followed by anything else is treated as a
                // method call.
                if (comand.ToLower() == "pause")
                {
                    Console.ReadLine();
                    return;
                }
                if (maincom == "calc")
                {
                    // calc target op operand updates target in place: with x at 4, calc x * 3
                    // stores 12.
                    string var1 = coms[1];
                    object val1 = this.GetValue(coms[1]);

                    string oppeator = coms[2];
                    object val2 = this.GetValue(coms[3]);
                    // Left as -int.MaxValue and stored when the operator is none of the four
                    // handled.
                    int meta_b = -int.MaxValue;
                    if (IsNumber(val1 + string.Empty) && this.IsNumber(val2 + string.Empty))
                    {
                        int val1_parse = int.Parse(val1 + string.Empty);
                        int val2_parse = int.Parse(val2 + string.Empty);
                        switch (oppeator)
                        {
                            case "+":
                                // checked makes overflow throw OverflowException instead of
                                // wrapping; the integer division below truncates toward zero and
                                // throws on a zero divisor.
                                meta_b = checked(val1_parse + val2_parse);
                                break;
                            case "-":
                                meta_b = checked(val1_parse - val2_parse);
                                break;
                            case "/":
                                meta_b = val1_parse / val2_parse;
                                break;
                            case "*":
                                meta_b = checked(val1_parse * val2_parse);
                                break;


                        }

                        // The result goes through SetValue as a synthetic set command, so the
                        // number text is resolved again by GetValue before being stored.
                        List<string> mymeta = new List<string>();
                        mymeta.Add("set");
                        mymeta.Add(var1);
                        mymeta.Add(meta_b + string.Empty);

                        this.SetValue(mymeta.ToArray());
                    }
                    else
                    {
                        // With a non-numeric side, only + does anything, and only when the
                        // target's type is string: with s holding ab, calc s + c gives abc. Other
                        // cases leave the target unchanged.
                        if (oppeator == "+")
                        {
                            Variable v = ByName(var1);
                            if (v.Type.ToLower() == "string")
                            {
                                List<string> mymeta = new List<string>();
                                mymeta.Add("set");
                                mymeta.Add(var1);
                                mymeta.Add(this.GetValue(var1).ToString() + this.GetValue(val2.ToString()));

                                this.SetValue(mymeta.ToArray());
                            }
                        }
                    }

                    return;
                }
                // var name:type=value declares a variable. The value is resolved after % becomes a
                // space, and text after a second : or = is dropped.
                if (maincom == "var")
                {
                    string value1 = coms[1];
                    string[] value1f = value1.Split(':');
                    string varname = value1f[0];
                    string typeget = value1f[1];

                    string[] pars = typeget.Split('=');
                    string type1 = pars[0];
                    string value = pars[1];

                    Variable var = new Variable(varname, null, this.GetValue(value.Replace("%", " ")));
                    var.Type = type1;
                    // A class type instantiates the class: each class variable except read is
                    // copied as name.field with its current value, arrays element by element, and
                    // each class method is copied as name.method.
                    if (this.ClassByName(var.Type) != null)
                    {
                        ComandRunner cc = this.ClassByName(var.Type);
                        foreach (Variable var1 in cc.Variables)
                        {
                            if (var1.Name != "read")
                            {
                                if (var1.Type != "_array")
                                {
                                    Variable evar1 = new Variable(var.Name + "." + var1.Name, var1.Type, var1.Value);
                                    this.Variables.Add(evar1);
                                }
                                else
                                {
                                    Array array1 = new Array(var.Name + "." + var1.Name, System.Array.ConvertAll(((Array)var1).Values, item => item == null ? null : new Variable(item.Name, item.Type, item.Value)));
                                    this.Variables.Add(array1);
                                }
                            }
                        }
                        foreach (Method mym in cc.Methods)
                        {
                            // The body array is cloned before rewriting, so the class's own method
                            // stays unchanged; the parameter list is shared, not copied.
                            Method newmeth = new Method(var.Name + "." + mym.Name, mym.Input, (string[])mym.InCode.Clone());
                            for (int index1 = 0; index1 < newmeth.InCode.Length; index1++)
                            {
                                
                                foreach (Variable var1 in cc.Variables)
                                {
                                    if (var1.Name != "read" && newmeth.InCode[index1].Contains(var1.Name))
                                    {
                                        newmeth.InCode[index1] = Regex.Replace(newmeth.InCode[index1], "(?<=^| |@)" + Regex.Escape(var1.Name) + "(?= |$|@)", var.Name + "." + var1.Name);
                                    }
                                }

                            }
                            this.Methods.Add(newmeth);
                        }
                    }
                    // For _array the value is the element count, resolved through GetValue, and
                    // the plain Variable is replaced by an Array of that many empty slots: var
                    // nums:_array=5 gives nums@0 to nums@4.
                    if (var.Type == "_array")
                    {
                        var = new Array(varname, new Variable[int.Parse(GetValue(value)+string.Empty)]);
                    }
                    

                    this.Variables.Add(var);
                    return;
                }

                // function name a:int,b:string opens a method definition; parameters are separated
                // by commas with no spaces because the whole list is one token.
                if(maincom == "function")
                {
                    List<Variable> inp = new List<Variable>();

                    string vname = coms[1];
                    string[] incom = null;

                    if (coms.Length > 2)
                    {
                        incom = coms[2].Split(',');
                        for (int index1 = 0; index1 < incom.Length; index1++) {
                            Variable input1 = new Variable();
                            string[] vvf = incom[index1].Split(':');
                            input1.Name = vvf[0]; input1.Type = vvf[1]; input1.Value = null;
                            inp.Add(input1);
                        }
                    }
                    

                    this.OpenedMethod = true;
                    Current = new Method(vname,inp,null);
                    return;

                }

                // Starts a class: following lines up to end_class go to a fresh runner named after
                // the class.
                if(maincom == "class")
                {
                    this.OpenedClass = true;
                    this.CurrentClass = new ComandRunner();
                    this.CurrentClass.ReadOnly = true;
                    this.CurrentClass.Name = coms[1];
                    return;
                }

                if (maincom == "title") { Console.Title = this.GetValue(coms[1]).ToString().Replace("%", " "); return; }
                // The condition is not evaluated here; recording starts and the first check
                // happens on the next line.
                if (maincom == "while") { this.OpenedWhile = true; this.WhileCondition = comand; return; }
                if (maincom == "if") {
                    // Evaluated once now; changes made inside the block do not re-evaluate it.
                    this.IfValue = GetCondition(comand);
                    this.OpenedIf = true;
                    return;
                }
                // Any other first token is a method call with the remaining tokens as arguments;
                // an unknown name does nothing.
                this.InvokeFunction(coms, 0);
            }
        }

        /// <summary>
        /// Runs the method named coms[index] in a fresh child runner and returns its result, or
        /// null when no such method exists; tokens after index are resolved in the caller's scope
        /// and bound to parameters in order.
        /// </summary>
        public object InvokeFunction(string[] coms,int index)
        {
            if (this.MByName(coms[index])!=null)
            {
                Method  func = this.MByName(coms[index]);
                ComandRunner cc = new ComandRunner(false);
                cc.MName = func.Name; cc.IsMethod = true;
                // Cleared first so a call that ends without return yields null rather than an
                // earlier call's result.
                func.Value = null;
                // Parameters come first in the child's list, so ByName finds them before caller
                // variables of the same name.
                cc.Variables = func.Input.ConvertAll(input => new Variable(input.Name, input.Type, null));

                
                for (int index1 = 1; index1 < coms.Length - index; index1++) {
                    cc.Variables[index1 - 1].Value = this.GetValue(coms[index1 + index]);
                }


                // The caller's Variable objects are shared, so set on an outer variable inside the
                // body changes it for the caller. var adds a variable only to the child's list,
                // which is discarded after the call.
                cc.Variables.AddRange(this.Variables);
                cc.Classes.AddRange(this.Classes);
                cc.Methods.AddRange(this.Methods);
              
                foreach (string code in func.InCode)
                {
                    cc.DoComand(code);
                }
                return func.Value;
            }
            return null;
        }

        /// <summary>
        /// Form is set target source, and the source is resolved first. An existing variable is
        /// assigned directly; an array element name@index is written, creating the slot if empty;
        /// any other target is ignored without creating a variable.
        /// </summary>
        private void SetValue(string[] coms) {
            Variable var = this.ByName(coms[1]);
            object value = this.GetValue(coms[2]);

            if (var != null)
            {
                var.Value = value;
            }
            else
            {
                string variable_to_get = coms[1];
                if (variable_to_get.Contains("@"))
                {
                    string[] two_args = variable_to_get.Split('@');
                    var = this.ByName(two_args[0]);
                    if(var != null)
                    {
                        if(var.Type == "_array")
                        {
                            Array arr1 = (Array)var;
                            arr1.index = int.Parse(this.GetValue(two_args[1]) + string.Empty);
                            if(arr1.Values[arr1.index]==null)
                            {
                                arr1.Values[arr1.index] = new Variable("_" + arr1.index, "generic", value);
                            }
                            else
                            {
                                arr1.Value = value;
                            }
                        }
                    }
                }
            }

        }
    }
}
