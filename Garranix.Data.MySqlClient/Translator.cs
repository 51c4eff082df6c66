/*
 * Turns a LINQ expression tree over an IQueryable into MySQL SELECT text. Translate clears a
 * shared StringBuilder and walks the tree, and each Process method appends its piece in the order
 * it visits nodes. The query root constant becomes "SELECT columns FROM view", and Where and
 * Single add " AS T WHERE " and their predicate. Binary nodes are written in parentheses, and
 * members of the lambda parameter become column names from the provider's schema. Captured values
 * are read at translation time and written as literals. Unsupported methods, operators, constants
 * and members raise NotSupportedException.
 */
using System;
using System.Linq.Expressions;
using System.Text;
using System.Linq;
using System.Globalization;
using Garranix.Data.Schema;

namespace Garranix.Data.MySqlClient
{
    public class Translator
    {
        const string SELECT_ALL_FROM_TABLE = "SELECT * FROM {0}";
        const string SELECT = "SELECT";
        const string FROM = "FROM";
        const string WHERE = "WHERE";
        const string INSERT = "INSERT";
        const string INTO = "INTO";
        const string VALUES = "VALUES";
        const string UPDATE = "UPDATE";
        const string DELETE = "DELETE";
        const string ALL = "*";
        const string SET = "SET";
        const string COUNT = "COUNT";
        const string AS = "AS";
        const string TOP = "TOP";
        const string ONE = "1";
        const string AND = "AND";
        const string OR = "OR";
        const string CACHE_KEY = "{0}_{1}";
        const string PAGE = "Page";
        const string PAGE_SIZE = "PageSize";
        const string OPEN_PARENTHESES = "(";
        const string CLOSE_PARENTHESES = ")";
        const string SEMI_COLON = ";";
        const string SHARP = "#";
        const string DOT = ".";
        const string AT = "@";
        const string PARAM_IDENTIFIER = "@";
        const string PARAM_IDENTIFIER_ORIGINAL = "@Original_";
        const string SPACE = " ";
        const string COMMA = ",";
        const string EQUALS = "=";
        const string ASTERISK = "*";

        /// <summary>
        /// Every Process method appends to this through recursion, and Translate replaces it at the
        /// start, so one instance can run only one translation at a time.
        /// </summary>
        private StringBuilder query;
        private IProvider Provider { get; set; }

        public Translator(IProvider provider)
        {
            this.Provider = provider;
        }
        /// <summary>
        /// Returns only SQL text, with every value inlined as a literal rather than passed as a
        /// parameter.
        /// </summary>
        public string Translate(Expression expression)
        {
            this.query = new StringBuilder();
            this.ProcessExpression(expression);
            return this.query.ToString();
        }

        private void ProcessExpression(Expression expression)
        {
            // Matching is on the node class, subclasses included, since the runtime builds
            // subclasses such as MethodBinaryExpression or PropertyExpression. A node of none of
            // these classes appends nothing and raises no error.
            if (expression is MethodCallExpression)
                this.ProcessMethodCall(expression as MethodCallExpression);
            else if (expression is BinaryExpression)
                this.ProcessBinary(expression as BinaryExpression);
            else if (expression is ConstantExpression)
                this.ProcessConstant(expression as ConstantExpression);
            else if (expression is MemberExpression)
                this.ProcessMemberAccess(expression as MemberExpression);
            else if (expression is UnaryExpression)
                this.ProcessUnary(expression as UnaryExpression);
            else if (expression is LambdaExpression)
                this.ProcessLambda(expression as LambdaExpression);
        }

        /// <summary>
        /// A LambdaExpression node is not a Quote, so StripQuotes hands it back unchanged. Only the
        /// body is written, and the parameters produce no text.
        /// </summary>
        private Expression ProcessLambda(LambdaExpression expression)
        {
            var operand = (LambdaExpression)StripQuotes(expression);
            this.ProcessExpression(operand.Body);
            return expression;
        }

        private Expression ProcessMethodCall(MethodCallExpression expression)
        {
            // The source in argument 0 is written first so that "SELECT ... FROM view" comes
            // before the alias and filter. For example, x => x.Id == 5 gives "SELECT <columns>
            // FROM <view> AS T WHERE (<id column> = 5)". A source that is itself filtered adds this
            // filter with AND, and Single without a predicate adds none.
            if (expression.Method.DeclaringType == typeof(Queryable) && expression.Method.Name == "Where")
            {
                this.ProcessExpression(expression.Arguments[0]);
                // For q.Where(a).Where(b) the inner call writes "SELECT ... FROM v AS T WHERE (a)"
                // and this call appends " AND (b)", giving one WHERE clause.
                this.query.Append(expression.Arguments[0] is MethodCallExpression ? " AND " : " AS T WHERE ");
                var operand = (LambdaExpression)StripQuotes(expression.Arguments[1]);
                this.ProcessExpression(operand.Body);
                return expression;
            }
            else if (expression.Method.DeclaringType == typeof(Queryable) && expression.Method.Name == "Single")
            {
                this.ProcessExpression(expression.Arguments[0]);
                // Without a predicate only the source is written, and no row limit is added to the
                // SQL.
                if (expression.Arguments.Count == 1) return expression;
                this.query.Append(expression.Arguments[0] is MethodCallExpression ? " AND " : " AS T WHERE ");
                var operand = (LambdaExpression)StripQuotes(expression.Arguments[1]);
                this.ProcessExpression(operand.Body);
                return expression;
            }
            // Any other method ends here, for example OrderBy or Select from Queryable, or a Where
            // declared on another class.
            throw new NotSupportedException(string.Format("The method '{0}' is not supported", expression.Method.Name));
        }

