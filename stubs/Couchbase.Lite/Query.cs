// Working replacement of Couchbase Lite's query builder: queries are evaluated over the
// documents of a database. Equality follows the real database: numbers compare by value, a
// boolean as 0/1, a string only equals a string, a missing or null value equals nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Couchbase.Lite.Query
{
    public interface IExpression
    {
        IExpression EqualTo(IExpression expression);
        IExpression And(IExpression expression);
        IExpression In(params IExpression[] expressions);
    }

    public interface ISelectResult { }
    public interface IDataSource { }
    public interface IQuery { IResultSet Execute(); }
    public interface ISelect { IFrom From(IDataSource dataSource); }

    public interface IFrom : IQuery
    {
        IWhere Where(IExpression expression);
        IGroupBy GroupBy(params IExpression[] expressions);
    }

    public interface IWhere : IQuery { }
    public interface IGroupBy : IQuery { }
    public interface IResultSet : IEnumerable<Result> { List<Result> AllResults(); }

    internal sealed class Expr : IExpression
    {
        internal readonly string Name;
        internal readonly Func<string, Dictionary<string, object>, object> Eval;

        internal Expr(Func<string, Dictionary<string, object>, object> eval, string name = null)
        {
            Eval = eval;
            Name = name;
        }

        public IExpression EqualTo(IExpression expression)
        {
            var other = (Expr)expression;
            return new Expr((id, doc) => Equal(Eval(id, doc), other.Eval(id, doc)));
        }

        public IExpression And(IExpression expression)
        {
            var other = (Expr)expression;
            return new Expr((id, doc) => True(Eval(id, doc)) && True(other.Eval(id, doc)));
        }

        public IExpression In(params IExpression[] expressions)
        {
            var others = expressions.Cast<Expr>().ToArray();
            return new Expr((id, doc) => { var v = Eval(id, doc); return others.Any(o => Equal(v, o.Eval(id, doc))); });
        }

        internal static bool True(object v) => v switch { bool b => b, long l => l != 0, double d => d != 0, _ => false };

        static bool Number(object v, out double d)
        {
            switch (v)
            {
                case long l: d = l; return true;
                case double x: d = x; return true;
                case bool b: d = b ? 1 : 0; return true;
                default: d = 0; return false;
            }
        }

        static bool Equal(object a, object b)
        {
            if (a is string s)
                return b is string t && s == t;
            if (a is long la && b is long lb)
                return la == lb;
            return Number(a, out var x) && Number(b, out var y) && x == y;
        }
    }

    public static class Expression
    {
        /// <summary>
        /// A dotted name is looked up here as one literal top-level key, unlike Couchbase Lite,
        /// where Property takes a key path such as "a.b" into nested dictionaries.
        /// </summary>
        public static IExpression Property(string property) =>
            new Expr((id, doc) => doc.TryGetValue(property, out var v) ? v : null, property);
        public static IExpression Long(long value) => new Expr((id, doc) => value);
        public static IExpression Int(int value) => Long(value);
        public static IExpression String(string value) => new Expr((id, doc) => value);
        public static IExpression Boolean(bool value) => new Expr((id, doc) => value);
    }

    public static class Meta
    {
        public static IExpression ID { get; } = new Expr((id, doc) => id, "id");
    }

    public sealed class SelectResult : ISelectResult
    {
        internal readonly Expr Expr;

        SelectResult(Expr expr) { Expr = expr; }

        public static ISelectResult All() => new SelectResult(null);
        public static ISelectResult Expression(IExpression expression) => new SelectResult((Expr)expression);
    }

    public sealed class DataSource : IDataSource
    {
        internal readonly Database Db;

        DataSource(Database database) { Db = database; }

        public static IDataSource Database(Database database) =>
            new DataSource(database ?? throw new ArgumentNullException(nameof(database)));
    }

    public static class QueryBuilder
    {
        public static ISelect Select(params ISelectResult[] results) => new Query(results, false);
        public static ISelect SelectDistinct(params ISelectResult[] results) => new Query(results, true);
    }

    internal sealed class Query : ISelect, IFrom, IWhere, IGroupBy
    {
        readonly SelectResult[] select;
        readonly bool distinct;
        Database database;
        Expr where;
        Expr[] groupBy;
        internal Query(ISelectResult[] select, bool distinct)
        {
            this.select = select.Cast<SelectResult>().ToArray();
            this.distinct = distinct;
        }

        public IFrom From(IDataSource dataSource) { database = ((DataSource)dataSource).Db; return this; }
        public IWhere Where(IExpression expression) { where = (Expr)expression; return this; }
        public IGroupBy GroupBy(params IExpression[] expressions) { groupBy = expressions.Cast<Expr>().ToArray(); return this; }

        public IResultSet Execute()
        {
            var keys = select.Select((s, i) => s.Expr == null ? database.Name : s.Expr.Name ?? "$" + (i + 1)).ToArray();
            var groups = new HashSet<string>();
            var seen = new HashSet<string>();
            var found = new List<Result>();
            foreach (var (id, doc) in database.Store.Snapshot())
            {
                if (where != null && !Expr.True(where.Eval(id, doc)))
                    continue;
                if (groupBy != null && !groups.Add(Key(groupBy.Select(g => g.Eval(id, doc)))))
                    continue;
                var values = select.Select(s => s.Expr == null ? doc : s.Expr.Eval(id, doc)).ToArray();
                if (distinct && !seen.Add(Key(values)))
                    continue;
                found.Add(new Result(keys, values));
            }
            return new ResultSet(found);
        }

        static string Key(IEnumerable<object> values) => JsonConvert.SerializeObject(values);
    }

    internal sealed class ResultSet : IResultSet
    {
        readonly List<Result> rows;

        internal ResultSet(List<Result> rows) { this.rows = rows; }

        /// <summary>
        /// Here the rows can be enumerated any number of times, and AllResults always copies every
        /// row, unlike Couchbase Lite, whose result set can be enumerated only once.
        /// </summary>
        public List<Result> AllResults() => new List<Result>(rows);
        public IEnumerator<Result> GetEnumerator() => rows.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class Result
    {
        readonly string[] keys;
        readonly object[] values;

        internal Result(string[] keys, object[] values)
        {
            this.keys = keys;
            this.values = values;
        }

        public DictionaryObject GetDictionary(string key)
        {
            int i = Array.IndexOf(keys, key);
            return i >= 0 && values[i] is Dictionary<string, object> d ? new DictionaryObject(d) : null;
        }

        public string GetString(int index) => index >= 0 && index < values.Length ? values[index] as string : null;
    }
}
