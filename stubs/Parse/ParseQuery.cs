/*
 * Builds Parse REST queries without changing the original: each public method copies the query
 * through Copy and changes only the copy, and every constraint is merged into the where JSON by
 * Combine. FindAsync, CountAsync and FirstOrDefaultAsync turn the query into a GET on the class's
 * path, and then read its results array or its count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Parse
{
    /// <summary>
    /// A query of a Parse class, sent as the REST API's where, order, include, keys, skip and
    /// limit. Each method returns a new query.
    /// </summary>
    public class ParseQuery<T> where T : ParseObject
    {
        JObject _where = new JObject();
        List<string> _order = new List<string>();
        List<string> _include = new List<string>();
        List<string> _keys = new List<string>();
        int? _skip;
        int? _limit;

        ParseQuery<T> Copy(Action<ParseQuery<T>> change)
        {
            var copy = new ParseQuery<T>
            {
                _where = (JObject)_where.DeepClone(),
                _order = _order.ToList(),
                _include = _include.ToList(),
                _keys = _keys.ToList(),
                _skip = _skip,
                _limit = _limit
            };
            change(copy);
            return copy;
        }

        internal JObject WhereJson
        {
            get { return _where; }
        }

        static string ClassName
        {
            get { return ParseObject.ClassNameOf(typeof(T)); }
        }

        ParseQuery<T> And(JObject constraint)
        {
            return Copy(q => q._where = Combine("$and", q._where, constraint));
        }

        static JObject Combine(string op, JObject left, JObject right)
        {
            if (!left.HasValues)
                return right;
            if (!right.HasValues)
                return left;
            if (op == "$and" && !left.Properties().Select(p => p.Name).Intersect(right.Properties().Select(p => p.Name)).Any())
            {
                var merged = (JObject)left.DeepClone();
                foreach (var property in right.Properties())
                    merged[property.Name] = property.Value.DeepClone();
                return merged;
            }
            return new JObject { [op] = new JArray(left, right) };
        }

        static JObject Equal(string key, object value)
        {
            return new JObject { [key] = value == null ? new JObject { ["$exists"] = false } : ParseEncoder.Encode(value) };
        }

        static JObject NotEqual(string key, object value)
        {
            return new JObject { [key] = value == null ? new JObject { ["$exists"] = true } : new JObject { ["$ne"] = ParseEncoder.Encode(value) } };
        }

        public ParseQuery<T> WhereEqualTo(string key, object value)
        {
            return And(Equal(key, value));
        }

        public ParseQuery<T> WhereNotEqualTo(string key, object value)
        {
            return And(NotEqual(key, value));
        }

        /// <summary>
        /// Takes comparisons (== and !=) of a field with a value, joined by &amp;&amp; and ||.
        /// </summary>
        public ParseQuery<T> Where(Expression<Func<T, bool>> predicate)
        {
            return And(Translate(predicate.Body));
        }

        static JObject Translate(Expression expression)
        {
            switch (expression.NodeType)
            {
                case ExpressionType.AndAlso:
                case ExpressionType.OrElse:
                    var binary = (BinaryExpression)expression;
                    return Combine(expression.NodeType == ExpressionType.AndAlso ? "$and" : "$or", Translate(binary.Left), Translate(binary.Right));
                case ExpressionType.Equal:
                case ExpressionType.NotEqual:
                    var comparison = (BinaryExpression)expression;
                    var field = FieldOf(comparison.Left);
                    var other = comparison.Right;
                    if (field == null)
                    {
                        field = FieldOf(comparison.Right);
                        other = comparison.Left;
                    }
                    if (field == null)
                        throw new NotSupportedException("A comparison without a field: " + expression);
                    var value = Expression.Lambda(other).Compile().DynamicInvoke();
                    return expression.NodeType == ExpressionType.Equal ? Equal(field, value) : NotEqual(field, value);
                default:
                    throw new NotSupportedException("Not a query that Parse can take: " + expression);
            }
        }

        /// <summary>
        /// The field of a member of the query's parameter, else null.
        /// </summary>
        static string FieldOf(Expression expression)
        {
            while (expression.NodeType == ExpressionType.Convert)
                expression = ((UnaryExpression)expression).Operand;
            if (expression is MemberExpression member && member.Expression is ParameterExpression parameter)
                return ParseObject.FieldNameOf(parameter.Type, member.Member.Name);
            return null;
        }

        static string FieldOf<TKey>(Expression<Func<T, TKey>> keySelector)
        {
            return FieldOf(keySelector.Body) ?? throw new NotSupportedException("Not a field: " + keySelector);
        }

        public ParseQuery<T> OrderBy(string key)
        {
            return Copy(q => q._order = new List<string> { key });
        }

        public ParseQuery<T> OrderByDescending(string key)
        {
            return Copy(q => q._order = new List<string> { "-" + key });
        }

        public ParseQuery<T> ThenByDescending(string key)
        {
            return Copy(q => q._order.Add("-" + key));
        }

        public ParseQuery<T> OrderBy<TKey>(Expression<Func<T, TKey>> keySelector)
        {
            return OrderBy(FieldOf(keySelector));
        }

        public ParseQuery<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> keySelector)
        {
            return OrderByDescending(FieldOf(keySelector));
        }

        public ParseQuery<T> ThenByDescending<TKey>(Expression<Func<T, TKey>> keySelector)
        {
            return ThenByDescending(FieldOf(keySelector));
        }

        public ParseQuery<T> Include(string key)
        {
            return Copy(q => q._include.Add(key));
        }

        public ParseQuery<T> Select(string key)
        {
            return Copy(q => q._keys.Add(key));
        }

        public ParseQuery<T> Skip(int count)
        {
            return Copy(q => q._skip = count);
        }

        public ParseQuery<T> Limit(int count)
        {
            return Copy(q => q._limit = count);
        }

        public static ParseQuery<T> Or(IEnumerable<ParseQuery<T>> queries)
        {
            return new ParseQuery<T> { _where = new JObject { ["$or"] = new JArray(queries.Select(q => q._where)) } };
        }

        /// <summary>
        /// The query string of the REST API's GET on the class.
        /// </summary>
        internal string ToQueryString(bool count = false)
        {
            var parts = new List<string>();
            if (_where.HasValues)
                parts.Add("where=" + Uri.EscapeDataString(_where.ToString(Newtonsoft.Json.Formatting.None)));
            if (_order.Any())
                parts.Add("order=" + Uri.EscapeDataString(string.Join(",", _order)));
            if (_include.Any())
                parts.Add("include=" + Uri.EscapeDataString(string.Join(",", _include)));
            if (_keys.Any())
                parts.Add("keys=" + Uri.EscapeDataString(string.Join(",", _keys)));
            if (count)
            {
                parts.Add("count=1");
                parts.Add("limit=0");
            }
            else
            {
                if (_skip.HasValue)
                    parts.Add("skip=" + _skip.Value);
                if (_limit.HasValue)
                    parts.Add("limit=" + _limit.Value);
            }
            return string.Join("&", parts);
        }

        string RequestPath(bool count = false)
        {
            var path = ClassName == "_User" ? "users" : ClassName == "_Installation" ? "installations" : "classes/" + ClassName;
            return path + "?" + ToQueryString(count);
        }

        public async Task<IEnumerable<T>> FindAsync()
        {
            var response = await ParseClient.RequestAsync(HttpMethod.Get, RequestPath());
            return ((JArray)response["results"]).Select(row =>
            {
                var item = (T)ParseObject.Create(ClassName);
                item.MergeFromServer((JObject)row);
                return item;
            }).ToList();
        }

        public async Task<int> CountAsync()
        {
            var response = await ParseClient.RequestAsync(HttpMethod.Get, RequestPath(true));
            return (int)response["count"];
        }

        public async Task<T> FirstOrDefaultAsync()
        {
            return (await Limit(1).FindAsync()).FirstOrDefault();
        }
    }
}