        private Expression ProcessBinary(BinaryExpression expression)
        {
            // Every binary node gets its own parentheses, so the tree's grouping is kept without
            // relying on SQL precedence: x.A == 1 && (x.B == 2 || x.C == 3) becomes "((<a> = 1)
            // AND ((<b> = 2) OR (<c> = 3)))".
            this.query.Append("(");
            this.ProcessExpression(expression.Left);
            switch (expression.NodeType)
            {
                case ExpressionType.AndAlso:
                    this.query.Append(" AND ");
                    break;
                case ExpressionType.OrElse:
                    this.query.Append(" OR ");
                    break;
                case ExpressionType.Equal:
                    this.query.Append(" = ");
                    break;
                case ExpressionType.NotEqual:
                    this.query.Append(" <> ");
                    break;
                case ExpressionType.LessThan:
                    this.query.Append(" < ");
                    break;
                case ExpressionType.LessThanOrEqual:
                    this.query.Append(" <= ");
                    break;
                case ExpressionType.GreaterThan:
                    this.query.Append(" > ");
                    break;
                case ExpressionType.GreaterThanOrEqual:
                    this.query.Append(" >= ");
                    break;
                default:
                    throw new NotSupportedException(string.Format("The binary operator '{0}' is not supported", expression.NodeType));
            }
            this.ProcessExpression(expression.Right);
            // = and <> are never true for NULL, so a comparison with NULL is written with IS.
            string sql = this.query.ToString();
            // The replacement is limited to the last 7 characters, the length of " = NULL", so
            // earlier text is untouched. For x.Name == null the builder holds "(<col> = NULL",
            // which becomes "(<col> IS NULL" before the closing parenthesis.
            if (sql.EndsWith(" = NULL")) this.query.Replace(" = NULL", " IS NULL", sql.Length - 7, 7);
            // Same for " <> NULL", 8 characters long, which becomes " IS NOT NULL".
            if (sql.EndsWith(" <> NULL")) this.query.Replace(" <> NULL", " IS NOT NULL", sql.Length - 8, 8);
            this.query.Append(")");
            return expression;
        }

