/*
 * Evaluates a text expression as a live value. The constructor strips the prefix, turns
 * "@Var:"-style reference markers into dotted form, parses the text once with ExpressionRoot, and
 * finds each referenced value through CoreObjectFactory. Each referenced value's Changed event is
 * wired to OnChanged, so any change re-runs EvaluateExpression; that method reads symbols through
 * GetValueFromSymbol, stores the result in Value and fires Changed in turn. Expressions built with
 * a part join a shared static list that UpdateAll and RemoveAll walk under a lock. A parse failure
 * marks the expression unreliable and turns reference tracking off.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using HMI.Core;
using HMI.Variables;
using HMIEngine.Expression;
using HMIEngine.Expression.Contract;

namespace HMI.Expressions
{
    public class Expression : CoreValue
    {
        /// <summary>
        /// Shared by every expression built with a non-null part; the constructor, UpdateAll and
        /// RemoveAll all lock on this list itself.
        /// </summary>
        public static List<Expression> Expressions = new List<Expression>();

        public string ExpressionString { get; set; }
        public CoreStruct Part { get; set; }
        public CoreStruct Panel { get; set; }
        private const string ExpressionPrefix = "@Exp:"; 

        private Dictionary<string, CoreValue> references;
        private Dictionary<string, CoreObject.ChangedEventHandler> referenceEventHandlers;
        /// <summary>
        /// Set only once every reference has resolved, so a partial build is retried on the next
        /// Update.
        /// </summary>
        private bool IsReferenceDictionaryBuilt;
        private Object _value;

        private ExpressionRoot expressionRoot;

        public object Value
        {
            get
            {
                // Lazy first evaluation. If the result is still null, later reads evaluate again.
                if (_value == null)
                {
                    Update();
                }

                return _value;
            }
            // Only EvaluateExpression assigns here in this class. Each assignment marks the value
            // as set and fires Changed to its own listeners.
            set
            {
                _value = value;
                _HasBeenSet = true;
                _IsUnreliable = false;
                FireChanged();
            }
        }

        public bool IsExpressionReliable { get; set; }

        /// <summary>
        /// Reliability comes only from the parse result, so the setter ignores what callers pass.
        /// </summary>
        public override bool IsUnreliable
        {
            get { return !IsExpressionReliable; }
            set {}
        }

        public Expression(string expression, string type, CoreStruct part) : base("Expression", "Expression", null)
        {
            // Everything up to and including "@Exp:" is dropped, so "@Exp:$Var:Speed*2" becomes
            // "$Var:Speed*2".
            expression = expression.Substring(expression.IndexOf(ExpressionPrefix)+ExpressionPrefix.Length); // remove the EXP: prefix

            ExpressionString = (ParseExpressionRemoveColon(expression));
            Part = part;
            Type = type;
            // Taken from the panel the factory is parsing right now, so this constructor expects
            // to run during panel parsing.
            Panel = CoreObjectFactory.panelBeingParsed;

            references = new Dictionary<string, CoreValue>();
            referenceEventHandlers = new Dictionary<string, CoreObject.ChangedEventHandler>();

            expressionRoot = new ExpressionRoot(ExpressionString);
            uint resultCode = expressionRoot.Parse();
            // A failed parse sets every guard below to return early, so no references are
            // subscribed and evaluation yields nothing from symbols.
            IsExpressionReliable = (resultCode == (uint)Error.NO_ERROR);


            BuildReferenceDictionary(ExpressionString);


            if (part != null)
            {
                // An expression with no part is never added to the shared list, so UpdateAll and
                // RemoveAll skip it.
                lock(Expression.Expressions)
                    Expression.Expressions.Add(this);
            }
        }
		
        public static void UpdateAll()
        {
            lock (Expression.Expressions)
            {
                foreach (var exp in Expression.Expressions)
                    exp.Update();
            }
        }

        public static void RemoveAll()
        {
            lock (Expression.Expressions)
            {
                foreach (var exp in Expression.Expressions)
                    exp.RemoveReferences();

                Expression.Expressions.Clear();
            }

        }


        private void BuildReferenceDictionary(string expression)
        {

            // If no references are found at all, the dictionary still counts as built.
            if (!IsExpressionReliable) return;

            if (IsReferenceDictionaryBuilt) return;

            var matches = ExtractReferences(expression);

            if (matches != null && matches.Count > 0)
            {
                for (int i = 0; i < matches.Count; i++)
                {
                    var referenceStr = matches[i].Value.ToString();

                    referenceStr = referenceStr.Trim();

                    var coreValue = CreateCoreValueReference(referenceStr);

                    if (coreValue != null)
                    {
                        AddReference(referenceStr, coreValue);
                    }
                    else
                    {
                        // An unresolved reference stops the build here. References already added
                        // stay subscribed, and AddReference skips them on the retry.
                        return;
                    }
                }
            }

            IsReferenceDictionaryBuilt = true;

        }

        private MatchCollection ExtractReferences(string expression)
        {
            if (!IsExpressionReliable) return null;

            // Extract of list of references broken up by operands to the result by our Regex
            return Regex.Matches(expression, @"[@$](Var.|Project.|Panel.|Part.)[^()|&=!><+\-*/?~%\^,:\s]+([\.][^()|&=!><+\-*/?~%\^,:\s]+)*");
        }

        private CoreValue CreateCoreValueReference(string referenceStr)
        {
            if (!IsExpressionReliable) return null;

            // The lookup expects the colon form, so "@Part.Tank.Level" becomes "@Part:Tank.Level";
            // only the dot right after the kind name changes.
            referenceStr = ParseExpressionAddColon(referenceStr);

            if(CoreObjectFactory.IsCoreValueReference(referenceStr))
            {
                CoreValueRefType refType;
                var refValue = CoreObjectFactory.FindReferencedCoreValue(referenceStr, out refType, Part, Panel);
                if(refValue != null)
                {
                    if (refValue is CoreValue) return refValue as CoreValue;

                    // A variable contributes its inner value, so the subscription goes to that
                    // value's Changed event.
                    if (refValue is Variable) return (refValue as Variable).Value;
                }
            }

            return null;
        }


        private void AddReference(string referenceStr, CoreValue coreValue)
        {
            if (!IsExpressionReliable) return;

            // A reference that appears twice in one expression is subscribed once.
            if (!references.ContainsKey(referenceStr))
            {
                references.Add(referenceStr, coreValue);
                var eventHander = new CoreObject.ChangedEventHandler(OnChanged);
                referenceEventHandlers.Add(referenceStr, eventHander);
                coreValue.Changed += eventHander;
            }
        }

        public void OnChanged(object sender, EventArgs e)
        {
            // Runs on any referenced value's change and recomputes the whole expression.
            if (!IsExpressionReliable) return;

            EvaluateExpression();
        }

        /// <summary>
        /// Passed to ExpressionRoot.Calculate as the symbol resolver. A name not in the dictionary
        /// resolves to null.
        /// </summary>
        private object GetValueFromSymbol(string referenceStr)
        {
            if (!IsExpressionReliable) return null;

            if (references.ContainsKey(referenceStr))
            {
                var coreValue = references[referenceStr];

                return ResolveCoreValueType(coreValue);
            }

            return null;
        }

        private object ResolveCoreValueType(CoreValue coreValue)
        {
            // Any type other than "String" and "Bool" is read as a double.
            switch (coreValue.Type)
            {
                case "String":
                    return coreValue.ValueAsString();

                case "Bool":
                    return coreValue.ValueAsBool();

                default:
                    return coreValue.ValueAsDouble();
            }
        }


        private string ParseExpressionRemoveColon(string expression)
        {

            // "$Var:Speed" becomes "$Var.Speed"; the captured marker and kind name are kept.
            var pattern = "([@$](?:Var|Project|Panel|Part))[:]";
            var replacement = "$1.";

            return Regex.Replace(expression, pattern, replacement);
        }

        private string ParseExpressionAddColon(string expression)
        {

            var pattern = "([@$](?:Var|Project|Panel|Part))[\\.]";
            var replacement = "$1:";

            return Regex.Replace(expression, pattern, replacement);
        }

        public void Update()
        {
            // Retries the reference build before every evaluation until it has fully succeeded.
            BuildReferenceDictionary(ExpressionString);
            EvaluateExpression();
        }

        public object EvaluateExpression()
        {
            object calcResult;
            expressionRoot.Calculate(out calcResult, new Func<string, object>(GetValueFromSymbol));

            // A null result leaves the previous value in place and fires no change, though the
            // caller still gets the null.
            if (calcResult != null)
            {
                
                Value = calcResult;
            }
            return calcResult;
        }

        #region Accessors

        public override string ValueAsString(bool localized = false)
        {
            return Value?.ToString() ?? String.Empty;
        }

        public override int ValueAsInt()
        {
            // A string is parsed with the invariant culture and then truncated, so "3.9" gives 3.
            // Any other type is unboxed as a double; a bool, a null value or a bad string throws
            // and gives 0.
            try
            {
                if (this.Value.GetType() == typeof(String))
                {
                    return (int)Double.Parse((string)Value, NumberFormatInfo.InvariantInfo);
                }
                else
                {
                    return (int)(double)Value;
                }
            }
            catch
            {
                return 0;
            }
        }

        public override long ValueAsLong()
        {
            try
            {
                if (this.Value.GetType() == typeof(String))
                {
                    return (long)Double.Parse((string)Value, NumberFormatInfo.InvariantInfo);
                }
                else
                {
                    return (long)(double)Value;
                }
            }
            catch
            {
                return 0;
            }
        }

        public override float ValueAsFloat()
        {
            try
            {

                if (this.Value.GetType() == typeof(String))
                {
                    return (float)Double.Parse((string)Value, NumberFormatInfo.InvariantInfo);
                }
                else
                {
                    return (float)(double)Value;
                }
            }
            catch
            {
                return 0;
            }

        }

        public override double ValueAsDouble()
        {
            try
            {
                if (this.Value.GetType() == typeof(String))
                {
                    return Double.Parse((string)Value, NumberFormatInfo.InvariantInfo);
                }
                else
                {
                    return (double)Value;
                }
            }
            catch
            {
                return 0;
            }
        }

        public override bool ValueAsBool()
        {
            try
            {
                // A double is true when it is nonzero, and a bool is returned as it is. A string
                // or a null value ends in the catch and gives false.
                if (this.Value.GetType() == typeof(double))
                {
                    return ((double) this.Value) != 0;
                }
                else
                {
                    return (bool)Value;
                }
            
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The value comes only from evaluation, so all of these mutators do nothing.
        /// </summary>
        public override void SetStringValue(string newValue)
        {

        }

        public override void SetIntValue(int newValue)
        {

        }

        public override void SetLongValue(long newValue)
        {

        }

        public override void SetFloatValue(float newValue)
        {

        }

        public override void SetDoubleValue(double newValue)
        {

        }

        public override void SetBoolValue(bool newValue)
        {

        }

        public override void SetValue(IValue otherValue)
        {

        }

        public override void Increment()
        {

        }

        public override void Decrement()
        {

        }

        public override void AddInt(int amount)
        {

        }

        public override void AddLong(long amount)
        {

        }

        public override void AddFloat(float amount)
        {

        }

        public override void AddDouble(double amount)
        {

        }

        public override void Add(IValue operand)
        {

        }

        public override void Subtract(IValue operand)
        {

        }

        public override void Multiply(IValue operand)
        {

        }

        public override void SetTrue()
        {
        }

        public override void SetFalse()
        {
        }

        public override void Toggle()
        {
        }

        #endregion

        #region Comparisons

        public override bool IsEqualTo(IValue newValue)
        {
            // Equality compares string forms, so a double 1 and the string "1" are equal.
            return ((this.ValueAsString() == newValue.ValueAsString()));
        }

        public override bool IsNotEqualTo(IValue newValue)
        {
            return ((this.ValueAsString() != newValue.ValueAsString()));
        }

        public override bool IsGreaterThan(IValue newValue)
        {
            // Ordering compares as doubles, so anything that will not convert counts as 0.
            return ((this.ValueAsDouble() > newValue.ValueAsDouble()));
        }

        public override bool IsGreaterThanOrEqualTo(IValue newValue)
        {
            return ((this.ValueAsDouble() >= newValue.ValueAsDouble()));
        }

        public override bool IsLessThan(IValue newValue)
        {
            return ((this.ValueAsDouble() < newValue.ValueAsDouble()));
        }

        public override bool IsLessThanOrEqualTo(IValue newValue)
        {
            return ((this.ValueAsDouble() <= newValue.ValueAsDouble()));
        }

        #endregion Comparisons


        public override CoreValue Duplicate()
        {
            // The prefix is added back because the constructor strips it. The copy parses again,
            // subscribes again, and joins the shared list if Part is set.
            return new Expression(ExpressionPrefix + ExpressionString, Type, Part);
        }

        public void RemoveReferences()
        {
            if ((references != null) && (references.Count > 0))
            {
                // Iterates over a copy of the keys, because entries are removed inside the loop.
                foreach (var referenceStr in new List<string>(references.Keys))
                {
                    references[referenceStr].Changed -= referenceEventHandlers[referenceStr];
                    references.Remove(referenceStr);
                    referenceEventHandlers.Remove(referenceStr);
                }
            }
        }

        public override void Dispose()
        {
            if (!_disposed)
            {
                // Unsubscribes only on the first call, so this expression stops re-evaluating on
                // reference changes. base.Dispose runs on every call.
                RemoveReferences();
                this.Part = null;
                this.Panel = null;
            }
            base.Dispose();
        }
        public override string DebugString()
        {
            return this.ExpressionString;
        }
    }
}