        private Expression ProcessConstant(ConstantExpression expression)
        {
            var q = expression.Value as IQueryable;
            if (q != null)
            {
                StringBuilder sb = new StringBuilder();
                // The column list and view come from the element type's schema, the same
                // TypeColumn.Name values Mapper looks up in the reader when both use one provider.
                // Columns Id and Name over view v give "SELECT Id, Name FROM v".
                TypeTable t = Provider.GetSchema(q.ElementType);
                foreach (TypeColumn item in t)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(", ");
                    }
                    sb.Append(item.Name);
                }
                this.query.Append(string.Format("{0} {1} {2} {3}", SELECT, sb.ToString(), FROM, t.ViewSource));
            }
            else if (expression.Value == null)
            {
                this.query.Append("NULL");
            }
            else
            {
                switch (Type.GetTypeCode(expression.Value.GetType()))
                {
                    case TypeCode.Boolean:
                        // Booleans are written as 1 and 0.
                        this.query.Append(((bool)expression.Value) ? 1 : 0);
                        break;
                    case TypeCode.Char:
                    case TypeCode.String:
                        this.query.Append("'");
                        this.query.Append(EscapeString(expression.Value));
                        this.query.Append("'");
                        break;
                    case TypeCode.Object:
                        // Values without their own TypeCode, such as a Guid or any class instance,
                        // land here and are refused.
                        throw new NotSupportedException(string.Format("The constant for '{0}' is not supported", expression.Value));
                    case TypeCode.DateTime:
                        // Invariant culture fixes the date and time separators, and the format
                        // keeps milliseconds.
                        this.query.Append(string.Format(CultureInfo.InvariantCulture, "'{0:yyyy-MM-ddTHH:mm:ss.fff}'", expression.Value));
                        break;
                    default:
                        // Numbers are appended as their invariant-culture text.
                        this.query.Append(Convert.ToString(expression.Value, CultureInfo.InvariantCulture));
                        break;
                }
            }
            return expression;
        }

        private Expression ProcessMemberAccess(MemberExpression expression)
        {
            // A member of the lambda's parameter, such as x.Name, is a column. The schema is taken
            // for the member's declaring type, which for an inherited property is the base class.
            if (expression.Expression != null && expression.Expression.NodeType == ExpressionType.Parameter)
            {
                TypeTable table = Provider.GetSchema(expression.Member.DeclaringType);
                this.query.Append(table.GetDbColumn(expression.Member.Name));
                return expression;
            }
            // Covers a property of a captured variable, such as local.Prop. The closure field is
            // read first, then the property. The result is inlined as a literal. The outer member
            // must be a field of a constant and the inner one a property. Values other than strings
            // are written as constants are, null as NULL.
            if (expression.Expression != null && expression.Expression.NodeType == ExpressionType.MemberAccess)
            {
                var prop = expression.Member as System.Reflection.PropertyInfo;
                var Mexp = expression.Expression as MemberExpression;
                var field = Mexp.Member as System.Reflection.FieldInfo;
                var cexp = Mexp.Expression as ConstantExpression;
                var cValue = field.GetValue(cexp.Value);
                var value = prop.GetValue(cValue, null);
                TypeCode typeCode = Type.GetTypeCode(value?.GetType());
                // Strings are escaped and quoted here directly. Every other value, chars included,
                // follows ProcessConstant's rules, so a Guid or other object still throws.
                if (typeCode == TypeCode.String)
                {
                    this.query.Append(string.Format("'{0}'", EscapeString(value)));
                }
                else
                {
                    this.ProcessConstant(Expression.Constant(value));
                }
                return expression;
            }
            // A captured local is stored by the C# compiler as a field on a closure object, which
            // appears here as a constant. Its current value is inlined, a null value as NULL.
            if (expression.Expression != null && expression.Expression.NodeType == ExpressionType.Constant)
            {
                var field = expression.Member as System.Reflection.FieldInfo;
                var cexp = expression.Expression as ConstantExpression;
                // The field is read when Translate runs, so each translation uses the local's
                // value at that moment.
                var value = field.GetValue(cexp.Value);
                TypeCode typeCode = Type.GetTypeCode(value?.GetType());
                if (typeCode == TypeCode.String)
                {
                    this.query.Append(string.Format("'{0}'", EscapeString(value)));
                }
                else
                {
                    this.ProcessConstant(Expression.Constant(value));
                }
                return expression;
            }
            // Covers a property of the result of an instance method on a captured object, such as
            // local.Find(5).Name. Each argument must be a constant, the receiver a field of a
            // closure constant, and the member a property. The method is invoked by reflection
            // during translation, so its side effects happen then.
            if (expression.Expression != null && expression.Expression.NodeType == ExpressionType.Call)
            {
                var prop = expression.Member as System.Reflection.PropertyInfo;
                var mcEx = expression.Expression as MethodCallExpression;
                var method = mcEx.Method;
                var args = new object[mcEx.Arguments.Count];
                for (int i = 0; i < mcEx.Arguments.Count; i++)
                {
                    var memExp = mcEx.Arguments[i] as ConstantExpression;
                    args[i] = memExp.Value;
                }
                var objMexp = mcEx.Object as MemberExpression;
                var objField = objMexp.Member as System.Reflection.FieldInfo;
                var objConstEx = objMexp.Expression as ConstantExpression;
                var objvalue = objField.GetValue(objConstEx.Value);

                var cValue = method.Invoke(objvalue, args);
                var value = prop.GetValue(cValue, null);
                TypeCode typeCode = Type.GetTypeCode(value?.GetType());
                if (typeCode == TypeCode.String)
                {
                    this.query.Append(string.Format("'{0}'", EscapeString(value)));
                }
                else
                {
                    this.ProcessConstant(Expression.Constant(value));
                }

                return expression;
            }
            // Other shapes are rejected, such as a static member like DateTime.Now, whose
            // Expression is null.
            throw new NotSupportedException(string.Format("The member '{0}' is not supported", expression.Member.Name));
        }

        private Expression ProcessUnary(UnaryExpression expression)
        {
            // !x.Active writes " NOT <col>", and a negated comparison keeps its parentheses, as in
            // " NOT (<col> = 1)".
            if (expression.NodeType == ExpressionType.Not)
            {
                this.query.Append(" NOT ");
                this.ProcessExpression(expression.Operand);
            }
            else if (expression.NodeType == ExpressionType.Quote)
            {
                var operand = (LambdaExpression)StripQuotes(expression);
                this.ProcessExpression(operand.Body);
            }
            else
            {
                // Any other unary node, such as Convert, is rejected.
                throw new NotSupportedException(string.Format("The unary operator '{0}' is not supported", expression.NodeType));
            }

            return expression;
        }

        /// <summary>
        /// Queryable methods receive their lambdas wrapped in Quote nodes; this unwraps any number
        /// of them to reach the lambda.
        /// </summary>
        private static Expression StripQuotes(Expression expression)
        {
            while (expression.NodeType == ExpressionType.Quote)
            {
                expression = ((UnaryExpression)expression).Operand;
            }
            return expression;
        }

        private static string EscapeString(object value)
        {
            // Backslashes are doubled because MySQL by default treats them as escapes in string
            // literals, and single quotes are doubled to stay inside the literal, so it's\ok
            // becomes it''s\\ok.
            return Convert.ToString(value).Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}
